using Newtonsoft.Json;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaltaTec;
using JaltaTec.Pano;

using UnityEngine;

using Debug = UnityEngine.Debug;

[Serializable]
public class LocalPanoList
{
    public List<Pano> Panos { get; set; }

    public LocalPanoList()
    {
    }

    /// <summary>
    /// Built for saving: predefined panos are dropped here so they are never written to the pano
    /// list file.
    /// </summary>
    public LocalPanoList(IEnumerable<Pano> l_panos)
    {
        Panos = new List<Pano>();
        SortPanosAndGetData(l_panos);
    }

    /// <summary>
    /// The completion callback fires once, after every pano has reported, whether valid or not;
    /// with no panos it fires at once.
    /// </summary>
    public void LoadValidPanosAsync(Action<Pano> onValidPanoLoaded, Action onAllValidPanosLoaded)
    {
        if (Panos == null || Panos.Count == 0)
        {
            onAllValidPanosLoaded.InvokeIfNotNull();
            return;
        }

        int numPanos = Panos.Count;
        int numPanosLoaded = 0;
        Action<Pano> onPanoValidated = pano =>
        {
            numPanosLoaded++;

            if (pano != null)
            {
                onValidPanoLoaded.InvokeIfNotNull(pano);
            }

            // Completion is counted from callbacks, so it relies on the validator calling back
            // exactly once per pano, including on failure.
            if (numPanosLoaded >= numPanos)
            {
                onAllValidPanosLoaded.InvokeIfNotNull();
            }
        };

        foreach (var pano in Panos)
        {
            PanoValidator.ValidatePanoAsync(pano, onPanoValidated);
        }
    }

    public List<Pano> LoadValidPanos()
    {
        var validPanos = new List<Pano>();
        if (Panos == null)
        {
            return validPanos;
        }

        Panos.ForEach(pano =>
        {
            if (PanoValidator.ValidatePano(pano))
            {
                validPanos.Add(pano);
            }
        });

        return validPanos;
    }

    private void SortPanosAndGetData(IEnumerable<Pano> l_panos)
    {
        foreach (var pano in l_panos)
        {
            if (pano.IsPredefined)
                continue;

            Panos.Add(pano);
        }
    }
}

public class LocalPanoLoader : IPanoLoader
{
    /// <summary>
    /// Event to fire every time a Pano loads.
    /// </summary>
    protected Action<Pano> e_onPanoLoaded;
    public event Action<Pano> E_OnPanoLoaded
    {
        add { e_onPanoLoaded += value; }
        remove { e_onPanoLoaded -= value; }
    }

    /// <summary>
    /// Event to fire when all the Panos have loaded from the persistant data.
    /// </summary>
    protected Action<List<Pano>> e_onLocalPanosLoaded;
    public event Action<List<Pano>> E_OnLocalPanosLoaded
    {
        add { e_onLocalPanosLoaded += value; }
        remove { e_onLocalPanosLoaded -= value; }
    }

    /// <summary>
    /// Event to fire when all the cached Panos have loaded.
    /// </summary>
    protected event Action<List<Pano>> e_onAllCachedPanosLoaded;

    public static string PanoListJSONPath
    {
        // Renaming this file makes every user's remembered panos be skipped on the next start.
        get => Application.persistentDataPath + "/panoList-v1.json";
    }

    public virtual void LoadPanos()
    {
        // Chaining means the local-panos-loaded event fires straight after the cached panos
        // finish.
        e_onAllCachedPanosLoaded += e_onLocalPanosLoaded;
        LoadCachedPanos();
    }

    /// <summary>
    /// Attempts to read all of the Panos that were loaded last time the app was open.
    /// Some may not load if the user has removed any of the files since the last session.
    /// </summary>
    /// <returns>A List of the Panos that the User was viewing last time, if they are available on their system.</returns>
    protected virtual void LoadCachedPanos()
    {
        string json = null;
        var loadedPanos = new List<Pano>();
        // A missing or unreadable file still fires the completion event with an empty list, so
        // listeners always hear back.
        if (!TryReadPanoListJSON(ref json))
        {
            e_onAllCachedPanosLoaded.InvokeIfNotNull(loadedPanos);
            return;
        }

        LocalPanoList panos = null;
        try
        {
            panos = JsonConvert.DeserializeObject<LocalPanoList>(json);
        }
        catch(Exception)
        {
        }

        if (panos == null)
        {
            e_onAllCachedPanosLoaded.InvokeIfNotNull(loadedPanos);
            return;
        }
        
        Action onAllPanosLoaded = () =>
        {
            // Runs after validation so the thumbnail cleanup and rewritten list reflect only panos
            // whose files still exist.
            PanoThumbnailManager.RemoveUnusedThumbnails(loadedPanos.Cast<ViewableContent>().ToList());
            SavePanos(loadedPanos);
            e_onAllCachedPanosLoaded.InvokeIfNotNull(loadedPanos);
        };

        Action<Pano> onPanoValidated = pano =>
        {
            if (pano != null)
            {
                loadedPanos.Add(pano);
                pano.DownloadStatus = DownloadStatus.Downloaded;
                pano.Source = ViewableSource.FILE;
                pano.Setup();
                e_onPanoLoaded.InvokeIfNotNull(pano);
            }
        };

        panos.LoadValidPanosAsync(onPanoValidated, onAllPanosLoaded);
    }

    /// <summary>
    /// Saves the user's Pano presets to disk.
    /// </summary>
	public void SavePanos(IEnumerable<Pano> l_panos)
    {
        List<Pano> panos = l_panos.ToList();
        // Google Drive panos are never remembered between sessions.
        panos.RemoveAll((Pano p) => { return p.PanoSource == PanoSource.GoogleDrive;});

        string json = JsonConvert.SerializeObject(new LocalPanoList(panos));
        // Write failures are swallowed; the next save retries with the full list.
        try
        {
            File.WriteAllText(PanoListJSONPath, json);
        }
        catch(Exception)
        {
        }
    }

    /// <summary>
    /// Attempts to read the cached panos list.
    /// </summary>
    /// <returns>True if the read is successful and false if the file doesn't exist or can't be read.</returns>
    /// <param name="json">The output serialized object.</param>
    protected bool TryReadPanoListJSON(ref string json)
    {
        if (!File.Exists(PanoListJSONPath))
        {
            return false;
        }

        try
        {
            json = File.ReadAllText(PanoListJSONPath);
            return true;
        }
        catch(Exception)
        {
            json = null;
            return false;
        }
    }
}
