/*
 * Plain holder for a content URL and its timestamp, two on/off flags, and five icon sprites for
 * warps and the spot types.
 */
using UnityEngine;

public class CustomSettings
{
    public string ContentUrl;
    public string Timestamp;

    //Icons
    public bool HeatmapActivated;
    public bool AnalyticsNativeActivated;
    public Sprite Warp;
    public Sprite InfoSpot;
    public Sprite ImageSpot;
    public Sprite VideoSpot;
    public Sprite FloorplanSpot;
}
