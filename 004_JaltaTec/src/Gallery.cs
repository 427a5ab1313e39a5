/*
 * Viewable gallery holding panoramic items (photospheres and videos), an optional minimap, a
 * background-music playlist and a thumbnail. It is built either from serialized data, followed by
 * Setup, or from a RemoteGallery through the constructor. Update later refreshes it from a newer
 * remote record: it rebuilds panoramics, music and minimap from files in the per-user gallery
 * folder, links minimap warps and panoramics to one another, and swaps the thumbnail when it
 * changed. Panoramics must be filled before SetupPanoramics and SetupMiniMap run, because both
 * resolve ids against that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Newtonsoft.Json;

using JaltaTec;
using JaltaTec.Pano;
using JaltaTec.Utilities;

using UnityEngine;
using UnityEngine.UI;

using Networking;

using Object = UnityEngine.Object;
using Ionic.Zlib;
using Newtonsoft.Json.Linq;

[Serializable]
public class Gallery : ViewableContent
{
    /// <summary>
    /// Working list used at runtime; Setup fills it from Panos then Videos, and LoadPanoramics
    /// rebuilds it from remote data.
    /// </summary>
    [SerializeField] public List<PanoramicContent> Panoramics = new List<PanoramicContent>();

    /// <summary>
    ///     Contains all the photospheres in this gallery
    /// </summary>
    [SerializeField] public List<Pano> Panos = new List<Pano>();

    /// <summary>
    ///     Contains all the videos in this gallery
    /// </summary>
    [SerializeField] public List<VideoPano> Videos = new List<VideoPano>();

    /// <summary>
    /// Compared ordinally with the remote thumbnail timestamp in Update to detect a replaced
    /// thumbnail.
    /// </summary>
    public string ThumbnailTimestamp = "";

    public MiniMap MiniMap { get; private set; }

    public bool hasDepthmap;

    public override ViewableType ViewableType => ViewableType.Gallery;

    /// <summary>
    /// Requires at least one panoramic; on an empty list the indexer throws.
    /// </summary>
    public PanoramicContent LandingPanoramic => Panoramics[0];

    public SpaceType SpaceType { get; protected set; }
    public RemoteCustomSettings CustomSettingsInfo;

    public FollowMode? ForcedFollowMode { get; private set; }

    /// <summary>
    ///     Indicates that this gallery was updated while selected and must be reloaded upon return to the MainScene.
    /// </summary>
    public bool GalleryUpdatedWhenInView;
    
    /// <summary>
    /// Excluded from JSON; it is taken from the remote gallery and copied to every panoramic in
    /// SetupPanoramics.
    /// </summary>
    [JsonIgnore] public UserInfo Owner;

    public Gallery()
    {
    }

    /// <summary>
    /// Copies remote metadata and takes the given panoramics as they are; a null sequence leaves
    /// the list empty.
    /// </summary>
    public Gallery(RemoteGallery remoteGallery, IEnumerable<PanoramicContent> panoramics, Picture thumbnail,
        MiniMap miniMap)
    {
        if (panoramics != null) Panoramics.AddRange(panoramics);

        Id = remoteGallery.Id;
        Timestamp = remoteGallery.Timestamp;
        ParentId = remoteGallery.ParentId;
        Name = remoteGallery.Name;

        IsPredefined = false;
        SpaceType = remoteGallery.GallerySpaceType;

        Thumbnail = thumbnail;
        MiniMap = miniMap;

        ThumbnailTimestamp = remoteGallery.ThumbnailContent.Timestamp;
        FadeStyle = remoteGallery.GalleryFadeStyle;
        Owner = remoteGallery.Owner;

        CustomSettingsInfo = remoteGallery.CustomSettings;

        // CrossTour is narrowed to TourOnly; any other value, including null, passes through
        // unchanged.
        ForcedFollowMode = remoteGallery.ForcedFollowMode == FollowMode.CrossTour
            ? FollowMode.TourOnly
            : remoteGallery.ForcedFollowMode;
        
        // Only the exact id "DepthMap" turns this flag on; for any other id it stays false.
        if (remoteGallery.Id.Equals("DepthMap"))
            hasDepthmap = true;
    }

    public void Update(RemoteGallery remoteGallery)
    {
        // Captured before Name is overwritten, so a rename from "A" to "B" yields true and the
        // view is reconfigured later.
        var updateViewObject = Name != remoteGallery.Name;
        Name = remoteGallery.Name;
        ParentId = remoteGallery.ParentId;
        SpaceType = remoteGallery.GallerySpaceType;
        FadeStyle = remoteGallery.GalleryFadeStyle;
        CustomSettingsInfo = remoteGallery.CustomSettings;
        Timestamp = remoteGallery.Timestamp;

        var userGalleriesDir = Directories.USER_GALLERIES + Id + "/";

        // Loading comes before the two setup calls below, since they link the freshly built
        // objects by id.
        LoadPanoramics(remoteGallery, userGalleriesDir);
        LoadBackgroundMusic(remoteGallery.Bgm, userGalleriesDir);
        LoadMinimap(remoteGallery.MiniMap, userGalleriesDir);

        SetupPanoramics();
        SetupMiniMap();

        var cachedFilePath = userGalleriesDir + remoteGallery.ThumbnailContent.Id;
        // Thumbnail Handling
        var fileExists = File.Exists(cachedFilePath);
        // Ordinal comparison: any difference in the timestamp strings counts as an update.
        var thumbnailUpdated = string.CompareOrdinal(ThumbnailTimestamp, remoteGallery.ThumbnailContent.Timestamp) != 0;
        // The swap happens only once the cached file exists; if it is missing, the old thumbnail
        // and timestamp stay, so a later Update tries again.
        if (fileExists && (Thumbnail == null || Thumbnail.Id != remoteGallery.ThumbnailContent.Id || thumbnailUpdated))
        {
            // When the thumbnail is swapped, the Configure call below is skipped even if the name
            // changed.
            updateViewObject = false;
            // Recorded before the swap so the next Update compares against the new timestamp.
            ThumbnailTimestamp = remoteGallery.ThumbnailContent.Timestamp;
            var newThumbnail = new Picture(cachedFilePath, FileSource.Local,
                remoteGallery.ThumbnailContent.Mime, 1, 1);
            SwapThumbnail(newThumbnail, () =>
            {
                // Thumbnail Updated > Inform Project (since Project will Gallery as thumbnail when displaying hierarchy)
                if (!ParentId.IsNullOrEmpty())
                    ContentManager.Instance.ProjectLibrary.Get(ParentId)?.ForceRefreshThumbnail();
            });
        }

        if (updateViewObject) ViewObject.Configure(this);

        if (DownloadStatus == DownloadStatus.Downloaded)
            ViewObject.RemoveLock(ViewableLocks.InProgress);
        else
            ViewObject.Lock(ViewableLocks.InProgress);

        // Reapplies the lock state and picks the animator state from the button's current
        // interactable flag.
        RefreshThumbnail();

        // Only the gallery currently selected in ContentManager is flagged for reload and has its
        // icons rebuilt right away.
        if (ContentManager.Instance.SelectedGallery != null && ContentManager.Instance.SelectedGallery.Id
            .Equals(Id))
        {
            // If current activated Gallery is the same as the updated Gallery, reload the new gallery upon return to the MainScene
            GalleryUpdatedWhenInView = true;
            // Update Icons Immediately-  for instance with depthmap override we can only regenerate depth icons once new depth contents are available
            CustomContentManager.ReloadGalleryIcons(this);
        }
        else
        {
            // Cleared for any other gallery, so a stale flag from an earlier update does not
            // trigger a reload.
            GalleryUpdatedWhenInView = false;
        }
    }

    public void UpdateParentID(string parentID)
    {
        ParentId = parentID;
    }

    public void RefreshThumbnail()
    {
        if (DownloadStatus == DownloadStatus.Downloaded)
            ViewObject.RemoveLock(ViewableLocks.InProgress);
        else
            ViewObject.Lock(ViewableLocks.InProgress);

        if (ViewObject.Button.interactable)
            ViewObject.Animator.SetTrigger("Normal");
        else
            ViewObject.Animator.SetTrigger("Disabled");
    }

    private void LoadPanoramics(RemoteGallery remoteGallery, string outputDirectory)
    {
        // Cleared first so repeated updates do not stack entries; photospheres are added before
        // videos.
        Panoramics.Clear();

        if (remoteGallery.Panos != null)
            Panoramics.AddRange(remoteGallery.Panos.Select(p => new Pano(p, outputDirectory, true)));

        if (remoteGallery.Videos != null)
            Panoramics.AddRange(remoteGallery.Videos.Select(v => new VideoPano(v, outputDirectory, true)));
    }

    public void ReloadPanoramic(RemotePanoramic remotePanoramic, string contentDirectory)
    {
        // The id must already be in Panoramics; otherwise FindIndex returns -1 and the indexer
        // throws.
        Panoramics[Panoramics.FindIndex(panoramic => panoramic.Id.Equals(remotePanoramic.Id))] =
            new Pano(remotePanoramic, contentDirectory, true);
    }

    private void LoadMinimap(RemoteMiniMap remoteMiniMap, string outputDirectory)
    {
        // Reset to null when the remote record has none, so SetupMiniMap then skips warp linking.
        if (remoteMiniMap != null)
            MiniMap = new MiniMap(remoteMiniMap, outputDirectory);
        else
            MiniMap = null;
    }

    private void LoadBackgroundMusic(IReadOnlyCollection<RemoteBgm> remoteBgms, string outputDirectory)
    {
        // Rebuilt from scratch; each track's file path is the gallery folder plus the track's
        // content id.
        BgmPlaylist.Clear();

        if (remoteBgms != null)
            BgmPlaylist.AddRange(remoteBgms.Select(remoteBgm =>
                new Bgm(remoteBgm, outputDirectory + remoteBgm.ContentId)));
    }

    /// <summary>
    /// Appends Panos and Videos without clearing first, so each extra call adds duplicate entries
    /// to Panoramics.
    /// </summary>
    public void Setup()
    {
        Panoramics.AddRange(Panos);
        Panoramics.AddRange(Videos);

        AssignViewObject();
        LoadThumbnail();
        SetupPanoramics();
        SetupMiniMap();
    }

    private void SetupMiniMap()
    {
        // Each warp is linked to the first panoramic whose Id equals its DestinationId; with no
        // match, its DestinationPanoramic is left unchanged.
        if (MiniMap != null)
            foreach (var warp in MiniMap.Warps)
                for (var j = 0; j < Panoramics.Count; j++)
                    if (Panoramics[j].Id == warp.DestinationId)
                    {
                        warp.DestinationPanoramic = Panoramics[j];
                        break;
                    }
    }

    private void SetupPanoramics()
    {
        if (Panoramics == null) return;

        for (var i = 0; i < Panoramics.Count; i++)
        {
            var panoramic = Panoramics[i];
            // Each panoramic is hidden and set up, and then its constellation receives the full
            // list so it can resolve links to the other panoramics.
            panoramic.Attribute = ContentAttribute.Hidden;
            panoramic.Setup();

            // Note: Owner and Source is not assigned by the time Panoramic.Setup is invoked.
            // Force Track Position To Adapt To Gallery Transformation
            if (panoramic.PanoType == PanoType.VidSphericalMono ||
                panoramic.PanoType == PanoType.VidSphericalStereo) ((VideoPano)panoramic).Settings.SetUpDestination(Panoramics);

            panoramic.Constellation.Setup(Panoramics);
            // Parent, owner and source are assigned last, after Setup and the constellation have
            // run.
            panoramic.ParentId = Id;
            panoramic.Owner = Owner;
            panoramic.Source = Source;
        }
    }

    /// <summary>
    /// Runs the same steps as SetupPanoramics for a single panoramic; an unknown id, or a null
    /// list, does nothing.
    /// </summary>
    public void SetUpPanoramic(string panoID)
    {
        if (Panoramics == null) return;

        var panoramic = Panoramics.Find(p => p.Id == panoID);
        if (panoramic != null)
        {
            panoramic.Attribute = ContentAttribute.Hidden;
            panoramic.Setup();

            // Note: Owner and Source is not assigned by the time Panoramic.Setup is invoked.
            // Force Track Position To Adapt To Gallery Transformation
            if (panoramic.PanoType == PanoType.VidSphericalMono ||
                panoramic.PanoType == PanoType.VidSphericalStereo) ((VideoPano)panoramic).Settings.SetUpDestination(Panoramics);

            panoramic.Constellation.Setup(Panoramics);
            panoramic.ParentId = Id;
            panoramic.Owner = Owner;
            panoramic.Source = Source;
        }
    }
}
