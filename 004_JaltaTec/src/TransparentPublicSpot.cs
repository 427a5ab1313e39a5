/*
 * Transparent spot variant adding an optional landing angle for its destination.
 */
using Newtonsoft.Json;
using UnityEngine;

public class TransparentPublicSpot: TransparentSpot
{
    public float? LandingAngle;
}
