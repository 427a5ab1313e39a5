/*
 * On Photon instantiation of a voice object, hands its PhotonVoiceView to the session controller
 * found in the scene, tried in two types, so it can be linked to the sending player's avatar. It
 * then routes lip sync: the owner's copy attaches its lip-sync context to the local avatar when
 * one exists and otherwise disables it, and remote copies disable theirs.
 */
using System;
using Oculus.Avatar2;
using Photon.Pun;
using Photon.Voice.PUN;
using UnityEngine;

namespace Networking{
public class VoipLinker : MonoBehaviour, IPunInstantiateMagicCallback
{
    private bool isMine = false;
    
    private AudioSource _audioSource;
    
    public static event EventHandler E_OnReceivedAudioFrame;

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        var photonVoice = gameObject.GetComponent<PhotonVoiceView>();
        // Falls back to the second controller type when the first is absent; with neither, no
        // voice linkage is queued.
        SessionControllerBase_Oculus sessionController = UnityEngine.Object.FindObjectOfType<SessionControllerRFT>()?.Base;
        if (sessionController == null)
        {
            sessionController = UnityEngine.Object.FindObjectOfType<SessionControllerNVW>()?.Base;
        }

        if (sessionController != null)
        {
            sessionController.EnqueueAvatarVoiceLinkage(info.Sender, photonVoice);
        }

        var lipSyncContext = gameObject.GetComponent<OvrAvatarLipSyncContext>();
        if (photonVoice.photonView.IsMine)
        {
            isMine = true;
     
            if (!(LocalAvatarSpawner.LocalAvatar).IsNull())
            {
                var localAvatar = LocalAvatarSpawner.LocalAvatar.GetComponent<theVLocalAvatar>();
                if (!localAvatar.IsNull())
                {
                    localAvatar.SetLipSync(lipSyncContext);
                }
            }
            else
            {
                lipSyncContext.enabled = false;
            }
            
        }
        else if (!lipSyncContext.IsNull())
        {
            lipSyncContext.enabled = false;
        }
    }
}
}
