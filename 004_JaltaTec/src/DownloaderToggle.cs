/*
 * Copies a UI toggle's state into the use-system-downloader flag of two content loaders and of the
 * current dev settings. It does nothing until ContentManager has an instance.
 */
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;

public class DownloaderToggle : MonoBehaviour
{
    public UnityEngine.UI.Toggle _toggle;

    public void OnValueChange()
    {
        if (!ContentManager.HasInstance)
        {
            return;
        }

        RemoteContentLoaderV2.UseSystemDownloader = _toggle.isOn;
        GlobalCustomContentDownloader.UseSystemDownloader = _toggle.isOn;

        JaltaTec.Settings.SettingsManager.CurrentDevSettings.UseSystemDownloader = _toggle.isOn;
    }
}
