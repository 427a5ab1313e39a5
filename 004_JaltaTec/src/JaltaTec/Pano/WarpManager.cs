/*
 * Shows one pooled view object for each warp of the current panorama constellation.
 * SetupWarpsByConstellation swaps the constellation and moves the update subscription from the old
 * one to the new. It then takes as many views from the pool as the constellation holds and
 * configures each with its warp and the click event. Each update from the constellation refreshes
 * every active view, and views that raise their disabled event are returned to the pool.
 */
using System;
using System.Collections.Generic;

namespace JaltaTec.Pano
{
    public class WarpManager
    {
        string prefabPath = "SceneElements/WarpViewObject";
        readonly List<WarpViewObject> _activeWarps = new();
        readonly SceneElementPool<Warp, WarpViewObject> _warpPool;
        PanoConstellation currentConstellation;

        public event Action<Warp> E_OnWarpClicked;

        public WarpManager()
        {
            _warpPool = new SceneElementPool<Warp, WarpViewObject>(3, prefabPath);
        }

        public void SetupWarpsByConstellation(PanoConstellation constellation)
        {
            try
            {
                // Runs before the null check, so the old warps are removed and unsubscribed even
                // when the new constellation is null.
                SetCurrentConstellation(constellation);
                if (constellation == null) return;
                int warpCount = constellation.Count;
                _activeWarps.AddRange(_warpPool.GetElements(warpCount));
                ConfigureActiveWarps();
            }
            catch (Exception)
            {
            }
        }

        public void EnableActiveWarps()
        {
            for (int i = 0; i < _activeWarps.Count; i++)
            {
                _activeWarps[i].UpdateState();
            }
        }

        void ConfigureActiveWarps()
        {
            for (int i = 0; i < _activeWarps.Count; i++)
            {
                // Indexing by i assumes the active list holds exactly constellation.Count views,
                // which is true because the list was cleared before AddRange.
                var warp = currentConstellation[i];
                var warpViewObject = _activeWarps[i];
                // Passes the event's current delegate, so handlers added to E_OnWarpClicked
                // afterwards are not seen by this view.
                warpViewObject.Configure(warp, E_OnWarpClicked);
                warpViewObject.E_OnDisabled += RecycleWarpViewObject;
            }
        }

        private void SetCurrentConstellation(PanoConstellation constellation)
        {
            if (currentConstellation != null)
            {
                RemoveWarps();
                currentConstellation.E_OnUpdated -= UpdateWarpStates;
            }

            currentConstellation = constellation;
            if (currentConstellation != null)
                currentConstellation.E_OnUpdated += UpdateWarpStates;
        }

        public void RemoveWarps()
        {
            for (int i = 0; i < _activeWarps.Count; i++)
            {
                _activeWarps[i].Disable();
            }
            _activeWarps.Clear();
        }

        void RecycleWarpViewObject(WarpViewObject warpViewObject)
        {
            _warpPool.PoolElement(warpViewObject);
        }

        void UpdateWarpStates()
        {
            for (int i = 0; i < _activeWarps.Count; i++)
            {
                _activeWarps[i].UpdateState();
            }
        }
    }
}
