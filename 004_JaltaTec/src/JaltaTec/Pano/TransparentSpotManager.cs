/*
 * Shows pooled views for the transparent spots of a panorama constellation. Setting a
 * constellation first removes the previous one's views and unsubscribes from its updates, then
 * takes one view per spot from a pool prefilled with three, pairs them by index with the spots,
 * and enables the raycaster only if there is at least one spot. Views go back to the pool through
 * their E_OnDisabled event, and constellation updates refresh every active view's state.
 */
using System.Collections.Generic;
using System;
using UnityEngine.EventSystems;
using JaltaTec.InputManagement;
using Spot = TransparentSpot;
using SpotView = TransparentSpotView;

namespace JaltaTec.Pano
{
    public class TransparentSpotManager
    {
        private readonly SceneElementPool<Spot, SpotView> _spotPool;
        
        public event Action<Spot> E_OnTransparentSpotClicked;
        public bool ContainsActiveSpots => _activeSpots.Count > 0;
        private readonly List<SpotView> _activeSpots = new();

        private string prefabPath = "SceneElements/TransparentSpotView";
        
        private PanoConstellation currentConstellation;
        public PhysicsRaycaster transparentSpotRaycaster;

        public TransparentSpotManager(PhysicsRaycaster transparentSpotRaycaster)
        {
            this.transparentSpotRaycaster = transparentSpotRaycaster;
            // Three views are created up front; the pool grows when a constellation needs more.
            _spotPool = new SceneElementPool<Spot, SpotView>(capacity: 3, prefabPath: prefabPath);
        }
        
        public void SetupTransparentSpotsByConstellation(PanoConstellation constellation)
        {
            try
            {
                SetCurrentConstellation(constellation);

                // A null constellation leaves no active views, since the previous ones were
                // removed while switching.
                if (constellation == null) return;

                var totalSpotsCount = constellation.TransparentSpots.Count +
                                      constellation.DepthmapTransparentSpots.Count +
                                      constellation.TransparentPublicSpots.Count;

                // One view per spot across the three lists, e.g. 2 + 1 + 0 spots take 3 views.
                _activeSpots.AddRange(_spotPool.GetElements(totalSpotsCount));
                ConfigureActiveSpots();
            }
            catch (Exception)
            {
            }
        }

        public void EnableActiveSpots()
        {
            for (int i = 0; i < _activeSpots.Count; i++)
            {
                _activeSpots[i].UpdateState();
            }
        }

        private void ConfigureActiveSpots()
        {
            var spots = new List<Spot>();

            spots.AddRange(currentConstellation.TransparentSpots);
            spots.AddRange(currentConstellation.DepthmapTransparentSpots);
            spots.AddRange(currentConstellation.TransparentPublicSpots);
            
            for (int i = 0; i < _activeSpots.Count; i++)
            {
                // Views are paired with spots by index in the order the three lists were combined,
                // so this relies on _activeSpots holding one view per spot.
                var spot = spots[i];
                var spotView = _activeSpots[i];

                spotView.Debug = DebugMode;
                // Passing the event here hands over its current delegate, so handlers added to
                // E_OnTransparentSpotClicked later do not reach views already configured.
                spotView.Configure(spot, E_OnTransparentSpotClicked);
                spotView.E_OnDisabled += RecycleSpotViewObject;
            }

            // The raycaster is turned off when the constellation has no spots.
            transparentSpotRaycaster.enabled = spots.Count > 0;
        }

        private void SetCurrentConstellation(PanoConstellation constellation)
        {
            if (currentConstellation != null)
            {
                RemoveTransparentSpots();
                currentConstellation.E_OnUpdated -= UpdateSpotStates;
            }

            currentConstellation = constellation;

            if (currentConstellation != null)
            {
                currentConstellation.E_OnUpdated += UpdateSpotStates;
            }
        }

        /// <summary>
        /// Views are returned to the pool by the E_OnDisabled handler, not in this method; this
        /// method only disables them and clears the list.
        /// </summary>
        public void RemoveTransparentSpots()
        {
            for (int i = 0; i < _activeSpots.Count; i++)
            {
                _activeSpots[i].Disable();
            }

            _activeSpots.Clear();
        }

        private void RecycleSpotViewObject(SpotView spotViewObject)
        {
            _spotPool.PoolElement(spotViewObject);
        }

        private void UpdateSpotStates()
        {
            for (int i = 0; i < _activeSpots.Count; i++)
            {
                _activeSpots[i].UpdateState();
            }
        }

        public static float lastTransparentSpotClick = 0f;
        private bool DebugMode = false;

        /// <summary>
        /// The flag is also stored so views configured later start with the same debug setting.
        /// </summary>
        public void EnableDebug(bool enable)
        {
            DebugMode = enable;
            foreach (var spotView in _activeSpots)
            {
                spotView.EnableDebugMode(enable);
            }
        }
        
        public static void TransparentSpotPointedChange(TransparentSpotView view)
        {
            // Swiping is enabled only while pointing at a spot with no destination id; a null view
            // or a spot with a destination disables it.
            if (!view.IsNull() && view.TransparentSpot.DestinationId.IsNullOrEmpty())
            {
                InputManager.Instance.SwipeOnTransparentSpotEnabled = true;
            }
            else
            {
                InputManager.Instance.SwipeOnTransparentSpotEnabled = false;
            }
        }
    }
}
