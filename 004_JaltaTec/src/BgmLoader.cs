/*
 * Loads the AudioClip for a Bgm either from Resources or from a local MP3 file and reports the
 * result through E_LoadingSucceeded or E_LoadingFailed. A local MP3 is first converted with NAudio
 * into a WAV file beside it, and that WAV is then read through UnityWebRequest. The local load's
 * enumerator is stepped to its end inside LoadFromLocal, so Load returns only after the clip has
 * been read or the load has failed.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using NAudio.Wave;
using JaltaTec.Pano;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public class BgmLoader : MonoBehaviour
{
    public event Action<Bgm> E_LoadingSucceeded;
    public event Action<Bgm> E_LoadingFailed;

    private Bgm m_bgmBeingLoaded;
    private bool m_isLoading;
    private IEnumerator m_loadingCoroutine;

    public void Load (Bgm bgm)
    {
        if (!CanLoad(bgm)) return;

        switch (bgm.FileSource)
        {
            case FileSource.Local:
                LoadFromLocal(bgm);
                break;
            case FileSource.Resources:
                LoadFromResources(bgm);
                break;
        }
    }

    /// <summary>
    /// Returns false while a local load is marked in progress, so that Load call is dropped with no
    /// event; a null bgm throws.
    /// </summary>
    private bool CanLoad(Bgm bgm)
    {
        if (m_isLoading)
        {
            return false;
        }

        if (bgm == null)
        {
            throw new ArgumentNullException(nameof(bgm));
        }

        return true;
    }

	public static void Mp3ToWav(string mp3FileName, string outputFile) {
	    using (var reader = new Mp3FileReader(mp3FileName)) {
		    WaveFileWriter.CreateWaveFile(outputFile, reader);
	    }
    }

    private void LoadFromResources(Bgm bgm)
    {
        // A missing resource leaves Clip null, which HandleBGMLoaded reports as a failure.
        bgm.Clip = Resources.Load<AudioClip>(bgm.FilePath);
        if (bgm.Clip != null)
            bgm.Clip.name = bgm.Name;
        HandleBGMLoaded(bgm);
    }

	private void LoadFromLocal(Bgm bgm) {
		m_isLoading = true;
		m_bgmBeingLoaded = bgm;
		m_loadingCoroutine = Load();
	    var enumerator = m_loadingCoroutine;

		// The yields inside Load only hand control back to this loop, which keeps calling MoveNext
		// until the enumerator finishes.
		do {} while(enumerator.MoveNext());
	}

	private IEnumerator Load() {
		if (File.Exists(m_bgmBeingLoaded.FilePath)) {
			// For example, "music/track.mp3" becomes "music/track.wav"; an existing WAV is reused
			// without converting again.
			var wavPath = Path.ChangeExtension(m_bgmBeingLoaded.FilePath, "wav");
			if (!File.Exists(wavPath)) {
				try {
					Mp3ToWav(m_bgmBeingLoaded.FilePath, wavPath);
				} catch (Exception) {
					var failedBgm = m_bgmBeingLoaded;
					FinalizeLoadingCoroutine();
					HandleBGMLoaded(failedBgm);
					yield break;
				}
			}

            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip("file:///" + wavPath, AudioType.WAV)) {
                request.SendWebRequest ();
                while (!request.isDone)
                    yield return null;
                
                if (string.IsNullOrEmpty(request.error)) {
                    m_bgmBeingLoaded.Clip = DownloadHandlerAudioClip.GetContent (request);
                    if (m_bgmBeingLoaded.Clip != null)
                        m_bgmBeingLoaded.Clip.name = m_bgmBeingLoaded.Name;
                }
            }
		}
        // The Bgm is captured first because FinalizeLoadingCoroutine nulls m_bgmBeingLoaded. A
        // missing source file reaches this point with Clip unchanged.
        var bgm = m_bgmBeingLoaded;

		FinalizeLoadingCoroutine();
        HandleBGMLoaded(bgm);
	}

	
    private void HandleBGMLoaded(Bgm loadedBgm)
    {
        // A null clip is the only failure signal, whether the file was missing, conversion threw
        // or the request reported an error.
        if (loadedBgm.Clip == null)
        {
            E_LoadingFailed.InvokeIfNotNull(loadedBgm);
            return;
        }
        
		E_LoadingSucceeded.Invoke(loadedBgm);
    }
    
    private void FinalizeLoadingCoroutine()
    {
        m_loadingCoroutine = null;
        m_isLoading = false;
        m_bgmBeingLoaded = null;
    }
}
