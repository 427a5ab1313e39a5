/*
 * Runs startup content loading across the predefined, offline-package, local-pano and remote
 * loaders, and re-raises each loader's per-item event as one E_OnSingleContentLoaded. Progress is
 * tracked as a set of LoadTasks bits in CurrentTasks, so IsLoadingContent stays true while any bit
 * is set. Load sets the startup bits, clears each as its stage ends, and clears Initialization
 * last after a three-second realtime wait. The remote loader sets and clears its own Remote bit
 * through its download events. E_LoadingStarted and E_LoadingFinished mark the moves between idle
 * and busy.
 */
using System;
using UnityEngine;

namespace JaltaTec.Pano
{
    public static class ContentLoader
    {
        /// <summary>
        /// Each member is a distinct bit, so tasks can be combined with | and tested or cleared
        /// independently. Initialization, Predefined and Local together are 1|2|4 = 7.
        /// </summary>
        [Flags]
        public enum LoadTasks
        {
            Initialization = 1 << 0,
            Predefined = 1 << 1,
            Local = 1 << 2,
            Remote = 1 << 3,
            OfflinePackage = 1 << 4
        }

        private static RemoteData _remoteData;

        public static event Action<ViewableContent> E_OnSingleContentLoaded;
        public static event Action E_LoadingStarted;
        public static event Action E_LoadingFinished;
        public static bool IsLoadingContent => CurrentTasks != 0;
        public static LoadTasks CurrentTasks { get; private set; }

        static bool _initialized = false;

        /// <summary>
        /// The static constructor wires the forwarding handlers before any ContentLoader member is
        /// first used, so items loaded during Load reach subscribers of E_OnSingleContentLoaded.
        /// </summary>
        static ContentLoader()
        {
            PredefinedContentLoader.E_OnSingleContentLoaded += (ViewableContent c) => E_OnSingleContentLoaded.InvokeIfNotNull(c);
            PanoLoader.E_OnPanoLoaded += (Pano c) => E_OnSingleContentLoaded.InvokeIfNotNull(c);
            // A remote download can start while the startup bits are still set. In that case
            // Remote is only added to the set and no second started event fires.
            RemoteContentLoaderV2.E_OnDownloadStarted += () => OnLoadingStarted(LoadTasks.Remote);
            RemoteContentLoaderV2.E_OnFinished += () => OnLoadingFinished(LoadTasks.Remote);
            RemoteContentLoaderV2.E_OnSingleContentLoaded += (ViewableContent c) => E_OnSingleContentLoaded.InvokeIfNotNull(c);
            PackageLoader.E_OnSingleContentLoaded += (ViewableContent c) => E_OnSingleContentLoaded.InvokeIfNotNull(c);
        }

        public static void LoadLateContent(string url)
        {
            RemoteContentLoaderV2.DownloadLateContent(url);
        }

        /// <summary>
        /// Callers cannot await this async void method. It returns at the first await, while
        /// Initialization is still pending.
        /// </summary>
        public static async void Load()
        {
            Debug.Log("[Content loader] Load called");

            OnLoadingStarted(LoadTasks.Initialization | LoadTasks.Predefined | LoadTasks.Local);

            PredefinedContentLoader.Load();
            // CurrentTasks goes from 7 to 5 here without raising the finished event, since
            // Initialization and Local are still pending.
            OnLoadingFinished(LoadTasks.Predefined);

            PackageLoader.TryLoadOfflinePackages();

            try
            {
                PanoLoader.LoadPanos();
            }
            catch (Exception)
            {
                
            }
            OnLoadingFinished(LoadTasks.Local);
            Debug.Log("[Content loader] After local loading");

            // With an offline package and no user, only the already cached content is enabled.
            // Otherwise the cached remote state is reloaded and a sync is started one frame later.
            if (PackageLoader.OfflinePackageLoaded && UserInfo.HasInstance == false)
            {
                RemoteContentLoaderV2.EnableAllCachedContent();
            }
            else
            {
                // LoadCachedData

                RemoteContentLoaderV2.LoadDepthmapSettingsOverride();
                Debug.Log("[Content loader] Start Remote cached content load");
                //remote
                RemoteContentLoaderV2.LoadCachedData();
                Debug.Log("[Content loader] Loaded cached data");

                RemoteContentLoaderV2.LoadCachedContent(Directories.USER_GALLERIES);
                Debug.Log("[Content loader] Loaded Cached content");
                RemoteContentLoaderV2.EnableAllCachedContent();

                await Awaiters.NextFrame;
                RemoteContentLoaderV2.StartSync();
                Debug.Log("[Content loader] After Started sync");
            }

            // Initialization stays pending for at least three seconds of realtime after the local
            // stages. If Remote is still set when it clears, the finished event is left to the end
            // of the remote download.
            await Awaiters.SecondsRealtime(3.0f);
            OnLoadingFinished(LoadTasks.Initialization);

            
        }

        static void OnLoadingStarted(LoadTasks tasks)
        {
            // The started event fires only on the move from no tasks to some tasks, once they are
            // pending, so its handlers read IsLoadingContent as true.
            var wasIdle = CurrentTasks == 0;
            CurrentTasks |= tasks;
            if (wasIdle)
                E_LoadingStarted.InvokeIfNotNull();
        }

        static void OnLoadingFinished(LoadTasks tasks)
        {
            // The finished event fires only if the tasks passed in are exactly the ones pending;
            // finishing a subset just clears those bits. It fires once they are cleared.
            var allFinished = (CurrentTasks ^ tasks) == 0;
            CurrentTasks &= ~tasks;
            if (allFinished)
                E_LoadingFinished.InvokeIfNotNull();
        }
    }
}
