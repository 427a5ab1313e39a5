/*
 * Generic ContentLibrary base for panoramic content that keeps each added pano's constellation in
 * step with the library. When a pano with a constellation is added, the constellation is set up
 * from the current content and subscribed to the library's addition and removal events. Every
 * later add or remove is then broadcast to all subscribed constellations. Remove unsubscribes the
 * removed pano's constellation before broadcasting. Removal listeners are called while the pano is
 * still in the library, and removed listeners are called after it has been taken out and
 * dismissed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaltaTec.Pano
{
    public abstract class PanoramicLibrary<T> : ContentLibrary<T> where T : PanoramicContent
    {
        protected event Action<PanoramicContent> e_constellationUpdateOnAddition;
        protected event Action<PanoramicContent> e_constellationUpdateOnRemoval;

        /// <summary>
        /// Setup runs before content.Add, so the constellation is built from the other panos. It is
        /// already subscribed when the addition event fires, so it is also told about its own pano.
        /// </summary>
        public override void Add(T pano)
        {
            SetupAddedPano(pano);
            content.Add(pano);
            e_constellationUpdateOnAddition.InvokeIfNotNull(pano);
            CallOnElementAddedEvents(pano);
        }

        protected virtual void SetupAddedPano(T newPano)
        {
            PanoConstellation constellation = newPano.Constellation;
            if(constellation != null)
            {
                constellation.Setup(content.Cast<PanoramicContent>());
                e_constellationUpdateOnAddition += constellation.UpdateOnPanoAdded;
                e_constellationUpdateOnRemoval += constellation.UpdateOnPanoRemoved;
            }
        }

        public override bool Remove(T removedPano)
        {
            if (removedPano.Constellation != null)
            {
                e_constellationUpdateOnAddition -= removedPano.Constellation.UpdateOnPanoAdded;
                e_constellationUpdateOnRemoval -= removedPano.Constellation.UpdateOnPanoRemoved;
                // The removal broadcast happens only when the removed pano has a constellation.
                e_constellationUpdateOnRemoval?.Invoke(removedPano);
            }

            // Removal listeners run while the pano is still in content; if one throws, the pano is
            // neither removed nor dismissed.
            CallOnElementRemovalEvents(removedPano);
            bool isSuccessful = content.Remove(removedPano);
            removedPano.Dismiss();
            CallOnElementRemovedEvents();

            return isSuccessful;
        }

        /// <summary>
        /// Linear scan that returns the first pano with a matching Id; when none matches, it
        /// returns false with pano set to null.
        /// </summary>
        public virtual bool TryGetPanoById(string panoId, out T pano)
        {
            pano = null;
            for (int i = 0; i < content.Count; i++)
            {
                if(content[i].Id == panoId)
                {
                    pano = content[i];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan as the overload above, but the result is typed as the base PanoramicContent.
        /// </summary>
        public virtual bool TryGetPanoById(string panoId, out PanoramicContent pano)
        {
            pano = null;
            for (int i = 0; i < content.Count; i++)
            {
                if (content[i].Id == panoId)
                {
                    pano = content[i];
                    return true;
                }
            }
            return false;
        }
    }
}
