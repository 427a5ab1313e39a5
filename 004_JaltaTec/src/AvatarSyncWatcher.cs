/*
 * Synchronizes an avatar's pose over Photon: the owner's client records compact stream data from
 * its local avatar each serialize tick, and other clients apply it to a matching remote avatar.
 * OnPhotonInstantiate must run first, because it stores the owner's actor number and the session
 * controller that the reading side uses to find that remote avatar.
 */
using Photon.Pun;
using UnityEngine;
using Newtonsoft.Json;
using Networking;
using Oculus.Avatar2;
using Photon.Voice.PUN;

public class AvatarSyncWatcher : MonoBehaviour, IPunObservable, IPunInstantiateMagicCallback
{
    [SerializeField] private theVLocalAvatar LocalAvatar;
    [SerializeField] private theVRemoteAvatar RemoteAvatar;
    private int ownerID = -1;
    private SessionControllerRFT SessionController;

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            //send stream data
            byte[] streamData = LocalAvatar.RecordStreamData(OvrAvatarEntity.StreamLOD.Low);
            // Nothing is sent on a tick where the local avatar produced no data.
            if (!streamData.IsNull())
            {
                stream.SendNext(streamData);
            }
        }
        else if (stream.IsReading)
        {
            //read avatar stream
            byte[] streamData = (byte[]) stream.ReceiveNext();
            // Until the remote avatar is found, each received packet is dropped and a lookup by
            // owner ID is tried instead.
            if (!RemoteAvatar.IsNull())
            {
                // Data is applied only after the remote skeleton has loaded.
                if (!streamData.IsNull() && RemoteAvatar.skeletonLoaded)
                {
                    //apply received data to remote avatar
                    RemoteAvatar.ApplyStreamData(streamData);
                }
            }
            else
            {
                TryFindRemoteAvatar();
                return;
            }
        }
    }

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        ownerID = info.photonView.Owner.ActorNumber;
        // Looks the controller up by object name, so a scene object called "SessionController"
        // holding that component is required.
        SessionController =
            GameObject.Find("SessionController").GetComponent<SessionControllerRFT>();
        // Only the client that created and owns this view binds the local avatar to record from.
        if (info.Sender.IsLocal && info.photonView.IsMine)
        {
            LocalAvatar = LocalAvatarSpawner.Instance.avatar;
        }
    }

    void TryFindLocalAvatar()
    {
        LocalAvatar = LocalAvatarSpawner.Instance.avatar;
    }

    void TryFindRemoteAvatar()
    {
        RemoteAvatar = SessionController.Base.TryGetRemoteAvatar(ownerID);
    }
}
