using JaltaTec;
using JaltaTec.Settings;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Debug overlay with a connection LED that shows the portal connection NetworkConnectionTester
/// keeps: green when the gateway answers, yellow when it answers slowly or with a server error,
/// red when it does not answer or has not been probed yet.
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

    public void SetConnectionStatusLEDActive(bool active)
    {
        _connectionStatusLED.gameObject.SetActive(active);
    }

    private void Update()
    {
        switch (NetworkConnectionTester.Status)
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
}
