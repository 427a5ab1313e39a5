/*
 * Collects what a content update must act on: two sets of download requests keyed by
 * PanoElementPath, and a list of paths to remove. The merge helpers overwrite an existing entry
 * with the incoming request, so the last batch wins on a shared key.
 */
using System.Collections.Generic;
using JaltaTec.Helpers;
using JaltaTec;

public class ContentUpdateInfo
{
    public Dictionary<PanoElementPath, FileDownloadRequest> FilesToUpdate = new Dictionary<PanoElementPath, FileDownloadRequest>();
    public Dictionary<PanoElementPath, FileDownloadRequest> FilesMissing = new Dictionary<PanoElementPath, FileDownloadRequest>();
    public List<PanoElementPath> FilesToRemove = new List<PanoElementPath>();

    /// <summary>
    /// Merges into FilesMissing. When a key is already present, the incoming request replaces the
    /// stored one.
    /// </summary>
    public void AddRangeToFilesMissing(Dictionary<PanoElementPath, FileDownloadRequest> filesMissing)
    {
        foreach (var kvp in filesMissing)
        {
            if (FilesMissing.ContainsKey(kvp.Key))
                FilesMissing[kvp.Key] = kvp.Value;
            else
                FilesMissing.Add(kvp.Key, kvp.Value);
        }
    }

    /// <summary>
    /// Applies the same overwrite-on-duplicate merge to FilesToUpdate.
    /// </summary>
    public void AddRangeToFilesToUpdate(Dictionary<PanoElementPath, FileDownloadRequest> filesToUpdate)
    {
        foreach (var kvp in filesToUpdate)
        {
            if (FilesToUpdate.ContainsKey(kvp.Key))
                FilesToUpdate[kvp.Key] = kvp.Value;
            else
                FilesToUpdate.Add(kvp.Key, kvp.Value);
        }
    }
}

/// <summary>
/// Defines no Equals or GetHashCode, so dictionary lookups compare by reference. Two paths built
/// separately with equal fields are distinct keys.
/// </summary>
public class PanoElementPath
{
    public string panoID;
    public ContentType contentType;
    public string Id;
    public string contentID;

    public PanoElementPath(string panoId, ContentType contentType, string id, string contentId)
    {
        panoID = panoId;
        this.contentType = contentType;
        Id = id;
        contentID = contentId;
    }
}
