/*
 * Controls the session panel that lets a participant take over presenting. It shows or hides the
 * panel and sets whether it accepts input from the network state, checks again when the master
 * client switches, and forwards clicks to SessionManager.TakeoverSession. A static instance and a
 * capability flag let other code toggle the button without holding a reference.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Photon.Voice.Unity;
using JaltaTec;
using Networking;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TakeoverButton : MonoBehaviour
{
    [SerializeField] private CanvasGroup _sePanelCanvasGroup;
    private GameObject _takeoverButton;
    public static TakeoverButton _instance;
    public static bool takeoverCapable;

    public static void UpdateTakeoverCapableState(bool capable)
    {
        takeoverCapable = capable;
        if (_instance != null && _instance._takeoverButton != null)
        {
            _instance._takeoverButton.SetActive(capable);
        }
        PresenterRadialButton.Instance?.RefreshIcon();
    }

    private void Start()
    {
        // The first instance to start becomes the static one. Later instances still subscribe and
        // update their own panel.
        if (_instance == null)
        {
            _instance = this;
        }

        NetStateManager.E_StateChanged += this.OnNetStateChanged;
        SessionManager._sessionController.E_OnMasterSwitched += OnMasterClientSwitched;
        // The current state is applied at once because the event only reports later changes. This
        // call runs before _takeoverButton is looked up.
        OnNetStateChanged(NetStateManager.CurrentStateType);
        _takeoverButton = _sePanelCanvasGroup.GetComponentInChildren<MultiTransitionButton>()?.gameObject;
    }

    private void OnDestroy()
    {
        NetStateManager.E_StateChanged -= this.OnNetStateChanged;
        if (SessionManager._sessionController != null)
        {
            SessionManager._sessionController.E_OnMasterSwitched -= OnMasterClientSwitched;
        }
    }

    private void OnNetStateChanged(NetStateType state)
    {
        if (ConnectionHandler.AppQuits)
        {
            return;
        }

        if (state == NetStateType.InRoom && UserInfo.HasInstance)
        {
            _sePanelCanvasGroup.alpha = 1;
            // In a room the panel is visible. Presenters cannot use it, and others can unless they
            // are the master client in a followed mode.
            if (SessionControllerBase.IsPresenter())
            {
                _sePanelCanvasGroup.interactable = false;
            }
            else
            {
                _sePanelCanvasGroup.interactable = !PhotonNetwork.IsMasterClient || PhotonNetwork.CurrentRoom.GetFollowMode() == FollowMode.FreeRoam;
            }
        }
        else
        {
            _sePanelCanvasGroup.alpha = 0;
            _sePanelCanvasGroup.interactable = false;
        }
    }

    public void Revalidate(bool capable)
    {
        if (UserInfo.HasInstance && capable)
        {
            _sePanelCanvasGroup.alpha = 1;
            _sePanelCanvasGroup.interactable = true;
        }
        else
        {
            // When not capable, alpha is left as it was and only interaction is blocked.
            _sePanelCanvasGroup.interactable = false;
        }
    }

    private void OnMasterClientSwitched()
    {
        OnNetStateChanged(NetStateManager.CurrentStateType);
    }

    public void OnClick()
    {
        SessionManager.TakeoverSession();
    }
}
