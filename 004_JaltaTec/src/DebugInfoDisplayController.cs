using JaltaTec;
using JaltaTec.Settings;
using Networking;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Debug overlay with a connection LED that shows the shared-session server state: green in the
/// lobby or a room, yellow on the master server, red when not connected.
/// </summary>
public class DebugInfoDisplayController : MonoBehaviour
{
    [SerializeField] private Image _connectionStatusLED;
    [SerializeField] private Color _okColor = Color.green;
    [SerializeField] private Color _warningColor = Color.yellow;
    [SerializeField] private Color _noConnectionColor = Color.red;

    private void Start()
    {
        SetConnectionStatusLEDActive(SettingsManager.CurrentDevSettings.ConnectionStatusDisplay);
    }

    private void OnEnable()
    {
        NetStateManager.E_StateChanged += OnNetStateChanged;
        OnNetStateChanged(NetStateManager.CurrentStateType);
    }

    private void OnDisable()
    {
        NetStateManager.E_StateChanged -= OnNetStateChanged;
    }

    public void SetConnectionStatusLEDActive(bool active)
    {
        _connectionStatusLED.gameObject.SetActive(active);
    }

    private void OnNetStateChanged(NetStateType state)
    {
        switch (GetConnectionStatus(state))
        {
            case ConnectionStatus.Ok:
                _connectionStatusLED.color = _okColor;
                break;
            case ConnectionStatus.Warning:
                _connectionStatusLED.color = _warningColor;
                break;
            default:
                _connectionStatusLED.color = _noConnectionColor;
                break;
        }
    }

    private static ConnectionStatus GetConnectionStatus(NetStateType state)
    {
        switch (state)
        {
            case NetStateType.InLobby:
            case NetStateType.InRoom:
                return ConnectionStatus.Ok;
            case NetStateType.InMasterServer:
                return ConnectionStatus.Warning;
            default:
                return ConnectionStatus.NoConnection;
        }
    }
}
