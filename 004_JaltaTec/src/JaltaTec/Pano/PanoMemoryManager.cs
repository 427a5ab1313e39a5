/*
 * Tracks which panos are loaded, loading or important around the selected pano, and drives loading
 * and unloading through a PanoMemoryQueue and a PanoMemoryLoader. TrySetSelectedPano is the main
 * entry point. It rebuilds the important set from the selected pano and, outside single-pano mode,
 * the panos connected through its constellation. It then refills the queues and pushes them.
 * Loader callbacks update the three lists and re-run the queues, and the queue reads those same
 * lists through read-only wrappers. Two events report whether the selected pano finished loading
 * or failed.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

namespace JaltaTec.Pano
{
    public class PanoMemoryManager
    {
        /// <summary>
        /// Raised with SelectedPano when it is already loaded at selection time, or later from
        /// OnPanoLoadingSuccess once it finishes.
        /// </summary>
        public event Action<Pano> E_OnSelectedPanoLoaded;
        /// <summary>
        /// Raised with the failed pano, after SelectedPano has already been put back to LastPano.
        /// </summary>
        public event Action<Pano> E_OnSelectedPanoNotSet;
        public Pano SelectedPano { get; private set; }
        public PanoConstellation SelectedConstellation => SelectedPano?.Constellation;
        /// <summary>
        /// Each access wraps the same underlying list, so the wrappers PanoMemoryQueue keeps from
        /// construction see later additions and removals.
        /// </summary>
        public IList<Pano> L_LoadedPanos => l_loadedPanos.AsReadOnly();
        public IList<Pano> L_LoadingPanos => l_loadingPanos.AsReadOnly();
        public IList<Pano> ImportantPanos => l_importantPanos.AsReadOnly();
        /// <summary>
        /// Loading and loaded panos share one budget: with loadedPanoLimit 1, a single loaded pano
        /// gives 0 + 1 &lt; 1, which is false, so there is no space.
        /// </summary>
        public bool IsMemorySpaceAvailable => l_loadingPanos.Count + l_loadedPanos.Count < loadedPanoLimit;
        public bool IsLoadingSpaceAvailbale => l_loadingPanos.Count < loadingPanoLimit && IsMemorySpaceAvailable;
        /// <summary>
        /// With both limits at their initial value of 1 this is true, which restricts importance to
        /// the selected pano alone and enables the forced push in TrySetSelectedPano.
        /// </summary>
        private bool isSinglePanoLoadingMode => loadedPanoLimit == 1 && loadingPanoLimit == 1;

        /// <summary>
        /// Only the first write after the lock is released takes effect; later selections keep the
        /// older LastPano until FlagLastPanoAsReadyForRemoval unlocks it.
        /// </summary>
        public Pano LastPano
        {
            get => _lastPano;
            private set
            {
                if (!isLastPanoLocked)
                {
                    isLastPanoLocked = true;
                    _lastPano = value;
                }
            }
        }

        private List<Pano> l_loadedPanos = new List<Pano>(5);
        private List<Pano> l_importantPanos = new List<Pano>(10);
        private List<Pano> l_loadingPanos = new List<Pano>(5);
        private int loadedPanoLimit = 1;
        private int loadingPanoLimit = 1;
        private PanoMemoryQueue panoMemoryQueue;
        private PanoMemoryLoader panoMemoryLoader;
        private Pano _lastPano = null;
        /// <summary>
        /// Set on each accepted LastPano write; while true, LastPano also cannot be removed from
        /// the library (see IsPanoViableForRemoval).
        /// </summary>
        private bool isLastPanoLocked = false;

        /// <summary>
        /// Wires library changes into importance checks, routes queue output into the loader, and
        /// routes loader results back into the list and queue handlers; the first loader callback
        /// records a pano as loading.
        /// </summary>
        public PanoMemoryManager(PanoLibrary panoLibrary)
        {
            panoLibrary.E_OnElementAdded += OnPanoAddedToLibrary;
            panoLibrary.E_OnElementRemoval += OnPanoRemovedFromLibrary;

            panoMemoryQueue = new PanoMemoryQueue(this);
            panoMemoryQueue.SubscribeToQueueEvents(LoadPanoIntoMemory, UnloadPanoFromMemory);

            panoMemoryLoader = new PanoMemoryLoader(this);
            panoMemoryLoader.SubscribeToEvents((Pano pano) => l_loadingPanos.Add(pano),
                                               OnPanoLoadingSuccess, 
                                               OnPanoLoadingFailure, 
                                               OnPanoUnloadingSuccess, 
                                               OnPanoLoadingFailure);
        }

        /// <summary>
        /// Returns early for a NotLoaded pano because EnqueuePanoForUnload throws on that state;
        /// otherwise the pano leaves every list and is unloaded, while SelectedPano itself stays
        /// set.
        /// </summary>
        public void FlagCurrentPanoAsReadyForRemoval()
        {
            if (SelectedPano != null)
            {
                if (SelectedPano.LoadingState == LoadingState.NotLoaded)
                {
                    return;
                }

                l_importantPanos.Remove(SelectedPano);
                l_loadedPanos.Remove(SelectedPano);
                l_loadingPanos.Remove(SelectedPano);

                panoMemoryQueue.EnqueuePanoForUnload(SelectedPano);
                panoMemoryQueue.UpdatePanoUnloadingQueue();
            }
        }

        /// <summary>
        /// In single-pano mode the previous pano is always unloaded; otherwise it is kept if it is
        /// still important, for example as a neighbour of the new selection. Clearing the lock lets
        /// the next selection change record a new LastPano.
        /// </summary>
        public void FlagLastPanoAsReadyForRemoval()
        {
            if (LastPano != null)
            {
                if(isSinglePanoLoadingMode)
                {
                    panoMemoryQueue.EnqueuePanoForUnload(LastPano);
                }
                else
                {
                    panoMemoryQueue.EnqueuePanoForUnloadIfNotImportant(LastPano);
                }
                    panoMemoryQueue.UpdatePanoUnloadingQueue();
            }

            isLastPanoLocked = false;
        }

        /// <summary>
        /// Only the two video pano types are passed to the loader; any other type is ignored.
        /// </summary>
        public void TryLoadVideoPanoImageSpots(VideoPano newSelectedPano)
        {
            if (newSelectedPano.PanoType == PanoType.VidSphericalMono || newSelectedPano.PanoType == PanoType.VidSphericalStereo)
            {
                panoMemoryLoader.LoadVideoPanoImageSpots(newSelectedPano);
            }
        }

        public void UnloadVideoPanoImageSpots(VideoPano panoToUnload)
        {
            if (panoToUnload.IsNull())
            {
                return;
            }
            panoMemoryLoader.UnloadImageSpots(panoToUnload);
        }

        /// <summary>
        /// Returns false when the pano is already selected, including null to null. Order matters:
        /// LastPano is captured before the switch, the queues and important set are rebuilt, and
        /// unload candidates are queued before load candidates.
        /// </summary>
        public bool TrySetSelectedPano(Pano newSelectedPano)
        {
            if (SelectedPano == newSelectedPano)
            {
                return false;
            }

            LastPano = SelectedPano;
            SelectedPano = newSelectedPano;

            panoMemoryQueue.ClearQueues();
            l_importantPanos.Clear();

            if(!isSinglePanoLoadingMode)
            {
                SelectedConstellation.ConnectedPanoramics.ForEach(connectedPano =>
                {
                    if (connectedPano.ViewableType == ViewableType.Pano)
                    {
                        EnsurePanoImportance(connectedPano as Pano);
                    }
                });
            }

            // The selected pano is made important last so that TryLoadSelectedPanoIntoMemory,
            // which throws for unimportant panos, accepts it.
            EnsurePanoImportance(SelectedPano);
            panoMemoryQueue.EnqueueUnimportantPanosForUnload();
            panoMemoryQueue.EnqueueImportantPanosForLoad();

            // Loads directly when there is space, or puts the selected pano at the head of the
            // loading queue; UpdateAllQueues then runs unloads before loads.
            TryLoadSelectedPanoIntoMemory();
            panoMemoryQueue.UpdateAllQueues();

            // Trace with limits of 1: the previous pano is loaded and is LastPano, so it is not
            // queued for unload and no space is free. The selected pano sits first in the loading
            // queue, and this push starts it past the limit.
            if(isSinglePanoLoadingMode)
            {
                panoMemoryQueue.ForcePushLoadingQueue();
            }

            return true;
        }

        /// <summary>
        /// A pano that is already loaded only raises the loaded event, and one that is still
        /// loading is left to OnPanoLoadingSuccess.
        /// </summary>
        private void TryLoadSelectedPanoIntoMemory()
        {
            if (SelectedPano == null)
            {
                return;
            }

            if (SelectedPano.LoadingState == LoadingState.Loaded)
            {
                OnSelectedPanoSet();
                return;
            }

            if (SelectedPano.LoadingState == LoadingState.IsLoading)
            {
                return;
            }

            if (!l_importantPanos.Contains(SelectedPano))
            {
                throw new Exception($"Trying to load UNIMPORTANT pano: {SelectedPano.Name}");
            }

            if (IsLoadingSpaceAvailbale)
            {
                LoadPanoIntoMemory(SelectedPano);
                return;
            }

            // When memory is full, the selected pano jumps the queue, and one random loaded pano
            // other than the selected and last panos is queued for eviction.
            panoMemoryQueue.EnqueueAsFirstForLoad(SelectedPano);
            panoMemoryQueue.EnqueueRandomNotSelectedNotLastPanoForUnload();
        }

        private void LoadPanoIntoMemory(Pano pano)
        {
            panoMemoryLoader.LoadPanoIntoMemory(pano);
        }

        private void UnloadPanoFromMemory(Pano pano)
        {
            panoMemoryLoader.UnloadPanoFromMemory(pano);
        }

        /// <summary>
        /// Skips null, which the "as Pano" cast in TrySetSelectedPano can produce, and never adds a
        /// pano twice.
        /// </summary>
        private void EnsurePanoImportance(Pano importantPano)
        {
            if (importantPano != null && !l_importantPanos.Contains(importantPano))
            {
                l_importantPanos.Add(importantPano);
            }
        }

        /// <summary>
        /// Moves the pano from loading to loaded. If the selection changed while it was loading and
        /// it is no longer important, it is queued for unload at once. The queues are then re-run
        /// because a loading slot is now free.
        /// </summary>
        private void OnPanoLoadingSuccess(Pano loadedPano)
        {
            l_loadedPanos.Add(loadedPano);
            l_loadingPanos.Remove(loadedPano);

            if (loadedPano == SelectedPano)
            {
                OnSelectedPanoSet();
            }

            panoMemoryQueue.EnqueuePanoForUnloadIfNotImportant(loadedPano);
            panoMemoryQueue.UpdateAllQueues();
        }

        private void OnPanoLoadingFailure(Pano loadedPano)
        {
            // When the selected pano fails, the selection falls back to the previous pano, and
            // listeners receive the pano that failed.
            bool wasSelected = loadedPano == SelectedPano;
            if (wasSelected)
            {
                SelectedPano = LastPano;
            }
            // The queues are re-run before listeners are told, so the freed loading slot is reused
            // first.
            l_loadingPanos.Remove(loadedPano);
            panoMemoryQueue.UpdateAllQueues();

            if (wasSelected)
            {
                E_OnSelectedPanoNotSet.InvokeIfNotNull(loadedPano);
            }
        }

        /// <summary>
        /// A pano that became important again while it was unloading is queued to load once more.
        /// </summary>
        private void OnPanoUnloadingSuccess(Pano unloadedPano)
        {
            l_loadedPanos.Remove(unloadedPano);
            panoMemoryQueue.EnqueuePanoForLoadIfImportant(unloadedPano);
            panoMemoryQueue.UpdateAllQueues();
        }

        private void OnPanoUnloadingFailure(Pano unloadedPano)
        {
            throw new Exception($"Failed to unload pano: {unloadedPano.Id}");
        }

        private void OnSelectedPanoSet()
        {
            E_OnSelectedPanoLoaded.InvokeIfNotNull(SelectedPano);
        }

        /// <summary>
        /// A new library pano matters only when it is connected to the selected constellation.
        /// </summary>
        private void OnPanoAddedToLibrary(Pano addedPano)
        {
            TestIfShouldBeImportantAndEnqueueForLoadIfSo(addedPano);
        }

        /// <summary>
        /// Throws for a pano that is loading, selected, or the locked LastPano; other panos lose
        /// importance and leave memory.
        /// </summary>
        private void OnPanoRemovedFromLibrary(Pano removedPano)
        {
            if (!IsPanoViableForRemoval(removedPano))
            {
                throw new Exception($"Removing currently viewed pano {removedPano.Name}");
            }

            ForceRemoveImportantPano(removedPano);
        }

        private void TestIfShouldBeImportantAndEnqueueForLoadIfSo(Pano testedPano)
        {
            if (SelectedPano == null || SelectedConstellation == null)
            {
                return;
            }

            if (SelectedConstellation.ConnectedPanoramics.Contains(testedPano))
            {
                EnsurePanoImportance(testedPano);
                panoMemoryQueue.EnqueuePanoForLoadIfImportant(testedPano);
                panoMemoryQueue.UpdatePanoLoadingQueue();
            }
        }

        /// <summary>
        /// Only important panos are handled. A NotLoaded pano just leaves the loading queue and a
        /// Loaded one is unloaded at once, while IsLoading cannot reach here because the viability
        /// check rejects it.
        /// </summary>
        private void ForceRemoveImportantPano(Pano removedPano)
        {
            if (l_importantPanos.Contains(removedPano))
            {
                l_importantPanos.Remove(removedPano);

                switch (removedPano.LoadingState)
                {
                    case LoadingState.NotLoaded:
                        panoMemoryQueue.RemovePanoFromLoadingQueue(removedPano);
                        break;
                    case LoadingState.Loaded:
                        panoMemoryQueue.EnqueuePanoForUnload(removedPano);
                        panoMemoryQueue.UpdatePanoUnloadingQueue();
                        break;
                }
            }
        }

        /// <summary>
        /// LastPano counts as removable only after FlagLastPanoAsReadyForRemoval has unlocked it.
        /// </summary>
        public bool IsPanoViableForRemoval(Pano pano)
        {
            return pano.LoadingState != LoadingState.IsLoading && pano != SelectedPano && (pano != LastPano || isLastPanoLocked == false);
        }
    }
}
