/*
 * Feeds audio samples into an Oculus avatar viseme context so the avatar's lip movement follows
 * that audio. The context is created lazily once OvrAvatarManager is initialized, from OnEnable or
 * the LipSyncContext getter, and it is disposed on destroy.
 */
using System;
using Oculus.Avatar2;
using Photon.Voice.Unity;
using UnityEngine;

public class LipSyncPhoton : OvrAvatarLipSyncBehavior
{
    private const string logScope = "lipSync";

    // buffer 0.4 seconds of audio
    private const float bufferSizeRatio = 0.4f;

    [SerializeField]
    private int _audioSampleRate = 48000;

    [SerializeField]
    private CAPI.ovrAvatar2LipSyncMode _mode;

    [Range(0, 100)]
    [SerializeField]
    private int _smoothing;

    private OvrAvatarVisemeContext _visemeContext;

    private bool _active;

    [SerializeField]
    public Speaker PhotonVoiceSpeaker;

    public override OvrAvatarLipSyncContextBase LipSyncContext {
        get {
            CreateVisemeContext();
            return _visemeContext;
        }
    }

    private void OnEnable() {
        _active = true;
        CreateVisemeContext();
    }

    private void OnDisable() {
        _active = false;
    }

    private void OnDestroy() {
        _visemeContext?.Dispose();
        _visemeContext = null;
    }

    private void OnValidate() {
        // Reapplies the inspector value to a live context and keeps it inside the allowed range.
        SetSmoothing(_smoothing);
    }

    public void SetSmoothing(int smoothing) {
        // Example: 150 becomes 100 and -5 becomes 0, matching the inspector Range.
        _smoothing = Math.Max(Math.Min(smoothing, 100), 0);
        _visemeContext?.SetSmoothing(_smoothing);
    }

    public void ProcessAudioSamples(float[] data, int channels) {
        if (!_active || !OvrAvatarManager.initialized) {
            return;
        }

        _visemeContext?.FeedAudio(data, channels);
        // The caller's buffer is zeroed after feeding, so it gets silence back in data.
        Array.Clear(data, 0, data.Length);
    }

    private void CreateVisemeContext() {
        // Returns early until the avatar manager is initialized, so early calls leave the context
        // null and later accesses try again.
        if (_visemeContext != null || !OvrAvatarManager.initialized) {
            return;
        }

        _visemeContext = new OvrAvatarVisemeContext(
            new CAPI.ovrAvatar2LipSyncProviderConfig()
            {
                mode = _mode,
                audioBufferSize = (uint)(_audioSampleRate * bufferSizeRatio),
                audioSampleRate = (uint)_audioSampleRate
            });
        SetSmoothing(_smoothing);
    }
}
