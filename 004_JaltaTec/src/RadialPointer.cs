using UnityEngine;

/// <summary>
/// Marks the pointer object the radial menu input manager points at the menu with.
/// </summary>
public class RadialPointer : MonoBehaviour
{
}
