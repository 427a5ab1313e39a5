/*
 * Transparent spot variant carrying position offsets, transition and blend times, and a tweening
 * type name.
 */
using Newtonsoft.Json;
using UnityEngine;

public class DepthmapTransparentSpot: TransparentSpot
{
    public float OffsetX;
    public float OffsetY;
    public float OffsetZ;
    
    public float TransitionTime;
    public float BlendTime;

    public string TweeningType;

}
