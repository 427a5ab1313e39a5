/*
 * Builds Pano objects from local image files, either at once through Create or through the
 * thumbnail plugin's callback in CreateAsync. Both paths take the MIME type from the file
 * extension, start the pano as SphericalMonoStandard with a one-segment Picture and read warps for
 * JPEG files. Only after the thumbnail step succeeds is the image replaced by a Picture whose
 * segment count follows the pano type, the pano marked downloaded and Setup called. Create reports
 * through the class events and returns null on failure; CreateAsync reports through the caller's
 * callback, passing null on failure.
 */
using System;
using System.IO;
using UnityEngine.UI;

namespace JaltaTec.Pano
{
    public class RuntimePanoCreator : MonoSingleton<RuntimePanoCreator>
    {
        public event Action E_OnPanoCreationFailure;
        public event Action<Pano> E_OnPanoCreated;
        
        public Pano Create(string imagePath, bool shouldNotifyListeners, bool hiddenAttribute = false)
        {
            var imageExtension = Path.GetExtension(imagePath);

            // The extension minus its dot becomes the subtype: "room.png" gives "image/png", a
            // path with no extension gives "image/jpeg"; case is kept, so the comparisons below
            // lower-case it first.
            var mime = "image/" + (StringExtensions.IsNullOrEmpty(imageExtension) ? "jpeg" : imageExtension.Trim('.'));

            var imageName = Path.GetFileName(imagePath);
            var panoTitle = Path.GetFileNameWithoutExtension(imagePath);
            // A placeholder Picture with a fixed JPEG type and one segment; it is replaced once
            // the thumbnail step has succeeded.
            var panoImage = new Picture(imagePath, FileSource.Local, "image/jpeg", 1, 1);
            
            var pano = new Pano(imageName, 
                                panoTitle, 
                                PanoType.SphericalMonoStandard, 
                                panoImage);

            panoImage.UpdateLastModDate();

            pano.Warps = mime.ToLower() == "image/jpeg" ? WarpCreator.GetWarpsFromJPEGFile(imagePath) : new();

            pano.Image = panoImage;
            pano.Source = ViewableSource.Local;

            if (hiddenAttribute)
            {
                pano.Attribute = ContentAttribute.Hidden;
            }
            
            try
            {
                // On thumbnail failure the failure event fires and null is returned without Setup
                // or the created event; the finally block still runs.
                if (!PanoThumbnailManager.TryCreateThumbnail(pano))
                {
                    E_OnPanoCreationFailure.InvokeIfNotNull();
                    return null;
                }

                // Segments are read after the thumbnail step: 12 for the horizontal stereo cube
                // strip, 6 for the horizontal mono strip, 1 for any other type.
                var segments = pano.PanoType == PanoType.CubeStripStereoHorizontal
                    ? 12
                    : pano.PanoType == PanoType.CubeStripMonoHorizontal ? 6 : 1;

                pano.Image = new Picture(imagePath, FileSource.Local, mime, segments, 1);
                pano.DownloadStatus = DownloadStatus.Downloaded;
            }
            finally
            {
                // Runs on success, on the early null return and on any exception thrown in the try
                // block.
                GC.Collect();
            }

            if (pano.Image.Mime.ToLower() == "image/jpeg")
            {
                pano.Warps = WarpCreator.GetWarpsFromJPEGFile(imagePath);
            }

            pano.Setup();
            
            // Callers that pass false get the pano back without E_OnPanoCreated being raised.
            if (shouldNotifyListeners)
            {
                E_OnPanoCreated.InvokeIfNotNull(pano);
            }

            return pano;
        }
        
        /// <summary>
        /// Returns before the pano is ready; the result arrives later through e_onCreated, or null
        /// if the thumbnail operation fails.
        /// </summary>
        public void CreateAsync(string imagePath, Action<Pano> e_onCreated, bool hiddenAttribute = false)
        {
            var imageExtension = Path.GetExtension(imagePath);

            var mime = "image/" + (StringExtensions.IsNullOrEmpty(imageExtension) ? "jpeg" : imageExtension.Trim('.'));

            var imageName = Path.GetFileName(imagePath);
            var panoTitle = Path.GetFileNameWithoutExtension(imagePath);
            var panoImage = new Picture(imagePath, FileSource.Local, mime, 1, 1);
            
            var pano = new Pano(imageName, 
                                panoTitle, 
                                PanoType.SphericalMonoStandard,
                                panoImage);

            var panoWarps = mime.ToLower() == "image/jpeg" ? WarpCreator.GetWarpsFromJPEGFile(imagePath) : new();
            
            panoImage.UpdateLastModDate();

            pano.Warps = panoWarps;
            
            pano.Image = panoImage;
            pano.Source = ViewableSource.Local;

            // The path is taken before the request so the callback can build the Thumbnail picture
            // from the same location the plugin writes to.
            var thumbnailPath = PanoThumbnailManager.GetNewThumbnailPath();

            // RefreshThumbnail is appended to the caller's delegate, so it runs after the caller's
            // handlers; with a null callback it is the only handler.
            e_onCreated += RefreshThumbnail;
            
            Action<ThumbnailResponse> e_onThumbnailFinished = response =>
            {
                if (response.IsOperationSuccessful)
                {
                    // The pano type comes from the plugin's response, so the segment count below
                    // depends on what the thumbnail step detected.
                    pano.PanoType = response.PanoType;
                    pano.Thumbnail = new Picture(thumbnailPath, FileSource.Local, panoImage.Mime, 1, 1);

                    var segments = pano.PanoType == PanoType.CubeStripStereoHorizontal ? 12 :
                        pano.PanoType == PanoType.CubeStripMonoHorizontal ? 6 : 1;
                    
                    pano.Image = new Picture(imagePath, FileSource.Local, mime, segments, 1);
                    pano.DownloadStatus = DownloadStatus.Downloaded;
                    
                    pano.Setup();
                    
                    e_onCreated.InvokeIfNotNull(pano);
                }
                else
                {
                    e_onCreated.InvokeIfNotNull(null);
                }
            };
            
            var request = new ThumbnailRequest(inputPath: panoImage.FilePath,
                outputPath: thumbnailPath,
                e_onOperationFinished: e_onThumbnailFinished);

            ThumbnailPlugin.CreateThumbnailAsync(request);
        }

        /// <summary>
        /// Re-enables the pano's view button and re-raises its "Normal" animator trigger; a null
        /// pano from a failed creation is ignored.
        /// </summary>
        private void RefreshThumbnail(Pano pano)
        {
            if (pano == null)
            {
                return;
            }

            pano.ViewObject.Button.interactable = true;
            pano.ViewObject.Animator.ResetTrigger("Normal");
            pano.ViewObject.Animator.SetTrigger("Normal");
        }
    }
}
