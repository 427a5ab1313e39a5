/*
 * Fades the AudioSource on the same GameObject in and out with coroutines that rewrite its volume
 * every frame. FadeIn and FadeOut first stop whichever fade is running, so only one coroutine
 * writes the volume at a time. A finished fade-out raises E_FadedOut_OneShot through
 * InvokeAndClear.
 */
using System;
using System.Collections;
using UnityEngine;
public class AudioFader : MonoBehaviour {
    [SerializeField]
    float m_fadeOutTime = 1.0f;
    
    public event Action E_FadedOut_OneShot;

    AudioSource m_audio;
    IEnumerator m_fadeOutCoroutine;
    IEnumerator m_fadeInCoroutine;

    // Use this for initialization
    void Awake () {
        m_audio = GetComponent<AudioSource>();
    }

    public void FadeIn(float maxVolume = 1.0f, float duration = 3.0f)
    {
        StopFadingCoroutines();

        m_fadeInCoroutine = FadeInVolume(maxVolume, duration);
        StartCoroutine(m_fadeInCoroutine);
    }

    public void FadeOut()
    {
        StopFadingCoroutines();
        
        m_fadeOutCoroutine = FadeOutVolume();
        StartCoroutine(m_fadeOutCoroutine);
    }

    void StopFadingCoroutines()
    {
        if (m_fadeOutCoroutine != null)
        {
            StopCoroutine(m_fadeOutCoroutine);
        }

        if (m_fadeInCoroutine != null)
        {
            StopCoroutine(m_fadeInCoroutine);
        }
    }

    IEnumerator FadeOutVolume()
    {
        float startTime = Time.time;

        float startVolume = m_audio.volume;
        // Maps elapsed time to a factor that falls from 1 to 0. With m_fadeOutTime 1 and
        // startVolume 0.8, after 0.25 s the factor is 0.75 and the volume is 0.6.
        float inverseFadeOutTime = 1.0f / m_fadeOutTime;
        float time = 0;
        
		// Lerp clamps the factor at 0, so the volume reaches exactly 0 once the fade time has
		// passed and the loop ends; a volume that is already 0 skips straight to the event.
		while (m_audio.volume > 0.0f)
		{
			time = 1.0f - (Time.time - startTime) * inverseFadeOutTime;
			m_audio.volume = Mathf.Lerp(0.0f, startVolume, time);
			yield return null;
		}
		
        E_FadedOut_OneShot.InvokeAndClear(ref E_FadedOut_OneShot);
	}

    IEnumerator FadeInVolume(float maxVolume, float duration)
    {
        // A zero or negative duration sets the volume at once and skips the clamp below.
        if (duration <= 0)
        {
            m_audio.volume = maxVolume;
            yield break;
        }

        float startTime = Time.time;

        float minVolume = m_audio.volume;
        float inverseDuration = 1.0f / duration;
        maxVolume = Mathf.Clamp01(maxVolume);

        float time = 0.0f;

        while (time < 1.0f)
        {
            // With minVolume 0.2, maxVolume 1 and duration 3, at 1.5 s time is 0.5 and the volume
            // is 0.6.
            time = (Time.time - startTime) * inverseDuration;
            m_audio.volume = Mathf.Lerp(minVolume, maxVolume, time);
            yield return null;
        }
    }
}
