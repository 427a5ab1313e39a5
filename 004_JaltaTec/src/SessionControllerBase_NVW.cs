/*
 * Overrides avatar pointer input with an empty body, so pointer input does nothing.
 */
using Photon.Pun;
using JaltaTec.Pano;
using UnityEngine;

public class SessionControllerBase_NVW : SessionControllerBase_Oculus
{
    protected override void HandleAvatarPointerInput()
    {
        
    }
}
