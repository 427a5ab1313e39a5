/*
 * Plays background music as a singleton. PrepareForBgmsPlaylist picks the next playlist (the given
 * one, else the fallback, else none) and fades out music that no longer fits. Play then restarts
 * the current playlist, hands a new one to BgmPlaylistLoader, or starts the looping default clip
 * from Resources. Loader success lands in PlayBgmPlaylist and failure falls back to the default
 * clip. Update moves to the next track whenever the AudioSource stops. Mute and the volume
 * multiplier are static, so they outlast playlist changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaltaTec;
using JaltaTec.Pano;
using JaltaTec.Settings;
using JaltaTec.UI.BurgerMenu;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(AudioFader))]
[RequireComponent(typeof(BgmPlaylistLoader))]
public class BgmPlayer : MonoSingleton<BgmPlayer>
{
    public static event Action E_VolumeMultiplierChanged;
    public static event Action<bool> E_MuteChanged;

    public static bool IsMuted { get; private set; }
    public static float VolumeMultiplier => s_volumeMultiplier;

    /// <summary>
    /// The multiplier the music is ducked to while a narration (the tutorial voice) plays over it.
    /// </summary>
    public static readonly float MinVolumeMultiplier = 0.2f;

    /// <summary>
    /// Saves the flag to user settings and mutes the source without stopping it. The audio id falls
    /// back from Id to Name to "null", or "default" when no track was picked. Kafka logs both mute
    /// and unmute on every call.
    /// </summary>
    public static void SetMute(bool mute)
    {
        SettingsManager.CurrentUserSettings.BgmMuted = mute;
        IsMuted = mute;
        Instance.m_audio.mute = mute;
        E_MuteChanged.InvokeIfNotNull(mute);

        // Analytics: muted bgm audio
        string audioId = Instance.m_currentBgm != null
            ? (Instance.m_currentBgm.Id ?? Instance.m_currentBgm.Name ?? "null")
            : "default";

        // Logged once per track, because PlayNextBgm clears the flag and resets the start time.
        if (mute && !_wasAudioClipMuted)
        {
            _wasAudioClipMuted = true;

            var analyticsData = new Dictionary<string, object>
            {
                { "AudioID", audioId },
                { "TimePlaying", Time.time - _playStartTime }
            };

            AnalyticsLogger.LogEvent("MutedBgmAudio", analyticsData);
        }

        // Kafka: BGM audio muted/unmuted
        string panoId = ContentManager.Instance.SelectedPanoramic != null ? ContentManager.Instance.SelectedPanoramic.Id : "";
        if (mute)
            KafkaAPI.LogEvent(new KafkaEvents.BGMAudioMuted(audioId, panoId, ContentManager.Instance.SelectedGallery?.Id));
        else
            KafkaAPI.LogEvent(new KafkaEvents.BGMAudioUnmuted(audioId, panoId, ContentManager.Instance.SelectedGallery?.Id));

        // Update burger menu button icon to show new audio state
        BurgerMenuController.Instance.SetButtonIconState("toggleAudio", !mute);
    }

    /// <summary>
    /// While muted, the value goes straight to AudioSource.volume, with no track volume, fade or
    /// event. Otherwise the source fades over one second to track volume times the multiplier. For
    /// example, Volume 0.5 ducked by 0.2 gives 0.1.
    /// </summary>
    public static void SetVolumeMultiplier(float value)
    {
        if (IsMuted)
        {
            s_volumeMultiplier = value;
            Instance.m_audio.volume = value;
            Instance.m_audio.mute = true;
        }
        else
        {
            s_volumeMultiplier = value;
            Instance.m_fader.FadeIn(Instance.m_currentBgm != null ? Instance.m_currentBgm.Volume * s_volumeMultiplier : s_volumeMultiplier, 1f);
            E_VolumeMultiplierChanged.InvokeIfNotNull();
        }
    }

    public static void ToggleMute()
    {
        SetMute(!IsMuted);
    }

    AudioSource m_audio;
    AudioFader m_fader;
    BgmPlaylistLoader m_loader;

    int m_bgmIndex;
    /// <summary>
    /// Counts starts of the current track against its LoopCount; -1 repeats it forever.
    /// </summary>
    int m_loopCount;
    Bgm m_currentBgm;
    List<Bgm> m_currentBgmPlaylist;
    /// <summary>
    /// Set by PrepareForBgmsPlaylist and read by Play; cleared once loaded or when loading fails.
    /// </summary>
    List<Bgm> m_nextBgmPlaylist;
    bool m_isPlaylistRunning;
    /// <summary>
    /// True from the loader request until a loader handler runs, so Play won't start a second load.
    /// </summary>
    bool m_isPlaylistLoading;

    AudioClip m_defaultClip;
    static float s_volumeMultiplier = 1f;
    public static readonly string DEFAULT_CLIP_PATH = @"Music/defaultBgm";

    static bool _wasAudioClipMuted = false;
    static float _playStartTime = 0f;

    public bool IsPaused;
    public bool MutedForVoip;

    /// <summary>
    /// Hooks the loader events before Play can run. A missing resource leaves m_defaultClip null,
    /// and PlayFallback then does nothing.
    /// </summary>
    protected override void InitializeInstance()
    {
        m_audio = GetComponent<AudioSource>();
        m_fader = GetComponent<AudioFader>();
        m_loader = GetComponent<BgmPlaylistLoader>();
        m_loader.E_LoadingSucceeded += PlayBgmPlaylist;
        m_loader.E_LoadingFailed += HandlePlaylistLoadFailure;

        m_defaultClip = Resources.Load<AudioClip>(DEFAULT_CLIP_PATH);
    }

    /// <summary>
    /// Playlist tracks play with loop off, so a stopped source marks a track's end. The looping
    /// fallback never stops here.
    /// </summary>
    void Update()
    {
        if (m_isPlaylistRunning && m_audio.isPlaying == false && IsPaused == false)
        {
            PlayNextBgm();
        }
    }

    void Start()
    {
        SetMute(SettingsManager.CurrentUserSettings.BgmMuted);

        BurgerMenuController.Instance.SetButtonVisibility("toggleAudio", true);
        BurgerMenuController.Instance.SetButtonIconState("toggleAudio", !SettingsManager.CurrentUserSettings.BgmMuted);
    }


    /// <summary>
    /// Ignored while a playlist runs or loads. A next playlist equal to the current one (by
    /// Bgm.BaseComparer) restarts at once; any other waits for the loader's success event.
    /// </summary>
    public void Play()
    {
        if (m_isPlaylistRunning || m_isPlaylistLoading) return;

        if (m_nextBgmPlaylist == null || m_nextBgmPlaylist.Count <= 0)
        {
            PlayFallback();
        }
        else
        {
            if (m_currentBgmPlaylist != null && m_nextBgmPlaylist != null && m_nextBgmPlaylist.SequenceEqual(m_currentBgmPlaylist, new Bgm.BaseComparer()))
            {
                if (!m_isPlaylistRunning)
                {
                    PlayBgmPlaylist(m_currentBgmPlaylist);
                }
            }
            else
            {
                m_isPlaylistLoading = true;
                m_loader.Load(m_nextBgmPlaylist);
            }
        }
    }

    /// <summary>
    /// Never starts playback itself, unless the given list's first track has PlayEarly and the
    /// player isn't paused. In that case Play runs when the fade-out finishes.
    /// </summary>
    public void PrepareForBgmsPlaylist(List<Bgm> bgmPlaylist, List<Bgm> fallbackBgmList = null)
    {
        if (CanPlayGivenPlaylist(bgmPlaylist))
        {
            m_nextBgmPlaylist = bgmPlaylist;
        }
        else if (CanPlayGivenPlaylist(fallbackBgmList))
        {
            m_nextBgmPlaylist = fallbackBgmList;
        }
        else
        {
            m_nextBgmPlaylist = null;
        }

        if (ShouldStopPlaying())
        {
            m_isPlaylistRunning = false;
            if (bgmPlaylist != null && bgmPlaylist.Count > 0 && bgmPlaylist[0].PlayEarly == true && !IsPaused)
            {
                m_fader.E_FadedOut_OneShot += Play;
            }

            m_fader.FadeOut();
        }
    }

    /// <summary>
    /// Rejects a null or empty list. A list is also rejected when every entry is a local file
    /// missing from disk, so one resource entry or one existing file lets it pass.
    /// </summary>
    bool CanPlayGivenPlaylist(List<Bgm> bgmPlaylist)
    {
        if (bgmPlaylist == null || bgmPlaylist.Count == 0)
        {
            return false;
        }

        if (m_currentBgmPlaylist != null && bgmPlaylist.SequenceEqual(m_currentBgmPlaylist, new Bgm.BaseComparer()))
        {
            return true;
        }

        if (bgmPlaylist.All(lbgm => lbgm.FileSource == FileSource.Local && System.IO.File.Exists(lbgm.FilePath) == false))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// With nothing next, music stops unless the default clip is already loaded; an unchanged
    /// playlist keeps playing.
    /// </summary>
    bool ShouldStopPlaying()
    {
        if (m_nextBgmPlaylist == null || m_nextBgmPlaylist.Count == 0)
        {
            return m_audio.clip == null || m_audio.clip != m_defaultClip;
        }

        if (m_currentBgmPlaylist != null && m_nextBgmPlaylist.SequenceEqual(m_currentBgmPlaylist, new Bgm.BaseComparer()))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Resets position and loop count and turns looping off, so Update sees each track end.
    /// </summary>
    void PlayBgmPlaylist(List<Bgm> bgmPlaylist)
    {
        if (bgmPlaylist == null || bgmPlaylist.Count == 0)
        {
            throw new ArgumentException("Playlist cannot be null or empty");
        }

        m_currentBgmPlaylist = bgmPlaylist;
        m_nextBgmPlaylist = null;

        m_isPlaylistLoading = false;
        m_isPlaylistRunning = true;

        m_loopCount = 0;
        m_bgmIndex = 0;
        m_audio.loop = false;

        PlayNextBgm();
    }

    /// <summary>
    /// The track is picked before the index moves. With LoopCount 2 the loop counts go 1, 2, then 0
    /// with the index advanced, and the track is started three times. An index equal to the length
    /// wraps to the first track; only a larger index ends the playlist.
    /// </summary>
    void PlayNextBgm()
    {
        if (m_currentBgmPlaylist == null || m_currentBgmPlaylist.Count == 0)
        {
            return;
        }

        m_currentBgm = m_currentBgmPlaylist[m_bgmIndex % m_currentBgmPlaylist.Count];
        bool bgmExists = true;
        if (m_currentBgm.LoopCount == -1 || m_loopCount < m_currentBgm.LoopCount)
        {
            ++m_loopCount;
        }
        else
        {
            m_loopCount = 0;
            ++m_bgmIndex;

            if (m_bgmIndex > m_currentBgmPlaylist.Count)
            {
                m_isPlaylistRunning = false;
                bgmExists = false;
            }
        }

        if (bgmExists)
        {
            m_audio.Stop();
            m_audio.clip = m_currentBgm.Clip;
            if (!IsPaused)
            {
                m_audio.Play();
                IsPaused = false;
            }
        }

        // A paused player never started the clip, so it gets no fade-in.
        if (m_audio.isPlaying)
        {
            m_fader.FadeIn(m_currentBgm.Volume * s_volumeMultiplier, m_currentBgm.FadeDuration);
        }

        _wasAudioClipMuted = false;
        _playStartTime = Time.time;
    }

    void HandlePlaylistLoadFailure()
    {
        m_isPlaylistLoading = false;
        m_nextBgmPlaylist = null;

        PlayFallback();
    }

    /// <summary>
    /// Skipped without a default clip or while it already plays. The running flag is set unless
    /// paused, which makes Play return early while the fallback plays.
    /// </summary>
    void PlayFallback()
    {
        if (m_defaultClip == null || (m_audio.clip == m_defaultClip && m_audio.isPlaying == true))
        {
            return;
        }

        m_currentBgmPlaylist = null;
        m_audio.loop = true;
        m_isPlaylistRunning = !IsPaused;

        m_audio.Stop();
        m_audio.clip = m_defaultClip;
        m_audio.volume = 0;
        if (!IsPaused)
        {
            m_audio.Play();
            m_fader.FadeIn(s_volumeMultiplier, 3f);
        }
    }

    public void Pause()
    {
        if (m_audio.isPlaying)
        {
            m_fader.FadeOut();
        }
        m_audio.Pause();

        IsPaused = true;
    }

    /// <summary>
    /// A silent source is faded in from zero over three seconds to the multiplier alone, unless
    /// voice chat muted the music. If nothing resumes, Play starts music again.
    /// </summary>
    public void Unpause()
    {
        if (!m_audio.isPlaying && !MutedForVoip)
        {
            m_audio.volume = 0;
            m_fader.FadeIn(s_volumeMultiplier, 3f);
        }

        m_audio.UnPause();

        IsPaused = false;

        if (m_audio.isPlaying == false)
        {
            Play();
        }
    }


    /// <summary>
    /// Returns false without a current playlist; otherwise restarts it unless it is already
    /// running.
    /// </summary>
    bool TryPlayPreviousPlaylist()
    {
        if (m_currentBgmPlaylist == null || m_currentBgmPlaylist.Count == 0)
        {
            return false;
        }

        if (m_isPlaylistRunning)
        {
            return true;
        }

        PlayBgmPlaylist(m_currentBgmPlaylist);

        return true;
    }
}
