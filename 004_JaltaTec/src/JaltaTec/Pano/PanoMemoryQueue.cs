/*
 * Holds two ordered lists, panos waiting to load and panos waiting to unload, for
 * PanoMemoryManager, and releases them through two callbacks that the manager subscribes at
 * construction. The queue reads the manager's loaded, loading and important lists through
 * read-only wrappers, and reads its SelectedPano and LastPano. Callers enqueue first and then call
 * an Update method to drain. UpdatePanoLoadingQueue releases panos from the front while the
 * manager reports loading space. UpdatePanoUnloadingQueue releases every queued pano that is
 * currently Loaded, and UpdateAllQueues runs unloading before loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JaltaTec.Pano
{
    public class PanoMemoryQueue
    {
        public IList<Pano> L_LoadingQueue => l_loadingQueue.AsReadOnly();
        public IList<Pano> L_UnloadingQueue => l_unloadingQueue.AsReadOnly();

        /// <summary>
        /// Private, so handlers can be attached only through SubscribeToQueueEvents.
        /// </summary>
        private event Action<Pano> e_onPanoQueuedForLoad;
        private event Action<Pano> e_onPanoQueuedForUnload;
        /// <summary>
        /// Wrappers taken from the manager at construction; they track the manager's lists but
        /// cannot change them.
        /// </summary>
        private IList<Pano> l_loadedPanos;
        private IList<Pano> l_importantPanos;
        private IList<Pano> l_loadingPanos;
        private List<Pano> l_loadingQueue = new List<Pano>();
        private List<Pano> l_unloadingQueue = new List<Pano>();
        private PanoMemoryManager panoMemoryManager;

        public PanoMemoryQueue(PanoMemoryManager panoMemoryManager)
        {
            this.panoMemoryManager = panoMemoryManager;
            l_importantPanos = panoMemoryManager.ImportantPanos;
            l_loadedPanos = panoMemoryManager.L_LoadedPanos;
            l_loadingPanos = panoMemoryManager.L_LoadingPanos;
        }

        public void SubscribeToQueueEvents(Action<Pano> e_onPanoQueuedForLoad, Action<Pano> e_onPanoQueuedForUnload)
        {
            this.e_onPanoQueuedForLoad += e_onPanoQueuedForLoad;
            this.e_onPanoQueuedForUnload += e_onPanoQueuedForUnload;
        }

        public void ClearQueues()
        {
            l_loadingQueue.Clear();
            l_unloadingQueue.Clear();
        }

        public void RemovePanoFromLoadingQueue(Pano removedPano)
        {
            l_loadingQueue.Remove(removedPano);
        }

        /// <summary>
        /// Puts the pano ahead of everything already waiting; like EnqueuePanoForLoad, it does not
        /// check for duplicates.
        /// </summary>
        public void EnqueueAsFirstForLoad(Pano pano)
        {
            l_loadingQueue.Insert(0, pano);
        }

        /// <summary>
        /// The selected pano is skipped because TryLoadSelectedPanoIntoMemory handles it, and panos
        /// already loaded or loading are skipped as well.
        /// </summary>
        public void EnqueueImportantPanosForLoad()
        {
            for (int i = 0; i < l_importantPanos.Count; i++)
            {
                Pano importantPano = l_importantPanos[i];
                bool isNotSelectedPano = importantPano != panoMemoryManager.SelectedPano;
                bool isNotLoadedPano = l_loadedPanos.Contains(importantPano) == false;
                bool isNotLoadingPano = l_loadingPanos.Contains(importantPano) == false;
                if(isNotSelectedPano && isNotLoadedPano && isNotLoadingPano)
                {
                    l_loadingQueue.Add(importantPano);
                }
            }
        }

        /// <summary>
        /// Queues every loaded pano outside the important set, then takes LastPano back out so the
        /// pano being left stays in memory during the transition.
        /// </summary>
        public void EnqueueUnimportantPanosForUnload()
        {
            for (int i = 0; i < l_loadedPanos.Count; i++)
            {
                if (l_importantPanos.Contains(l_loadedPanos[i]) == false)
                {
                    l_unloadingQueue.Add(l_loadedPanos[i]);
                }
            }

            l_unloadingQueue.Remove(panoMemoryManager.LastPano);
        }

        public void EnqueuePanoForLoadIfImportant(Pano pano)
        {
            if (l_importantPanos.Contains(pano))
            {
                EnqueuePanoForLoad(pano);
            }
        }

        public void EnqueuePanoForUnloadIfNotImportant(Pano pano)
        {
            if (!l_importantPanos.Contains(pano))
            {
                EnqueuePanoForUnload(pano);
            }
        }

        /// <summary>
        /// Accepts only NotLoaded panos and throws for loaded or loading ones.
        /// </summary>
        public void EnqueuePanoForLoad(Pano pano)
        {
            if (pano.LoadingState != LoadingState.NotLoaded)
            {
                throw new Exception($"Trying to enqueue LOADED pano {pano.Name} for loading");
            }

            l_loadingQueue.Add(pano);
        }

        /// <summary>
        /// Removing the pano from the loading queue first keeps it out of both queues. An IsLoading
        /// pano is accepted and waits in the unloading queue until it reaches Loaded.
        /// </summary>
        public void EnqueuePanoForUnload(Pano pano)
        {
            if (pano.LoadingState == LoadingState.NotLoaded)
            {
                throw new Exception($"Trying to enqueue NOT LOADED pano {pano.Name} for unloading");
            }

            l_loadingQueue.Remove(pano);
            l_unloadingQueue.Add(pano);
        }

        /// <summary>
        /// Does nothing if anything is already queued for unload. Trace: for loaded [A selected, B
        /// last, C], only C qualifies, so the loop redraws until it picks index 2.
        /// </summary>
        public void EnqueueRandomNotSelectedNotLastPanoForUnload()
        {
            if (l_loadedPanos.Count == 0)
            {
                return;
            }

            if (l_unloadingQueue.Count != 0)
            {
                return;
            }

            if (l_loadedPanos.Count == 1 && 
                (l_loadedPanos[0] == panoMemoryManager.SelectedPano || 
                l_loadedPanos[0] == panoMemoryManager.LastPano))
            {
                return;
            }

            bool hasCandidate = false;
            for (int i = 0; i < l_loadedPanos.Count; i++)
            {
                if (l_loadedPanos[i] != panoMemoryManager.SelectedPano && l_loadedPanos[i] != panoMemoryManager.LastPano)
                {
                    hasCandidate = true;
                    break;
                }
            }
            if (!hasCandidate)
            {
                return;
            }

            int randomPanoIndexToUnload;
            Pano panoToUnload;
            // Guards above make sure at least one candidate exists, so this loop always ends.
            do
            {
                randomPanoIndexToUnload = UnityEngine.Random.Range(0, l_loadedPanos.Count);
                panoToUnload = l_loadedPanos[randomPanoIndexToUnload];
            } while (panoToUnload == panoMemoryManager.SelectedPano || panoToUnload == panoMemoryManager.LastPano);

            EnqueuePanoForUnload(panoToUnload);
        }

        public void UpdateAllQueues()
        {
            UpdatePanoUnloadingQueue();
            UpdatePanoLoadingQueue();
        }

        /// <summary>
        /// Space is checked again before each pano is handed to the loader.
        /// </summary>
        public void UpdatePanoLoadingQueue()
        {
            while (panoMemoryManager.IsLoadingSpaceAvailbale && l_loadingQueue.Count > 0)
            {
                Pano pano = l_loadingQueue[0];
                l_loadingQueue.RemoveAt(0);
                e_onPanoQueuedForLoad?.Invoke(pano);
            }
        }

        /// <summary>
        /// Panos are collected first and removed after the loop so removal does not shift the
        /// indexes being read. Panos not yet Loaded stay queued for a later update.
        /// </summary>
        public void UpdatePanoUnloadingQueue()
        {
            List<Pano> l_panosReadyForUnloading = new List<Pano>(5);
            for (int i = 0; i < l_unloadingQueue.Count; i++)
            {
                Pano pano = l_unloadingQueue[i];
                if (pano.LoadingState == LoadingState.Loaded)
                {
                    l_panosReadyForUnloading.Add(pano);
                    e_onPanoQueuedForUnload?.Invoke(pano);
                }
            }
            for (int i = 0; i < l_panosReadyForUnloading.Count; i++)
            {
                l_unloadingQueue.Remove(l_panosReadyForUnloading[i]);
            }
        }

        /// <summary>
        /// Starts the head of the loading queue without checking IsLoadingSpaceAvailbale; an empty
        /// queue is a no-op.
        /// </summary>
        public void ForcePushLoadingQueue()
        {
            if (l_loadingQueue.Count <= 0)
            {
                return;
            }
            Pano pano = l_loadingQueue[0];
            l_loadingQueue.RemoveAt(0);
            e_onPanoQueuedForLoad?.Invoke(pano);
        }
    }
}
