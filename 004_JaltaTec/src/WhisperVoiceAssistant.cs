/*
 * Runs a voice-command loop: a looping one-second microphone clip is read in half-second blocks
 * and silence is tracked, while speech is queued, joined and sent for English transcription. The
 * resulting text is matched against keyword lists or warp names to drive HUD, floorplan, gallery,
 * sound, screenshot and mark actions. StartAssistant and StopAssistant flip the VAEnabled user
 * setting, log the toggle and raise VARadialButton.E_VAStateChanged. StartRecording and
 * StopRecording keep at most one RecordingHandler alive, tracked by _recordingRoutine.
 * RecordingHandler feeds OnListen, which decides when to call Transcribe; Transcribe calls
 * RecognizeCommand, and a recognized command resets the idle timeout RecordingHandler checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Networking;
using OpenAI;
using UnityEngine;

using System.IO;
using System.Linq;
using SimpleFileBrowser;
using UnityEngine.UI;
using JaltaTec.Settings;
using JaltaTec.Pano;
using JaltaTec.UI.BurgerMenu;
using UnityEngine.EventSystems;
using IBM.Cloud.SDK.Utilities;

public class WhisperVoiceAssistant : MonoBehaviour
{
    /// <summary>
    /// Passed to SaveWav.Save with each clip; the request itself names the upload audio.wav.
    /// </summary>
    readonly string fileName = "output.wav";
    /// <summary>
    /// Length in seconds of the looping microphone clip. At 44100 Hz one second gives 44100
    /// samples, so each half-block is 22050 samples, or 0.5 s.
    /// </summary>
    readonly int _recordingBufferSize = 1;


    /// <summary>
    /// Device name used by the Microphone calls; StopAssistant ends the default device by passing
    /// null instead.
    /// </summary>
    public string deviceMic;
    AudioClip clip;

    private OpenAIApi openai = new OpenAIApi();

    /// <summary>
    /// Keyword groups whose list index is the command number HandleCommand switches on;
    /// InitCommandKeywords fills them once.
    /// </summary>
    private List<string[]> commandKeywords = new List<string[]>();

    /// <summary>
    /// Time of the last voice screenshot, used to allow at most one per 10 seconds.
    /// </summary>
    private float _lastScrTime;
    private float noCommandTimeoutThreshold = 60.0f; // seconds

    [SerializeField] private MarkController mark;
    [SerializeField] private Camera ScreenShotCamera;
    [SerializeField] private HUDController HudController;
    [SerializeField] private GallerySwipe SwipeController;
    [SerializeField] private JaltaTec.DevMode.DevModeController DevMode;

    int prevWritePos = -1;
    /// <summary>
    /// Half-second blocks waiting to be joined and transcribed; OnListen adds to it and Transcribe
    /// empties it.
    /// </summary>
    Queue<AudioData> _listenRecordings = new Queue<AudioData>();

    [SerializeField] private bool _detectSilence = true;
    /// <summary>
    /// A block counts as silent when its peak absolute sample is below this value.
    /// </summary>
    [SerializeField] private float _silenceThreshold = 0.025f;
    /// <summary>
    /// Seconds of consecutive silence after which a pending utterance is sent. With 0.5 s blocks,
    /// the first silent block (0.5) is still queued and the second (1.0) triggers sending.
    /// </summary>
    [SerializeField] private float _silenceCutoff = 0.6f;

    /// <summary>
    /// Handle from Runnable.Run for the active RecordingHandler, or 0 when none runs;
    /// RecordingHandler's loop stops once this returns to 0.
    /// </summary>
    private int _recordingRoutine = 0;
    /// <summary>
    /// Index of the last matched command; reset to -1 when more than 2 seconds have passed since
    /// lastRecognizedCommandTimestamp.
    /// </summary>
    private int lastRecognizedCommand = -1;
    /// <summary>
    /// Start of the idle timeout; set when recording starts and when a command or warp is
    /// recognized.
    /// </summary>
    private float lastCommandTime;
    /// <summary>
    /// Running total of audio seconds sent for transcription, shared by all instances.
    /// </summary>
    public static float sentSeconds;

    public static bool VAenabled => JaltaTec.Settings.SettingsManager.CurrentUserSettings.VAEnabled;
    private float timeFromLastSaveClip;
    private bool forceClearRecord;
    private bool _isListening;
    /// <summary>
    /// Summed length of consecutive silent blocks, reset by any non-silent block.
    /// </summary>
    private float _silenceDuration;
    private bool _audioSent;
    /// <summary>
    /// Counts blocks past the silence cutoff. Only the first one (count 0) may send the queue, and
    /// the count resets to 0 once blocks are queued again.
    /// </summary>
    private int skipCOunter;
    /// <summary>
    /// True right after a full queue was sent and its newest block re-queued as overlap, so a
    /// following silent block discards that block instead of sending it again.
    /// </summary>
    private bool recordingReenqueued;
    void Start()
    {
        // Registers this instance, so that VARadialButton.VoiceAssistant.ToggleVA, used by
        // VoiceAssistantButton.OnClick, reaches it.
        VARadialButton.VoiceAssistant = this;
        openai = new OpenAIApi("YOUR_OPENAI_API_KEY");

        _recordingRoutine = 0;
        InitCommandKeywords();
        if (VAenabled)
        {
        StartAssistant();

        }
        // Applies current availability to the burger-menu toggle now, and again each time
        // UserInfo.E_Set fires.
        RevaluateAvailability();
        UserInfo.E_Set += RevaluateAvailability;
        VARadialButton.E_VAStateChanged += RefreshIcon;
    }


    public void RevaluateAvailability()
    {
        BurgerMenuController.Instance.SetButtonVisibility("toggleVA", UserInfo.VoiceAssistantAvailable);
    }

    public void RefreshIcon(bool state)
    {
        BurgerMenuController.Instance.SetButtonIconState("toggleVA", state);
    }

    public void StartAssistant()
    {
        // StartRecording does nothing if a routine is already tracked, so calling this twice still
        // leaves one recorder.
        StartRecording();

        JaltaTec.Settings.SettingsManager.CurrentUserSettings.VAEnabled = true;

        KafkaAPI.LogEvent(new KafkaEvents.VoiceAssistantToggled(true));
        VARadialButton.E_VAStateChanged?.InvokeIfNotNull(true);
    }

    public void StopAssistant()
    {
        StopRecording();
        // StopRecording ends deviceMic only when a routine is active; this call ends the default
        // device in every case.
        Microphone.End(null);
        JaltaTec.Settings.SettingsManager.CurrentUserSettings.VAEnabled = false;

        KafkaAPI.LogEvent(new KafkaEvents.VoiceAssistantToggled(false));
        VARadialButton.E_VAStateChanged?.InvokeIfNotNull(false);
        StopAllCoroutines();
    }


    /// <summary>
    /// Chooses by the persisted VAEnabled setting, not by whether a recording routine runs.
    /// </summary>
    public void ToggleVA()
    {
        if (VAenabled)
        {
            StopAssistant();
        }
        else
        {
            StartAssistant();
        }
    }


    /// <summary>
    /// Order matters. Each group's index is its command number in HandleCommand, and
    /// RecognizeCommand takes the first group with any substring match, so "menu off" hits group 0
    /// through "menu of" and "sounds off" hits group 8 through "sounds of".
    /// </summary>
    private void InitCommandKeywords()
    {
        commandKeywords.Add(new string[] { "menu of", "many of" });
        commandKeywords.Add(new string[] { "menu on", "many on", "menu one" });
        commandKeywords.Add(new string[] { "screenshot", "screen shot" });
        commandKeywords.Add(new string[] { "floorplan", "floor plan", "floor plans", "map", "maps" });
        commandKeywords.Add(new string[] { "hide" });
        commandKeywords.Add(new string[] { "left" });
        commandKeywords.Add(new string[] { "right" });
        commandKeywords.Add(new string[] {"sounds on", "sound on", "audio on", "audio one", "sound one", "sounds one"});
        commandKeywords.Add(new string[] {"sounds of", "sound of", "audio of"});
        commandKeywords.Add(new string[] { "mark" });
    }

    IEnumerator RecordingHandler()
    {
        // Start recording audio from microphone
        clip = Microphone.Start(deviceMic, true, _recordingBufferSize, 44100);
        // The loop below runs only while _recordingRoutine is non-zero, and StartRecording assigns
        // it from Runnable.Run's return value; yielding once lets that assignment happen first.
        yield return null; // let _recordingRoutine get set..
        lastCommandTime = Time.time; // reset timeout counter when recording begins

        //this check avoids a thread crash when unity shuts down and the audio stops before this coroutine does
        if (clip == null)
        {
            StopAssistant();
            yield break;
        }

        // Splits the one-second loop into two halves: with 44100 samples, midPoint is 22050 and
        // each block covers 0.5 s.
        int midPoint = clip.samples / 2;

        // The target buffer for the samples.
        float[] samples = null;
        forceClearRecord = false;
        timeFromLastSaveClip = Time.time;
        // Which half is awaited next: true waits for the writer to pass midPoint, false waits for
        // it to wrap back below midPoint.
        bool bFirstBlock = true;
        // Repeat until stopped
        while (_recordingRoutine != 0 && clip != null)
        {
            // Counted from lastCommandTime against a default of 60 s.
            if (Time.time - lastCommandTime > noCommandTimeoutThreshold)
            {
                // stop the voice assistant if no command has been received in the last minute
                GlobalToastPoster.Post("No command detected during last minute. Stopping Voice Assistant.");
                StopAssistant();
                yield break;
            }

            // calculate if we have new samples
            // if yes, add the samples to an audioData and raise OnListen
            // if no, wait

            int writePos = Microphone.GetPosition(deviceMic);

            // A position past the clip end, or a stopped microphone, shuts the whole assistant
            // down rather than just this routine.
            if (writePos > clip.samples || !Microphone.IsRecording(deviceMic))
            {
                StopAssistant();
                yield break;
            }


            // Example: while awaiting the first half, writePos 23000 ≥ 22050 means samples 0 to
            // 22049 are complete. While awaiting the second, writePos 1000 < 22050 means the
            // writer wrapped, so samples 22050 to 44099 are complete.
            if ((bFirstBlock && writePos >= midPoint) ||
                (!bFirstBlock && writePos < midPoint))
            {
                // front block is recorded, make a RecordClip and pass it onto our callback.
                samples = new float[midPoint];
                // Offset 0 reads the first half; offset midPoint reads the second.
                clip.GetData(samples, bFirstBlock?0:midPoint);

                var audioData = new AudioData();
                // Peak absolute level of the block; samples ranging from -0.3 to 0.1 give 0.3,
                // which OnListen compares with _silenceThreshold.
                audioData.maxLevel = Mathf.Max(Mathf.Abs(Mathf.Min(samples)), Mathf.Max(samples));

                // Each block gets its own clip so the queue can be joined later; OnListen and
                // DestroyQueuedClips destroy these clips once they are no longer needed.
                audioData.clip = AudioClip.Create("Recording", midPoint, clip.channels, 44100, false);
                audioData.clip.SetData(samples, 0);

                OnListen(audioData);
                // Switch to awaiting the other half; the two halves alternate for the life of the
                // loop.
                bFirstBlock = !bFirstBlock;
                timeFromLastSaveClip = Time.time;
                forceClearRecord = false;
            }
            else if (Time.time - timeFromLastSaveClip > 2.0f)
            {
                // check if microphone has collected 2 seconds of nothing, so we can clear the buffer
                RestartRecording();
                // RestartRecording stops this routine through Runnable.Stop and starts a fresh
                // RecordingHandler, which also resets lastCommandTime.
                yield return null;
            } else
            {
                // calculate the number of seconds until the mic has another midPoint (which is half the clip size) samples recorded.
                float timeRemaining = (bFirstBlock ? midPoint - writePos : clip.samples - writePos) / 44100f;
                yield return new WaitForSeconds(timeRemaining);
            }
        }
    }

    /// <summary>
    /// Stopping zeroes _recordingRoutine, so the guard in StartRecording lets a new routine start.
    /// </summary>
    void RestartRecording()
    {
        StopRecording();
        StartRecording();
    }

    public bool DetectSilence
    {
        get { return _detectSilence; }
        set { _detectSilence = value; }
    }

    /// <summary>
    /// Values outside 0 to 1 inclusive are rejected, since block peaks are compared against this
    /// threshold.
    /// </summary>
    public float SilenceThreshold
    {
        get { return _silenceThreshold; }
        set
        {
            if (value < 0.0f || value > 1.0f)
            {
                throw new ArgumentOutOfRangeException(
                    "Silence threshold should be between 0.0f and 1.0f"
                );
            }

            _silenceThreshold = value;
        }
    }

    /// <summary>
    /// Decides for each half-second block whether to queue, send or discard audio. Returns true
    /// when the block was queued or a combined clip was sent.
    /// </summary>
    public bool OnListen(AudioData clip)
    {
        bool bHaveClip = false;

        // Editor safety
        if (Application.isPlaying)
        {
            // if we are detecting silence and we picked up a silent clip, we want to skip
            // enqueueing this clip for sending to Whisper Cloud
            if (DetectSilence && clip.maxLevel < _silenceThreshold)
            {
                // Example: each silent 0.5 s block adds 0.5, so the second one in a row reaches
                // 1.0 and passes the 0.6 cutoff.
                _silenceDuration += clip.clip.length;
                clip.isSilent = true;
            }
            else
            {
                _silenceDuration = 0.0f;
                clip.isSilent = false;
            }

            // With detection off, every block is queued; with it on, speech and a short trailing
            // silence are queued, which keeps an utterance's final pause.
            if (!DetectSilence || _silenceDuration < _silenceCutoff)
            {
                // Being back in this branch restarts skipCOunter, so the next long silence may
                // send again.
                skipCOunter = 0;
                if (recordingReenqueued && clip.isSilent)
                {
                    // if this clip is silent and we just sent a combined silent clip to whisper, discard the queue
                    DestroyQueuedClips(null);
                    // The silent block itself was never queued, so its clip is destroyed
                    // separately here.
                    Destroy(clip.clip);
                    _listenRecordings.Clear();
                    recordingReenqueued = false;
                }
                else
                {
                    _listenRecordings.Enqueue(clip);
                    bHaveClip = true;
                    recordingReenqueued = false;

                    // if the queue is too large, we process it to avoid infinite growth
                    if (_listenRecordings.Count > 2)
                    {
                        // Example: three 0.5 s blocks make a 1.5 s clip. All but the newest block
                        // are destroyed, and the newest is re-queued after Transcribe empties the
                        // queue, so the next send overlaps this one by 0.5 s.
                        AudioClip newclip = CombineAudioClips(_listenRecordings.ToArray());
                        DestroyQueuedClips(clip);
                        Transcribe(newclip);
                        // Transcribe runs synchronously up to its first await, which includes
                        // building the WAV data, so the combined clip is already read when it is
                        // destroyed here.
                        Destroy(newclip);
                        _listenRecordings.Enqueue(clip);
                        recordingReenqueued = true;
                    }
                }
            }
            else
            {
                // Only the first block past the cutoff acts; later silent blocks just raise
                // skipCOunter and are dropped.
                if (skipCOunter == 0)
                {
                    // send samples or discard
                    if (_listenRecordings.Count > 0 && !recordingReenqueued)
                    {
                        var newclip = CombineAudioClips(_listenRecordings.ToArray());
                        DestroyQueuedClips(null);
                        Transcribe(newclip);
                        Destroy(newclip);
                        _audioSent = true;
                        bHaveClip = true;
                    }
                    else
                    {
                        _audioSent = false;
                        bHaveClip = false;
                        DestroyQueuedClips(null);
                        _listenRecordings.Clear();
                    }
                }
                else
                {
                    _audioSent = false;
                    bHaveClip = false;
                }

                skipCOunter++;
                // Blocks in this branch are never queued, so their clip is destroyed here.
                Destroy(clip.clip);
            }
        }

        return bHaveClip;
    }

    /// <summary>
    /// Declared async void, so callers cannot await it. The queue is cleared and the WAV data built
    /// before the first await hands control back.
    /// </summary>
    public async void Transcribe(AudioClip clip)
    {
        sentSeconds += clip.length;

        // Empties the queue for whichever OnListen branch called this; that branch re-adds the
        // overlap block afterwards when needed.
        _listenRecordings.Clear();
        var data = SaveWav.Save(fileName, clip);

        var req = new CreateAudioTranscriptionsRequest
        {
            FileData = new FileData() {Data = data, Name = "audio.wav"},
            Model = "whisper-1",
            Language = "en"
        };

        // Handling resumes later; the check below skips the rest if play mode ended in the
        // meantime.
        var res = await openai.CreateAudioTranscription(req);

        if (!Application.isPlaying)
            return;
        if (!res.Text.IsNullOrEmpty())
            RecognizeCommand(res.Text);
        DevMode.UpdateVALabel();
    }

    private float lastRecognizedCommandTimestamp = 0;

    /// <summary>
    /// Matches a transcript to a command index, then to a warp target, and otherwise reports it.
    /// Only a match or a warp resets the idle timeout.
    /// </summary>
    public void RecognizeCommand(string text)
    {
        if (UnityEngine.Time.time - lastRecognizedCommandTimestamp > 2.0f)
            this.lastRecognizedCommand = -1;

        // Groups are tried in list order and the first hit wins, so a transcript naming two
        // commands runs only the lower-numbered one.
        for (int i = 0; i < commandKeywords.Count; i++)
        {
            if (Contains(text, commandKeywords[i]))
            {
                lastRecognizedCommand = i;
                lastCommandTime = UnityEngine.Time.time;
                HandleCommand(i);
                return;
            }
        }


        if (!TryMatchWarp(text))
        {
            // Transcripts that are only "you" or "bye" after trimming and removing "!" and "." are
            // not reported; "Bye." is dropped while "Bye now" is reported.
            string cleanText = text.Trim();
            cleanText = cleanText.Replace("!", "");
            cleanText = cleanText.Replace(".", "");
            if (!text.IsNullOrEmpty() && !cleanText.Equals("you", System.StringComparison.InvariantCultureIgnoreCase) && !cleanText.Equals("bye", System.StringComparison.InvariantCultureIgnoreCase))
            {
                GlobalToastPoster.Post("Unrecognized: " + text);
                KafkaAPI.LogEvent(new KafkaEvents.VoiceCommand(text, false));
            }
        } else
        {
            lastCommandTime = UnityEngine.Time.time;
        }
    }


    /// <summary>
    /// Case-insensitive substring test: "Take a SCREENSHOT" matches "screenshot", and a keyword
    /// also matches inside a longer word, such as "left" inside "lefthand".
    /// </summary>
    public bool Contains(string text, string[] keywords)
    {
        for (int j = 0; j < keywords.Length; j++)
        {
            if (text.Contains(keywords[j], System.StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Joins the queued blocks in queue order into one 44100 Hz clip, using the first block's
    /// channel count. Returns null for a null or empty array.
    /// </summary>
    public AudioClip CombineAudioClips(AudioData[] clips)
    {
        if (clips == null || clips.Length == 0)
        {
            return null;
        }
        // Counted in interleaved values (samples × channels); three mono 22050-sample blocks give
        // 66150 values, which is 1.5 s.
        int length = 0;
        foreach (var v in clips)
        {
            length += v.clip.samples * v.clip.channels;

        }
        var samples = new float[length];

        var location = 0;
        for (int i = 0; i < clips.Length; i++)
        {
            var data = new float[clips[i].clip.samples * clips[i].clip.channels];
            clips[i].clip.GetData(data, 0);
            data.CopyTo(samples, location);
            location += data.Length;
        }

        var combinedClip = AudioClip.Create("Combined", length, clips[0].clip.channels, 44100, false);
        combinedClip.SetData(samples, 0);
        return combinedClip;
    }

    /// <summary>
    /// Destroys the clip assets of queued blocks except keep, but leaves the queue entries in
    /// place; callers clear the queue themselves or through Transcribe.
    /// </summary>
    private void DestroyQueuedClips(AudioData keep)
    {
        foreach (var rec in _listenRecordings)
        {
            if (rec != keep)
                Destroy(rec.clip);
        }
    }

    /// <summary>
    /// Command numbers follow the index order in InitCommandKeywords. The toast is posted for any
    /// matched command, even when its action is skipped because the target is missing or already in
    /// that state.
    /// </summary>
    void HandleCommand(int command)
    {
        string message = null;
        switch (command)
        {
            case 0:
                message = "Menu Off";
                if (HudController != null && HUDController.IsHUDOpen)
                {
                    HudController.HideHUD();
                    KafkaAPI.LogEvent(new KafkaEvents.VoiceCommand("Menu off", true));
                }
                break;
            case 1:
                message = "Menu On";
                if (HudController != null && !HUDController.IsHUDOpen)
                {
                    HudController.ShowHUD();
                    KafkaAPI.LogEvent(new KafkaEvents.VoiceCommand("Menu on", true));
                }
                break;
            case 2:
                message = "Screenshot";
                float time = Time.time;
                // At most one voice screenshot per 10 seconds; repeats inside that window only
                // show the toast.
                if (time - _lastScrTime > 10.0f)
                {
                    _lastScrTime = time;
                    KafkaAPI.LogEvent(new KafkaEvents.VoiceCommand("Screenshot", true));
                    ScreenShotManager.TakeScreenShot(ScreenShotCamera);
                }
                break;
            case 3:
                message = "Floorplan";
                if (FloorPlanViewer.HasInstance && FloorPlanViewer.Instance.HasFloorplan)
                {
                    FloorPlanViewer.Instance.Open();
                    KafkaAPI.LogEvent(new KafkaEvents.VoiceCommand("Floorplan", true));
                }
                break;
            case 4:
                message = "Hide";
                // Hide closes an open floorplan first, and only falls back to hiding the HUD.
                if (FloorPlanViewer.HasInstance && FloorPlanViewer.IsShowingFloorplan)
                {
                    FloorPlanViewer.Instance.Close();
                    KafkaAPI.LogEvent(new KafkaEvents.VoiceCommand("Hide", true));
                }
                else
                {
                    if (HudController != null && HUDController.IsHUDOpen)
                    {
                        HudController.HideHUD();
                        KafkaAPI.LogEvent(new KafkaEvents.VoiceCommand("Hide", true));
                    }
                }

                break;
            case 5:
                message = "Left";
                // Gallery swipes happen only while the HUD is open; "left" passes
                // MoveDirection.Right to HandleSwipe and "right" passes MoveDirection.Left.
                if (SwipeController != null && HUDController.IsHUDOpen)
                {
                    KafkaAPI.LogEvent(new KafkaEvents.VoiceCommand("Left", true));
                    SwipeController.HandleSwipe(MoveDirection.Right);
                }

                break;
            case 6:
                message = "Right";
                if (SwipeController != null && HUDController.IsHUDOpen)
                {
                    KafkaAPI.LogEvent(new KafkaEvents.VoiceCommand("Right", true));
                    SwipeController.HandleSwipe(MoveDirection.Left);
                }

                break;
            case 7:
                KafkaAPI.LogEvent(new KafkaEvents.VoiceCommand("Sound on", true));
                BgmPlayer.SetMute(false);
                message = "Sound On";
                break;
            case 8:
                message = "Sound Off";
                KafkaAPI.LogEvent(new KafkaEvents.VoiceCommand("Sound off", true));
                BgmPlayer.SetMute(true);
                break;
            case 9:
                message = "Mark";
                KafkaAPI.LogEvent(new KafkaEvents.VoiceCommand("Mark", true));
                 mark.PlaceMark();
                break;
            default:
                break;
        }

        if (!string.IsNullOrWhiteSpace(message))
        {
            GlobalToastPoster.Post(message);
        }
    }

    /// <summary>
    /// Returns true after a warp. Floorplan warp names are tried first, then the panorama warp
    /// list. The panorama list is skipped while no panorama is selected, content is not ready, or
    /// the selected panorama's text contains "startscreen".
    /// </summary>
    private bool TryMatchWarp(string text)
    {
        if(FloorPlanViewer.HasInstance && FloorPlanViewer.Instance.HandleWarpUsedByName(text))
        {
            GlobalToastPoster.Post("Floorplan warp: " + text);
            return true;
        }
        else if(ContentManager.HasInstance && ContentManager.Instance.SelectedPanoramic != null && ContentManager.Instance.isReady && !ContentManager.Instance.SelectedPanoramic.ToString().ToLower().Contains("startscreen"))
        {
            string sphereId = ContentManager.Instance.HandleWarpsList(text);
            // An empty id means no warp matched the text.
            if(!sphereId.IsNullOrEmpty())
            {
                KafkaAPI.LogEvent(new KafkaEvents.VoiceCommand("Warp: " + text, true));
                ContentManager.Instance.LoadPanoById(sphereId);
                GlobalToastPoster.Post("Warp: " + text);
                return true;
            }
        }
        return false;
    }

    private void OnDestroy()
    {
        // Ends the microphone and the recording routine so that nothing keeps feeding this
        // component after it is destroyed.
        StopRecording();
        Microphone.End(deviceMic);
        StopAllCoroutines();
    }

    /// <summary>
    /// Starts a RecordingHandler only when no handle is tracked, which keeps at most one recorder
    /// for each instance.
    /// </summary>
    private void StartRecording() {
        if (_recordingRoutine == 0) {
            UnityObjectUtil.StartDestroyQueue();
            _recordingRoutine = Runnable.Run(RecordingHandler());
        }
    }
    /// <summary>
    /// Does nothing when no routine is tracked. Otherwise it ends the microphone, stops the routine
    /// and zeroes the handle, which also ends the RecordingHandler loop condition.
    /// </summary>
    private void StopRecording() {
        if (_recordingRoutine != 0) {
            Microphone.End(deviceMic);
            Runnable.Stop(_recordingRoutine);
            _recordingRoutine = 0;
        }
    }
}

/// <summary>
/// One half-second block: its clip, its peak absolute level, and whether OnListen judged it silent.
/// </summary>
public class AudioData
{
    public AudioClip clip;
    public float maxLevel;
    public bool isSilent;
}
