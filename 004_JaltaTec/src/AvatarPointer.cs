using Networking;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// The shared drawing pointer held in an avatar's hand (Photon prefab "AvatarPointer"): a ray that can
/// be shown and draw strokes (AvatarDrawer) in one of several colours. A remote copy links itself to
/// its owner's avatar through the session controller.
/// </summary>
public class AvatarPointer : MonoBehaviourPun, IPunInstantiateMagicCallback
{
    public Transform leftHand;
    public Transform rightHand;

    [SerializeField] private GameObject _ray;
    [SerializeField] private Transform _tip;
    [SerializeField] private Color[] _drawingColors = { Color.red, Color.green, Color.yellow, Color.white, Color.black };

    private bool _remoteHandness = true;
    private AvatarDrawer _drawer;
    private bool _hasRemoteOffset;
    private Vector3 _localPositionBeforeOffset;
    private Vector3 _localEulerAnglesBeforeOffset;

    /// <summary>Index of the drawing colour; players publish it so remote copies draw alike.</summary>
    public int ColorIndex { get; private set; }

    private Color CurrentColor => _drawingColors.Length > 0 ? _drawingColors[ColorIndex] : Color.white;

    /// <summary>
    /// The hand a remote player holds the pointer in (true is right); moves the pointer to that hand,
    /// keeping its pose in the hand.
    /// </summary>
    public bool remoteHandness
    {
        get => _remoteHandness;
        set
        {
            _remoteHandness = value;
            var hand = value ? rightHand : leftHand;
            if (hand == null || transform.parent == hand)
            {
                return;
            }

            var localPosition = transform.localPosition;
            var localRotation = transform.localRotation;
            transform.SetParent(hand);
            transform.localPosition = localPosition;
            transform.localRotation = localRotation;
        }
    }

    private void Awake()
    {
        Disable();
    }

    /// <summary>Remote copies are handed to the session controller, which parents them to the owner's avatar.</summary>
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if (info.photonView.IsMine)
        {
            return;
        }

        (SessionControllerBase.Instance as SessionControllerBase_Oculus)?.EnqueueAvatarPointerLinkageToPlayer(this, info.photonView.Owner);
    }

    public void Enable()
    {
        if (_ray != null)
        {
            _ray.SetActive(true);
        }
    }

    public void Disable()
    {
        if (_ray != null)
        {
            _ray.SetActive(false);
        }
    }

    public void StartPointerDrawing()
    {
        if (_drawer != null)
        {
            return;
        }

        _drawer = new GameObject("AvatarDrawer").AddComponent<AvatarDrawer>();
        _drawer.Begin(_tip != null ? _tip : transform, CurrentColor);
    }

    public void StopDrawing()
    {
        if (_drawer != null)
        {
            _drawer.End();
        }

        _drawer = null;
    }

    public void NextDrawingColor()
    {
        UpdateColor(ColorIndex + 1);
    }

    public void PreviousDrawingColor()
    {
        UpdateColor(ColorIndex - 1);
    }

    /// <summary>Any index wraps round the palette. A stroke in progress goes on in the new colour.</summary>
    public void UpdateColor(int colorIndex)
    {
        var count = Mathf.Max(_drawingColors.Length, 1);
        ColorIndex = (colorIndex % count + count) % count;

        var rayRenderer = _ray != null ? _ray.GetComponent<MeshRenderer>() : null;
        if (rayRenderer != null)
        {
            rayRenderer.material.color = CurrentColor;
        }

        if (_drawer != null)
        {
            StopDrawing();
            StartPointerDrawing();
        }
    }

    /// <summary>Places a remote pointer at the offset its owner published, in its parent's space.</summary>
    public void SetRemoteOffset(Vector3 position, Vector3 eulerAngles)
    {
        if (!_hasRemoteOffset)
        {
            _localPositionBeforeOffset = transform.localPosition;
            _localEulerAnglesBeforeOffset = transform.localEulerAngles;
            _hasRemoteOffset = true;
        }

        transform.localPosition = position;
        transform.localEulerAngles = eulerAngles;
    }

    public void ClearRemoteOffset()
    {
        if (!_hasRemoteOffset)
        {
            return;
        }

        transform.localPosition = _localPositionBeforeOffset;
        transform.localEulerAngles = _localEulerAnglesBeforeOffset;
        _hasRemoteOffset = false;
    }
}
