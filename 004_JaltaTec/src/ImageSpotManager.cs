/*
 * Shows one pooled view per image spot and returns views to the pool when they are disabled.
 * SetupSpots draws views from the pool, configures each one and subscribes the recycle handler.
 * RemoveSpots disables all active views and forgets them. Highlight calls are routed to the active
 * view whose SpotId matches.
 */
using System.Collections.Generic;
using System.Linq;

public class ImageSpotManager
{
    private readonly JaltaTec.Pano.SceneElementPool<ImageSpot, ImageSpotView> _imageSpotsPool;
    private readonly List<ImageSpotView> _activeSpots = new List<ImageSpotView>();

    private string prefabPath = "SceneElements/ImageSpotView";
    public ImageSpotManager()
    {
        // Create the image spot pool
        _imageSpotsPool = new JaltaTec.Pano.SceneElementPool<ImageSpot, ImageSpotView>(3, prefabPath);
    }

    /// <summary>
    /// Looks up the first active view with the given id; an unknown id does nothing.
    /// </summary>
    public void HandleImageSpotSEHighlight(bool hover, string id)
    {
        ImageSpotView spot = _activeSpots.FirstOrDefault((p) => p.SpotId == id);

        if (spot == null)
            return;
        
        spot.SEHighlight(hover);
    }

    // Spawns and configures one view per image spot
    public void SetupSpots(List<ImageSpot> imageSpot)
    {
        try
        {
            // A null list leaves the active views unchanged, and any exception during setup is
            // caught and ignored.
            if (imageSpot == null)
            {
                return;
            }

            _activeSpots.AddRange(_imageSpotsPool.GetElements(imageSpot.Count));

            for (int i = 0; i < imageSpot.Count; i++)
            {
                _activeSpots[i].Configure(imageSpot[i]);
                // When the view raises E_OnDisabled, RecycleImageSpotViewObject hands it back to
                // the pool.
                _activeSpots[i].E_OnDisabled += RecycleImageSpotViewObject;
            }

        }
        catch (System.Exception)
        {
        }
    }

    // Despawns all active image spots
    public void RemoveSpots()
    {
        try
        {
            for (int i = 0; i < _activeSpots.Count; ++i)
            {
                ImageSpotView spot = _activeSpots[i];
                // BeforeDisable runs ahead of Disable for each view, and the list is cleared only
                // after every view has been disabled.
                spot.BeforeDisable();
                spot.Disable();
            }
            _activeSpots.Clear();
        }
        catch (System.Exception)
        {
        }
    }

    // Returns a disabled image spot view to the pool
    private void RecycleImageSpotViewObject(ImageSpotView imageSpot)
    {
        _imageSpotsPool.PoolElement(imageSpot);
    }
}
