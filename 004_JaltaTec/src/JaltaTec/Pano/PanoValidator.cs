/*
 * Checks that a pano's files are usable and brings its derived data up to date, either
 * synchronously through a check chosen by pano type or asynchronously with a callback. Both forms
 * first require every local image file to exist; then, if the main image has been modified, they
 * reload warps, info spots and EXIF data and rebuild the thumbnail, and otherwise they accept an
 * existing thumbnail file or create one.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace JaltaTec.Pano
{
    public static class PanoValidator
    {
        /// <summary>
        /// Only SphericalMonoStandard, SphericalStereoStandard and Unknown are registered, so
        /// ValidatePano throws KeyNotFoundException for any other type; Unknown always fails.
        /// </summary>
        private static Dictionary<PanoType, Func<Pano, bool>> validityChecksByPanoType;

        static PanoValidator()
        {
            validityChecksByPanoType = new Dictionary<PanoType, Func<Pano, bool>>();
            validityChecksByPanoType.Add(PanoType.SphericalMonoStandard, IsSphericalPanoValid);
            validityChecksByPanoType.Add(PanoType.SphericalStereoStandard, IsSphericalPanoValid);
            validityChecksByPanoType.Add(PanoType.Unknown, (pano) => { return false; });
        }

        public static void ValidatePanoAsync(Pano pano, Action<Pano> e_onPanoValidated)
        {
            // The callback receives the pano on success and null on failure; when the thumbnail
            // file already exists it runs before this method returns, otherwise timing depends on
            // PanoThumbnailManager.
            if (!AreImagesValid(pano.Images))
            {
                e_onPanoValidated?.Invoke(null);
                return;
            }

            if (pano.Image.HasBeenModified())
            {
                Action<bool> OnModificationsApplied = (success) =>
                {
                    if (success)
                    {
                        e_onPanoValidated?.Invoke(pano);
                    }
                    else
                    {
                        e_onPanoValidated?.Invoke(null);
                    }
                };

                TryUpdatePanoAsync(pano, OnModificationsApplied);
                return;
            }

            Action OnThumbnailChecked = () =>
            {
                Action<bool> OnThumbCreatedAndSaved = (success) =>
                {
                    if (success)
                    {
                        e_onPanoValidated?.Invoke(pano);
                    }
                    else
                    {
                        e_onPanoValidated?.Invoke(null);
                    }
                };
                if (IsThumbnailValid(pano.Thumbnail))
                {
                    e_onPanoValidated?.Invoke(pano);
                    return;
                }

                PanoThumbnailManager.CreateThumbnailAsync(pano, OnThumbCreatedAndSaved);
            };

            OnThumbnailChecked();
        }

        public static bool ValidatePano(Pano pano)
        {
            return validityChecksByPanoType[pano.PanoType].Invoke(pano);
        }

        private static bool AreImagesValid(Picture[] images)
        {
            // Null entries and non-local pictures pass, and an empty array is valid.
            for (int i = 0; i < images.Length; i++)
            {
                Picture img = images[i];
                if (img != null)
                {
                    if (img.FileSource == FileSource.Local && !File.Exists(img.FilePath))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool IsThumbnailValid(Picture thumbnail)
        {
            return File.Exists(thumbnail.FilePath);
        }

        private static bool TryUpdatePano(Pano pano)
        {
            try
            {
                pano.Image.UpdateLastModDate();
                // Warps and info spots are emptied first, so an exception below leaves empty lists
                // rather than the old ones.
                pano.Warps = new List<Warp>();
                pano.InfoSpots = new List<InfoSpot>();

                // Warps are read from the file whatever its MIME type, while EXIF data is loaded
                // only for image/jpeg, compared case-insensitively.
                pano.Warps = WarpCreator.GetWarpsFromJPEGFile(pano.Image.FilePath);
                if (pano.Image.Mime.ToLower() == "image/jpeg")
                {
                    PanoHelper.TryLoadPanoDataFromExif(pano.Image.FilePath, pano);
                }

                return PanoThumbnailManager.TryCreateThumbnail(pano);
            }
            catch (Exception)
            {
                // Any exception ends validation with false.
                return false;
            }
        }

        private static void TryUpdatePanoAsync(Pano pano, Action<bool> e_onFinished)
        {
            try
            {
                pano.Image.UpdateLastModDate();
                pano.Warps = new List<Warp>();
                pano.InfoSpots = new List<InfoSpot>();

                // In this form both warps and EXIF data are read only for image/jpeg.
                if (pano.Image.Mime.ToLower() == "image/jpeg")
                {
                    pano.Warps = WarpCreator.GetWarpsFromJPEGFile(pano.Image.FilePath);
                    PanoHelper.TryLoadPanoDataFromExif(pano.Image.FilePath, pano);
                }
                

                PanoThumbnailManager.CreateThumbnailAsync(pano, e_onFinished);
            }
            catch (Exception)
            {
                // Only exceptions thrown before or by the CreateThumbnailAsync call land here; the
                // callback then gets false.
                e_onFinished.Invoke(false);
            }
        }

        /// <summary>
        /// Synchronous counterpart of ValidatePanoAsync that returns the outcome instead of calling
        /// back.
        /// </summary>
        private static bool IsSphericalPanoValid(Pano pano)
        {
            if (!AreImagesValid(pano.Images))
            {
                return false;
            }

            if (pano.Image.HasBeenModified())
            {
                return TryUpdatePano(pano);
            }

            if (IsThumbnailValid(pano.Thumbnail))
            {
                return true;
            }

            return PanoThumbnailManager.TryCreateThumbnail(pano);
        }
    }
}
