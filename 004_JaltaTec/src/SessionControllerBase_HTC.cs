/*
 * Places a mark 2 units along the main camera ray through the laser pointer tip. Once a room is
 * joined, the takeover button is marked as capable.
 */
using JaltaTec;
using JaltaTec.InputManagement;
using UnityEngine;

public class SessionControllerBase_HTC : Networking.SessionControllerBase
{
    public override bool Initialize(Photon.Pun.PhotonView photonView)
    {
        return base.Initialize(photonView);
    }

    public override void HandleMarkPlacement()
    {
        var screenPoint = LaserPointer.Instance.PointerTipScreenPosition;
        var ray = Camera.main.ScreenPointToRay(screenPoint);
        const float distance = 2f;
        PlaceMarkAt(ray.GetPoint(distance));
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        TakeoverButton.UpdateTakeoverCapableState(true);
    }
}
