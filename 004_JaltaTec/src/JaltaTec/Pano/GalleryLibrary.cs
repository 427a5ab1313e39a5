/*
 * Holds the galleries and adds lookups by space type, by gallery id and by the id of a contained
 * panoramic, plus updating a gallery from remote data. Removal keeps the base order of
 * notifications but also dismisses the gallery, and Update raises a gallery-specific event after
 * applying remote data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaltaTec.Pano
{
    public class GalleryLibrary : ContentLibrary<Gallery>
    {
        #region Generic Events
        public event Action<Gallery> E_OnGalleryUpdated;
        #endregion

        public List<Gallery> GetBySpaceType(SpaceType spaceType)
        {
            // Returns a new list; later changes to the library do not affect it.
            return content.Where(gallery => gallery.SpaceType == spaceType).ToList();
        }

        /// <summary>
        /// If the panoId matches the Id field of a PanoramicContent in a gallery, that pano will be returned.
        /// </summary>
        public bool TryGetGalleryPanoById<T>(string panoId, out T panoramic) where T : PanoramicContent
        {
            panoramic = null;

            // Scans galleries in list order and each gallery's Panoramics in order; the first Id
            // match wins, even if a later gallery also holds that id.
            for (int i = 0; i < content.Count; i++)
            {
                List<PanoramicContent> panos = content[i].Panoramics;
                for (int j = 0; j < panos.Count; j++)
                {
                    if (panos[j].Id == panoId)
                    {
                        // When the matching pano is not a T, the as cast leaves panoramic null
                        // while the method still returns true.
                        panoramic = panos[j] as T;
                        return true;
                    }
                }
            }

            return false;
        }

        #region Override Methods
        public override void Add(Gallery gallery)
        {
            content.Add(gallery);
            CallOnElementAddedEvents(gallery);
        }

        public override bool Remove(Gallery gallery)
        {
            CallOnElementRemovalEvents(gallery);

            bool success = content.Remove(gallery);
            // Dismiss runs on the passed gallery even when it was not in the list.
            gallery.Dismiss();

            CallOnElementRemovedEvents();

            return success;
        }
        #endregion

        public bool Update(RemoteGallery remoteGallery, bool allContentAvailable)
        {
            Gallery gallery = content.Find(g => g.Id == remoteGallery.Id);

            if (gallery.IsNull())
            {
                return false;
            }

            // The download status comes from the caller's flag and is set before the remote data
            // is applied; E_OnGalleryUpdated subscribers see both changes.
            gallery.DownloadStatus = allContentAvailable ? DownloadStatus.completed : DownloadStatus.notStarted;
            gallery.Update(remoteGallery);
            E_OnGalleryUpdated?.Invoke(gallery);
            return true;
        }

        public bool TryGetGallery(string galleryID, out Gallery gallery)
        {
            gallery = content.Find(g => g.Id == galleryID);
            return gallery != null;
        }

        public bool UpdateSinglePano(string galleryID, RemotePanoramic remotePano)
        {
            if (TryGetGallery(galleryID, out Gallery gallery))
            {
                // The folder path is USER_GALLERIES followed by the id and a slash, so id "g1"
                // gives USER_GALLERIES + "g1/"; the pano is reloaded before it is set up by its
                // id.
                gallery.ReloadPanoramic(remotePano, $"{Directories.USER_GALLERIES}{galleryID}/");
                gallery.SetUpPanoramic(remotePano.Id);
                return true;
            }

            // Returns false when no gallery has the given id.
            return false;
        }
    }
}
