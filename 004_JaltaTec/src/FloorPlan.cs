/*
 * Pairs a floor-plan picture with its warps, and loads or unloads that picture through shared
 * singleton services. A panorama counts as a floor plan when its name equals floorPlan.jpg,
 * ignoring case, so FLOORPLAN.JPG matches but floorPlan.png does not.
 */
using System.Collections.Generic;
using JaltaTec;
using UnityEngine;

public class FloorPlan
{
    public static readonly string IMAGE_NAME = "floorPlan.jpg";
    
    public Picture Image { get; set; }
    public List<Warp> Warps { get; set; }

    public void LoadToMemory()
    {
        var request = new LoadPictureDataRequest(Image, false, true, false, FilterMode.Bilinear, 1);

        RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(request);
    }

    public void UnloadFromMemory()
    {
        TextureUnloader.Instance.UnloadPicture(Image, null, true, true);
    }

    public static bool IsPanoFloorPlan(PanoramicContent panoramic)
    {
        // A null Name throws NullReferenceException here.
        return panoramic.Name.Equals(IMAGE_NAME, System.StringComparison.InvariantCultureIgnoreCase);
    }

    public static bool IsPanoFloorPlan(RemotePanoramic panoramic)
    {
        return panoramic.Name.Equals(IMAGE_NAME, System.StringComparison.InvariantCultureIgnoreCase);
    }
}
