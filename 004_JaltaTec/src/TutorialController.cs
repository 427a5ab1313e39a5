/*
 * Runs the first-launch tutorial. Awake decides whether it should run and then waits for the first
 * base content. PrepareTutorial locks warps, content selection and the HUD and downloads the
 * narration clip; TutorialJsonDownload_Coroutine then fetches the highlight timings. RunTutorial
 * plays the clip while one coroutine per timing frames UI elements in step with the playback
 * position. When the clip finishes, the user skips, or a download fails, the flow goes through
 * FinalizeTutorial, which hides the panel and releases the locks, and m_isSkippingTutorial then
 * stops pending callbacks and coroutines from starting more work.
 */
using DG.Tweening;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class TutorialController : MonoBehaviour
{
    [SerializeField] bool m_forceRunTutorial = default;
    [SerializeField] bool m_tutorialDisabled = default;
    [SerializeField] string m_tutorialUrl = default;
    [SerializeField] string m_tutorialJsonUrl = default;
    [SerializeField] TutorialAudioPlayer m_tutorialAudioPlayer = default;

    [Space]
    [SerializeField] GameObject m_tutorialPanelObject = default;
    [SerializeField] Text m_tutorialLoadingLabel;
    [SerializeField] Button m_tutorialSkipButton;
    [SerializeField] CanvasGroup m_tutorialSkipButtonCanvasGroup;
    [SerializeField] CanvasGroup m_tutorialPanelCanvasGroup;
    [SerializeField] CanvasGroup m_hudMainPanelCanvasGroup;

    [Space]
    [SerializeField] TutorialHighlighter m_tutorialHighglighter = default;

    AudioClip m_downloadedClip;
    bool m_isSkippingTutorial;

    public void SkipTutorial()
    {
        m_isSkippingTutorial = true;
        FinalizeTutorial();
    }

    void Awake()
    {
        // A disabled tutorial still runs when it is forced.
        if (m_tutorialDisabled && !m_forceRunTutorial)
            return;

        var forceRun = m_forceRunTutorial;
        // The force flag is consumed here, so it applies once per component instance.
        m_forceRunTutorial = false;

        if (!forceRun)
        {
            // The key is written before any download, and HandleTutorialLoadFailure deletes it so
            // a failed attempt is retried on a later launch; a first launch through a deep link
            // sets the key but shows no tutorial.
            if (PlayerPrefs.HasKey("TutorialFirstLaunch"))
                return;

            PlayerPrefs.SetInt("TutorialFirstLaunch", 1);
            if (DeepLink.IsSet)
                return;
        }

        // Zero-duration fades hide the skip button and the loading label immediately, before the
        // panel is shown.
        m_tutorialSkipButtonCanvasGroup.DOFade(0f, 0f);
        m_tutorialLoadingLabel.CrossFadeAlpha(0f, 0f, true);
        ContentManager.E_FirstBaseContentLoaded += PrepareTutorial;
    }

    void PrepareTutorial()
    {
        ContentManager.Instance.LockWarps(Locks.Tutorial);
        ContentManager.Instance.LockContentSelection(Locks.Tutorial);
        ContentManager.Instance.HUDController.Lock(Locks.Tutorial);
        m_hudMainPanelCanvasGroup.blocksRaycasts = false;

        m_tutorialPanelObject.SetActive(true);
        m_tutorialLoadingLabel.CrossFadeAlpha(1f, 1f, true);

        // The clip download has a 10 s timeout. If the user has skipped in the meantime, either
        // outcome only calls FinalizeTutorial again instead of continuing.
        var request = new AudioDownloader.AudioRequest(m_tutorialUrl, clip =>
        {
            m_downloadedClip = clip;
            if (!m_isSkippingTutorial)
                StartCoroutine(TutorialJsonDownload_Coroutine());
            else
                FinalizeTutorial();
        }, () =>
        {
            m_tutorialLoadingLabel.CrossFadeAlpha(0f, .5f, true);
            if (!m_isSkippingTutorial)
                HandleTutorialLoadFailure();
            else
                FinalizeTutorial();
        }, 10f);

        AudioDownloader.DownloadAudio(request);
    }

    void RunTutorial(TutorialHighlighter.HighlightInfo[] highlightInfo)
    {
        m_tutorialLoadingLabel.CrossFadeAlpha(0f, .5f, true);
        m_tutorialSkipButtonCanvasGroup.DOFade(1f, 1f);

        // The one-shot handler finalizes the tutorial when the narration ends on its own.
        m_tutorialAudioPlayer.E_Finished_OneShot += FinalizeTutorial;
        m_tutorialAudioPlayer.Play(m_downloadedClip);

        // All highlight coroutines start together, and each waits for its own StartTime on the
        // audio clock.
        for (int i = 0; i < highlightInfo.Length; i++)
            StartCoroutine(Highlight_Couroutine(highlightInfo[i]));
    }

    IEnumerator Highlight_Couroutine(TutorialHighlighter.HighlightInfo info)
    {
        // Polls every frame against the playback position; skipping ends the wait, but a highlight
        // already shown still runs to its Dehighlight. For StartTime 12 and Duration 3, the frame
        // appears once playback reaches 12 s and is removed about 3 s of scaled time later.
        while (info.StartTime > m_tutorialAudioPlayer.Time)
        {
            if (m_isSkippingTutorial)
                yield break;

            yield return null;
        }

        m_tutorialHighglighter.Highlight(info._Name);
        yield return new WaitForSeconds(info.Duration);
        m_tutorialHighglighter.Dehighlight(info._Name);
    }

    void HandleTutorialLoadFailure()
    {
        GlobalToastPoster.Post("Failed to load tutorial", 0f);
        GlobalToastPoster.Post("Please make sure you have a good...", 0f);
        GlobalToastPoster.Post("internet connection next time", 0f);
        // Deleting the key lets the tutorial run again on the next launch.
        PlayerPrefs.DeleteKey("TutorialFirstLaunch");
        FinalizeTutorial();
    }

    void FinalizeTutorial()
    {
        // This calls is for the case where we've already begun tutorials
        // and avoids re-running it when it asynchronously finishes.
        m_isSkippingTutorial = true;

        // Panel input is cut off at once, and the object is deactivated only after the 1 s fade.
        // Stop also restores the BGM volume if Play lowered it and nothing has changed it since.
        m_tutorialPanelCanvasGroup.interactable = false;
        m_tutorialPanelCanvasGroup.DOFade(0f, 1f).OnComplete(() => m_tutorialPanelObject.SetActive(false));
        m_tutorialAudioPlayer.Stop();

        ContentManager.Instance.UnlockWarps(Locks.Tutorial);
        ContentManager.Instance.UnlockContentSelection(Locks.Tutorial);
        ContentManager.Instance.HUDController.Unlock(Locks.Tutorial);
        m_hudMainPanelCanvasGroup.blocksRaycasts = true;
    }

    /// <summary>
    /// Cached and reused for each one-second poll of the JSON request.
    /// </summary>
    WaitForSeconds m_jsonCheckInterval = new WaitForSeconds(1f);
    IEnumerator TutorialJsonDownload_Coroutine()
    {
        var success = false;
        var timeout = false;

        TutorialHighlighter.HighlightInfo[] highlightInfo = null;

        using (UnityWebRequest req = UnityWebRequest.Get(m_tutorialJsonUrl))
        {
            // A hard 5 s limit is checked once per second, so a slow request is abandoned between
            // 5 and about 6 s after sending.
            var timeoutTime = Time.time + 5f;

            req.SendWebRequest();
            while (!req.isDone)
            {
                if (Time.time > timeoutTime)
                {
                    timeout = true;
                    break;
                }

                yield return m_jsonCheckInterval;
            }

            if (!timeout)
            {
                var networkError = req.error;
                if (!string.IsNullOrEmpty(networkError))
                {
                    Debug.LogError(networkError);
                }
                else
                {
                    // A Name value outside the enum makes Enum.Parse in HighlightInfo throw; the
                    // empty catch leaves success false, so malformed JSON leads to
                    // HandleTutorialLoadFailure.
                    try
                    {
                        var json = req.downloadHandler.text;
                        highlightInfo = JsonConvert.DeserializeObject<TutorialHighlighter.HighlightInfo[]>(json);
                        success = true;
                    }
                    catch { }
                }
            }
        }

        // Checked after the download, so a skip during the JSON fetch does not start playback.
        if (m_isSkippingTutorial)
            yield break;

        if (success)
            RunTutorial(highlightInfo);
        else
            HandleTutorialLoadFailure();
    }
}
