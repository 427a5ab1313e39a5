using System;
using System.Collections.Generic;
using System.Linq;
using JaltaTec.Pano;
using UnityEngine;

/// <summary>
/// Loads a playlist one clip at a time through BgmLoader, reusing clips already loaded for entries
/// with the same FilePath.
/// </summary>
[RequireComponent(typeof(BgmLoader))]
public class BgmPlaylistLoader : MonoBehaviour
{
    public event Action<List<Bgm>> E_LoadingSucceeded;
    public event Action E_LoadingFailed;

    Queue<Bgm> m_loadQueue = new Queue<Bgm>();
    BgmLoader m_bgmLoader;

    bool m_isLoading;

    List<Bgm> m_loadedBgmPlaylist = new List<Bgm>();
    List<Bgm> m_previousBgmPlaylist;

    List<Bgm> m_bgmsToUnload = new List<Bgm>();

    void Awake()
    {
        m_bgmLoader = GetComponent<BgmLoader>();
        m_bgmLoader.E_LoadingSucceeded += HandleBgmLoadingSuccess;
        m_bgmLoader.E_LoadingFailed += HandleBgmLoadingFailure;
    }


    /// <summary>
    /// Loads Bgm clips. If clip was already loaded, matched by file name, updates it's volume, fade duration and loop count.
    /// </summary>
    /// <param name="playlist"></param>
    public void Load(List<Bgm> playlist)
    {
        // A call made while another load is running is dropped silently and no event is raised.
        if (!CanLoad(playlist))
        {
            return;
        }
        m_isLoading = true;

        PrepareLoadList(playlist);
        // Clips are released only after reuse has been worked out, so a reused clip is never
        // destroyed.
        UnloadUnusedBgms();

        if (m_loadQueue.Count > 0)
        {
            m_bgmLoader.Load(m_loadQueue.Dequeue());
        }
        else
        {
            HandlePlaylistLoadingFinished();
        }
    }


    /// <summary>
    /// Prepares load queue and indicates Bgms for unloading
    /// </summary>
    /// <param name="bgmPlaylist"></param>
    void PrepareLoadList(List<Bgm> bgmPlaylist)
    {
        m_loadQueue.Clear();
        m_loadedBgmPlaylist = new List<Bgm>();

        if (m_previousBgmPlaylist != null)
        {
            foreach (Bgm loadedBgm in m_previousBgmPlaylist)
            {
                // Entries are matched by FilePath, and the matching new entry takes over the
                // existing clip so its own volume, fade and loop settings apply.
                Bgm bgmToUpdate = bgmPlaylist.Where(bgm => bgm.FilePath == loadedBgm.FilePath).FirstOrDefault();
                if (bgmToUpdate != null)
                {
                    bgmToUpdate.Clip = loadedBgm.Clip;
                    m_loadedBgmPlaylist.Add(bgmToUpdate);
                }
                else
                {
                    m_bgmsToUnload.Add(loadedBgm);
                }
            }

            // Except depends on Bgm equality; entries not reused by reference are queued for
            // loading.
            foreach (Bgm bgm in bgmPlaylist.Except(m_loadedBgmPlaylist))
            {
                m_loadQueue.Enqueue(bgm);
            }
        }
        else
        {
            bgmPlaylist.ForEach(bgm => m_loadQueue.Enqueue(bgm));
        }
    }


    void UnloadUnusedBgms()
    {
        foreach (Bgm bgm in m_bgmsToUnload)
        {
            // Local clips were created at run time and are destroyed; Resources clips are released
            // back to Resources. Other sources are left untouched.
            switch (bgm.FileSource)
            {
                case FileSource.Local:
                    DestroyImmediate(bgm.Clip);
                    break;
                case FileSource.Resources:
                    Resources.UnloadAsset(bgm.Clip);
                    break;
            }
        }

        m_bgmsToUnload.Clear();
    }

    /// <summary>
    /// Checks if the loader is busy (previous load didn't finish) or if there is nothing to load.
    /// </summary>
    /// <param name="playlist"></param>
    /// <returns></returns>
    bool CanLoad(List<Bgm> playlist)
    {
        if (m_isLoading)
        {
            return false;
        }
        // An empty or null list throws here, so callers must filter first as BgmPlayer does.
        if (playlist == null || playlist.Count == 0)
        {
            throw new ArgumentNullException("playlist");
        }

        return true;
    }


    /// <summary>
    /// Successful load handler
    /// </summary>
    /// <param name="bgm"></param>
    void HandleBgmLoadingSuccess(Bgm bgm)
    {
        m_loadedBgmPlaylist.Add(bgm);

        if (m_loadQueue.Count > 0)
        {
            m_bgmLoader.Load(m_loadQueue.Dequeue());
        }
        else
        {
            HandlePlaylistLoadingFinished();
        }
    }


    /// <summary>
    /// A track that cannot be loaded is left out; the rest of the list still loads.
    /// </summary>
    void HandleBgmLoadingFailure(Bgm bgm)
    {
        if (m_loadQueue.Count > 0)
        {
            m_bgmLoader.Load(m_loadQueue.Dequeue());
        }
        else
        {
            HandlePlaylistLoadingFinished();
        }
    }


    /// <summary>
    /// Playlist load finished handler. Propagates information about operation result. 
    /// </summary>
    void HandlePlaylistLoadingFinished()
    {
        m_isLoading = false;
        // The list just loaded becomes the reuse base for the next Load.
        m_previousBgmPlaylist = m_loadedBgmPlaylist;

        if (m_loadedBgmPlaylist.Count > 0)
        {
            // Both events are invoked without null checks, so a subscriber is required.
            E_LoadingSucceeded(m_loadedBgmPlaylist);
        }
        else
        {
            E_LoadingFailed();
        }
    }
}
