/*
 * Static helpers that make jpg thumbnails for panos through ThumbnailPlugin inside the
 * Directories.THUMBNAILS folder, and delete thumbnail files that no content references. The static
 * constructor creates the folder before any helper runs. The async and blocking creation paths
 * both, on success, copy the detected PanoType onto the pano and point its Thumbnail at the new
 * file. On failure they leave the pano unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace JaltaTec.Pano
{
    public class PanoThumbnailManager 
    {
        static PanoThumbnailManager()
        {
            if(!Directory.Exists(Directories.THUMBNAILS))
            {
                Directory.CreateDirectory(Directories.THUMBNAILS);
            }
        }

        /// <summary>
        /// The GUID file name is appended directly to THUMBNAILS with no separator inserted.
        /// </summary>
        public static string GetNewThumbnailPath()
        {
            return Directories.THUMBNAILS + Guid.NewGuid().ToString() + ".jpg";
        }

        /// <summary>
        /// Deletes each file whose path string is not exactly equal to some item's
        /// Thumbnail.FilePath, so an empty list deletes every file in the folder.
        /// </summary>
        public static void RemoveUnusedThumbnails(List<ViewableContent> l_pano)
        {
            var files = Directory.GetFiles(Directories.THUMBNAILS).Where(file => !l_pano.Any((pano) => pano.Thumbnail.FilePath == file));
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The lambda captures thumbnailPath, which is assigned before the request starts, so the
        /// callback sees the generated path. e_onFinished receives true or false depending on the
        /// response.
        /// </summary>
        public static void CreateThumbnailAsync(Pano pano, Action<bool> e_onFinished)
        {
            string thumbnailPath = null;
            Action<ThumbnailResponse> OnResult = (response) =>
            {
                if(response.IsOperationSuccessful)
                {
                    pano.PanoType = response.PanoType;
                    pano.Thumbnail = new Picture(thumbnailPath, FileSource.Local, pano.Image.Mime, 1,1);
                    e_onFinished.Invoke(true);
                }
                else
                {
                    e_onFinished.Invoke(false);
                }
            };

            thumbnailPath = GetNewThumbnailPath();
            ThumbnailPlugin.CreateThumbnailAsync(new ThumbnailRequest(pano.Image.FilePath, thumbnailPath, OnResult, 256, 128, true));
        }

        /// <summary>
        /// Same work as CreateThumbnailAsync, but it blocks on the plugin call, passes no callback
        /// and reports the outcome as its return value.
        /// </summary>
        public static bool TryCreateThumbnail(Pano pano)
        {
            string thumbnailPath = GetNewThumbnailPath();
            ThumbnailResponse response = ThumbnailPlugin.CreateThumbnail(new ThumbnailRequest(pano.Image.FilePath, thumbnailPath, null, 256, 128, true));
            if (response.IsOperationSuccessful == false)
            {
                return false;
            }

            pano.PanoType = response.PanoType;
            pano.Thumbnail = new Picture(thumbnailPath, FileSource.Local, pano.Image.Mime, 1, 1);
            return true;
        }
    }
}
