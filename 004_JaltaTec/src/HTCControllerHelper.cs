using UnityEngine;

/// <summary>
/// Marks a tracked HTC Vive controller object, so the radial menu and the camera rotator can
/// tell the right and the left controller apart.
/// </summary>
public class HTCControllerHelper : MonoBehaviour
{
}
