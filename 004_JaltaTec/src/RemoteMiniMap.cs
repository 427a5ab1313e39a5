/*
 * Groups a mini map's content with its warps, info spots and media spots, and inherits Id and
 * Name.
 */
using System.Collections.Generic;
using UnityEngine.UI;

public class RemoteMiniMap : RemoteObject
{
    public string OrigId;
    public ContentInfo Content;

    public List<RemoteWarp> Warps;
    public List<RemoteInfoSpot> InfoSpots;
    public List<RemoteMediaSpot> MediaSpots;
}
