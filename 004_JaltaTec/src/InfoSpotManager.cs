/*
 * Mirrors the image spot manager for info spots. Views are drawn from a pool, configured in order
 * from the given list, and pooled again when they raise E_OnDisabled. RemoveInfo disables every
 * active view and clears the list, and highlight calls go to the active view whose SpotId matches.
 */
using System.Collections.Generic;
using System.Linq;

public class InfoSpotManager
{
    private readonly JaltaTec.Pano.SceneElementPool<InfoSpot, InfoSpotView> infoObjectPool;
    private readonly List<InfoSpotView> activeInfo = new List<InfoSpotView>();

    private string prefabPath = "SceneElements/InfoSpotView";

    public InfoSpotManager()
    {
        // Create the info spot pool
        infoObjectPool = new JaltaTec.Pano.SceneElementPool<InfoSpot, InfoSpotView>(3, prefabPath);
    }

    // Public method to spawn num infoObjects
    public void SetupInfo(List<InfoSpot> info)
    {
        try
        {
            // Null input adds nothing, and any exception during setup is caught and dropped.
            if (info == null) return;

            activeInfo.AddRange(infoObjectPool.GetElements(info.Count));

            for (int i = 0; i < info.Count; i++)
            {
                activeInfo[i].Configure(info[i]);
                activeInfo[i].E_OnDisabled += RecycleInfoViewObject;

            }
        }
        catch (System.Exception)
        {
        }
    }

    // Public method to despawn all active infoObjects
    public void RemoveInfo()
    {
        try
        {
            for (int i = 0; i < activeInfo.Count; ++i)
            {
                // Only Disable is called here, with no BeforeDisable step of the kind the image
                // spot manager uses.
                activeInfo[i].Disable();
            }

            activeInfo.Clear();
        }
        catch (System.Exception)
        {
        }
    }

    public void HandleInfoSpotSEHighlight(bool hover, string id)
    {
        // The first view with a matching id wins; no match leaves all views as they are.
        InfoSpotView spot = activeInfo.FirstOrDefault((p) => p.SpotId == id);

        if (spot == null)
            return;

        spot.SEHighlight(hover);
    }

    // Method to recycle an InfoView to the pool
    private void RecycleInfoViewObject(InfoSpotView infoObject)
    {
        infoObjectPool.PoolElement(infoObject);
    }
}
