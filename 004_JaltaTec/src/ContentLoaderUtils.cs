using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaltaTec.Utilities;

public static class ContentLoaderUtils
{
    public static readonly Dictionary<string, string> CachedResources = new Dictionary<string, string>();

    /// <summary>
    ///     Organizes local and remote content lists, generating download queues and removing outdated content.
    /// </summary>
    /// <typeparam name="T">The type of remote content (e.g., RemoteProject, RemoteGallery).</typeparam>
    /// <param name="remoteContent">List of remote content items.</param>
    /// <param name="cachedContent">List of locally cached content items.</param>
    /// <param name="contentPairQueue">Queue to be populated with each remote item paired with its local item, if any.</param>
    /// <param name="contentBaseDir">Base directory for content storage (used for removing outdated content).</param>
    public static void PrepareContentLists<T>(
        List<T> remoteContent,
        List<T> cachedContent,
        Queue<Tuple<T, T>> contentPairQueue,
        string contentBaseDir) where T : RemoteObject
    {
        // Build contentPairQueue for each remote content...
        for (var remoteIndex = 0; remoteIndex < remoteContent.Count; remoteIndex++)
        {
            // Every remote item is queued, whether or not a local copy exists; the second element
            // is null when no cached item shares its Id.
            var remoteItem = remoteContent[remoteIndex];

            // Get the matching local asset (if any)
            var localItem = cachedContent.Find(cachedItem => cachedItem.Id == remoteItem.Id);

            // Add to download queue with a reference to local, if any
            contentPairQueue.Enqueue(new Tuple<T, T>(remoteItem, localItem));
        }

        // Build removedQueue, then handle them...
        var removedItems = new List<T>();
        // An item goes into removedItems only when no remote item has the same Id, so content the
        // server still lists is never deleted here.
        for (var cachedIndex = 0; cachedIndex < cachedContent.Count; cachedIndex++)
        {
            var content = cachedContent[cachedIndex];
            if (!remoteContent.Exists(q => q.Id == content.Id))
            {
                removedItems.Add(content);
            }
        }

        // Removal runs only after the queue is fully built, and the queued tuples still hold
        // references to cached items.
        for (var ri = 0; ri < removedItems.Count; ri++)
        {
            RemoveContent(removedItems[ri], contentBaseDir);
        }
    }

    /// <summary>
    ///     Combines local and remote content lists by ID:
    ///     new remote items first, then matched items (remote version), then items only found locally.
    /// </summary>
    /// <typeparam name="T">The type of content (e.g., RemoteProject, RemoteGallery).</typeparam>
    /// <param name="localContent">Local content list.</param>
    /// <param name="remoteContent">Remote content list.</param>
    /// <returns>A list of merged content.</returns>
    public static List<T> MergeContent<T>(List<T> localContent, List<T> remoteContent) where T : RemoteObject
    {
        // Always merge projects with metadata (ID-based)
        var result = new List<T>(localContent.Count);
        // Result order is Added, then Matched taking the right-hand item, then Removed. For left
        // A,B and right B,C the result is C,B,A.
        var compareResult = CompareContent(localContent, remoteContent);
        // 1) Insert new items
        result.AddRange(compareResult.Added);
        // 2) Handle matched items
        result.AddRange(compareResult.Matched.Select(q => q.Item2));
        // 3) Insert old items
        result.AddRange(compareResult.Removed);
        return result;
    }

    /// <summary>
    /// Matches left and right by Id. Each left item is consumed by its first match, so a duplicate
    /// Id on the right after the first goes to Added.
    /// </summary>
    public static ContentCompareResult<T> CompareContent<T>(
        List<T> left,
        List<T> right) where T : RemoteObject
    {
        var contentCompareResult = new ContentCompareResult<T>();

        // A null or empty left list makes every right item new. When both are null, all three
        // lists come back empty.
        if (left == null || left.Count == 0)
        {
            if (right != null) contentCompareResult.Added.AddRange(right);
            return contentCompareResult;
        }

        // This is a working copy so matched items can be removed without changing the caller's
        // list. Whatever is left afterwards is Removed.
        var unmatchedLeft = new List<T>(left);

        if (right != null)
        {
            for (var rightIndex = 0; rightIndex < right.Count; rightIndex++)
            {
                var leftMatchIndex = unmatchedLeft.FindIndex(q => q.Id == right[rightIndex].Id);

                if (leftMatchIndex >= 0)
                {
                    contentCompareResult.Matched.Add(
                        new Tuple<T, T>(unmatchedLeft[leftMatchIndex], right[rightIndex])
                    );
                    // Removing the match stops one left item from pairing with two right items
                    // that share an Id.
                    unmatchedLeft.RemoveAt(leftMatchIndex);
                }
                else
                {
                    contentCompareResult.Added.Add(right[rightIndex]);
                }
            }
        }

        contentCompareResult.Removed.AddRange(unmatchedLeft);
        return contentCompareResult;
    }

    public static JaltaTec.Pano.RemoteData CachedRemoteData;

    /// <summary>
    /// Matched tuples hold the left item first and the right item second.
    /// </summary>
    public class ContentCompareResult<T> where T : RemoteObject
    {
        public List<T> Added = new List<T>();
        public List<Tuple<T, T>> Matched = new List<Tuple<T, T>>();
        public List<T> Removed = new List<T>();
    }

    /// <summary>
    ///     Removes content from the device
    /// </summary>
    /// <typeparam name="T">The type of content's. (Project, Gallery, Panorama)</typeparam>
    /// <param name="remotedContent">The content that will be deleted</param>
    /// <param name="contentBaseDir">The cached content directory</param>
    public static void RemoveContent<T>(T remotedContent, string contentBaseDir) where T : RemoteObject
    {
        // The path is a plain concatenation, so contentBaseDir must end with a separator. For
        // example, "/Remote/" plus "42" gives "/Remote/42".
        var outdatedDir = contentBaseDir + remotedContent.Id;
        // Any failure while deleting is swallowed, so the folder may still exist afterwards.
        try
        {
            // Delete the old assets
            if (Directory.Exists(outdatedDir)) Directory.Delete(outdatedDir, true);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Galleries are flattened from each project's whole hierarchy in project order. Duplicates are
    /// not removed.
    /// </summary>
    public static IEnumerable<RemoteGallery> GetAllGalleriesFromProjects(
        IEnumerable<RemoteProject> remoteProjects)
    {
        var galleryInProject = new List<RemoteGallery>();
        foreach (var remoteProject in remoteProjects)
        {
            galleryInProject.AddRange(remoteProject.GetAllGalleriesInHierarchy());
        }

        return galleryInProject;
    }

    /// <summary>
    /// Throws missing before outdated. A cached timestamp with no entry under cacheKey counts as
    /// outdated, and the comparison is ordinal and case-sensitive.
    /// </summary>
    public static void ThrowIfMissingOrOutdated(string filepath, string cacheKey, string contentId, string timestamp,
        string componentTypeLabel)
    {
        if (!File.Exists(filepath)) throw new ContentFileMissingException(contentId, componentTypeLabel);

        if (!CachedResources.TryGetValue(cacheKey, out var cachedTimestamp) ||
            string.CompareOrdinal(cachedTimestamp, timestamp) != 0)
            throw new ContentOutdatedException(contentId, componentTypeLabel);
    }
}
