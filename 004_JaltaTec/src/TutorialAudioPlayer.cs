/*
 * Plays the tutorial clip from m_tutorialUrl through an AudioSource and lowers the background
 * music to its minimum while the clip plays. The clip is downloaded at Start through
 * AudioDownloader with a 20 s timeout, and each failure schedules a retry 5 s later. A play toggle
 * made while loading is carried out when the clip arrives, and Update notices when the source
 * stops on its own and raises the finished events.
 */
using System;
using UnityEngine;

public class TutorialAudioPlayer : MonoBehaviour
{
    [SerializeField] AudioSource m_audio;
    [SerializeField] string m_tutorialUrl;

    public event System.Action E_Playing;

    public event System.Action E_Playing_OneShot;

    public event System.Action E_Finished;

    public event System.Action E_Finished_OneShot;

    public float Time => m_audio.time;

    bool m_isPlaying;
    bool m_shouldPlayOnLoad;
    bool m_isLoadingAudio;
    bool m_shouldRestoreVolume;
    float m_bgmPlayerVolume;

    AudioClip m_tutorialAudioClip;

    private void Start()
    {
        // If anything changes the BGM volume after Play, Stop no longer puts back the value saved
        // there.
        BgmPlayer.E_VolumeMultiplierChanged += () => { m_shouldRestoreVolume = false; };

        DownloadTutorialAudio();
    }

    private void DownloadTutorialAudio()
    {
        if (m_isLoadingAudio)
            return;

        m_isLoadingAudio = true;
        var request = new AudioDownloader.AudioRequest(m_tutorialUrl, clip =>
        {
            m_tutorialAudioClip = clip;

            m_isLoadingAudio = false;
            // m_shouldPlayOnLoad holds a toggle made while the clip was still loading.
            if (m_shouldPlayOnLoad)
                Play(clip);

        }, () => this.Invoke(nameof(RetryDownloadTutorialAudio), 5f), 20f);

        AudioDownloader.DownloadAudio(request);
    }

    private void RetryDownloadTutorialAudio()
    {
        // Cleared first, since DownloadTutorialAudio returns at once while the flag is set.
        m_isLoadingAudio = false;
        DownloadTutorialAudio();
    }

    void Update()
    {
        // The flag is still set but the source has stopped, so the clip ended on its own; Stop
        // clears m_isPlaying, so this runs once per playback.
        if (m_isPlaying && !m_audio.isPlaying)
        {
            Stop();
            E_Finished.InvokeIfNotNull();
            E_Finished_OneShot.InvokeAndClear(ref E_Finished_OneShot);
        }
    }

    public void ToggleTutorial()
    {
        m_shouldPlayOnLoad = !m_shouldPlayOnLoad;

        if (m_isPlaying)
            Stop();

        else if (!m_isLoadingAudio)
            Play(m_tutorialAudioClip);
    }

    public void Play(AudioClip clip)
    {
        m_bgmPlayerVolume = BgmPlayer.VolumeMultiplier;
        BgmPlayer.SetVolumeMultiplier(BgmPlayer.MinVolumeMultiplier);
        // Set after SetVolumeMultiplier, so if that call raises the volume-changed event, the
        // handler cannot clear it.
        m_shouldRestoreVolume = true;

        m_isPlaying = true;
        m_audio.clip = clip;
        m_audio.Play();

        E_Playing.InvokeIfNotNull();
        E_Playing_OneShot.InvokeAndClear(ref E_Playing_OneShot);
    }

    public void Stop()
    {
        m_audio.Stop();
        if (m_shouldRestoreVolume)
            BgmPlayer.SetVolumeMultiplier(m_bgmPlayerVolume);

        m_isPlaying = false;
        m_shouldRestoreVolume = false;
    }
}
