/*
 * Reports VR mode as off and provides helpers for frame rate and render scale that do nothing.
 */
using System.Collections;
using Oculus.Platform;
using UnityEngine;

public static class VrUtils
{
    public static bool IsVrMode => false;

    public static IEnumerator SetFrequency(bool maxFpsEnabled)
    {
        yield return null;
    }

    public static void ValidateRenderScale(float render_scale, bool max_fps)
    {
    }
}
