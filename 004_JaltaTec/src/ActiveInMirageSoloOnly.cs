/*
 * At Start, deactivates its object unless VrDevice.IsMirageSolo is true.
 */
using UnityEngine;

public class ActiveInMirageSoloOnly : MonoBehaviour
{
    void Start()
    {
        if (!VrDevice.IsMirageSolo)
        {
            gameObject.SetActive(false);
        }
    }
}
