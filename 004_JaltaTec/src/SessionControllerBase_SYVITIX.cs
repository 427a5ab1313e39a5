/*
 * Initialize stores the main camera transform as HeadTransform before base initialization; mark
 * placement is overridden to do nothing.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.EventSystems;

public class SessionControllerBase_SYVITIX : Networking.SessionControllerBase
{
    private readonly float m_tapTreshold = 1f;
    private readonly float m_voipHoldTreshold = 2f;
    private float m_lastTapTime = 0f;
    private bool m_hasTapped;
    private bool m_hasToggledVoip;
    private float m_touchHoldTime;

    private bool _shouldPlaceMark;
    private bool _shouldToggleVoip;

    private bool touchBegan;
    private float touchBeganTime;
    private float longPressThreshold = 1f;
    private Vector2 touchBeganPosition;
    
    
    /// <summary>
    /// Null until Initialize runs.
    /// </summary>
    public Transform HeadTransform { get; private set; }

    public override bool Initialize(PhotonView photonView)
    {
        HeadTransform = Camera.main.transform;
        return base.Initialize(photonView);
    }
    
    
    public override void HandleMarkPlacement()
    {
    }
}
