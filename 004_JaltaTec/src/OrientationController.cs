/*
 * Sets the screen orientation to portrait on Start, and offers static calls that switch between
 * portrait and landscape-left.
 */
using UnityEngine;

public class OrientationController : MonoBehaviour
{
    void Start()
    {
        Screen.orientation = ScreenOrientation.Portrait;
    }
    
    public static void SetPortrait()
    {
        Screen.orientation = ScreenOrientation.Portrait;
    }

    public static void SetLandscape()
    {
        Screen.orientation = ScreenOrientation.LandscapeLeft;
    }
}
