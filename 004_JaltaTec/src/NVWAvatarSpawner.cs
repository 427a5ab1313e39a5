/*
 * Holds the avatar head and shirt materials; Awake does nothing.
 */
using UnityEngine;

public class NVWAvatarSpawner : MonoBehaviour
{
    public Material _AvatarHeadMaterial;
    public Material _AvatarShirtMaterial;

    private void Awake()
    {
    }
}
