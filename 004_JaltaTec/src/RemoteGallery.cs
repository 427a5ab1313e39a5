/*
 * Models a gallery of panoramic images and videos, received as JSON, and manages its files in a
 * per-gallery local folder: thumbnail, minimap, background music, pano content and custom hotspot
 * images. UpdateWith compares the stored gallery with a newer server copy and returns a
 * GalleryUpdateInfo listing files to download, files to delete and changed files to fetch. Changed
 * files are staged under an "up_" prefix beside their real name.
 * CheckGalleryLocalContentAvailability later promotes those staged files over the originals,
 * confirms the required files exist and can delete everything else in the folder. GetDownloadList
 * plans a first full download, and the UpdateSingle methods change one element of the in-memory
 * model without touching disk, locating panos through GetRemotePano.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Networking;
using Newtonsoft.Json;
using JaltaTec;
using JaltaTec.Pano;
using JaltaTec.Utilities;


/// <summary>
/// Public fields map to JSON by name. Members marked JsonIgnore hold client-side state that is
/// neither written nor read by the serializer.
/// </summary>
[Serializable]
public class RemoteGallery : RemoteObject {
	public double Size;
	/// <summary>
	/// Base address for gallery downloads; UpdateWith and GetDownloadList append the gallery Id, a
	/// slash and the content Id, so base "C/", Id "g1" and thumbnail "t1" give "C/g1/t1".
	/// </summary>
	public string ContentUrl;
	public string Timestamp;
	public string ParentId;

	/// <summary>
	/// Null means the gallery has no minimap; the diff, download and availability code all branch
	/// on this before touching MiniMap.Content.
	/// </summary>
	public RemoteMiniMap MiniMap;
	/// <summary>
	/// Gallery-wide background music. Tracks tied to one pano live in that RemotePanoramic's own
	/// Bgm list and are addressed with a non-empty panoID.
	/// </summary>
	public List<RemoteBgm> Bgm = new List<RemoteBgm>();

	/// <summary>
	/// Panos and Videos hold the same type; UpdateSinglePano picks the list by mime type, and
	/// GetRemotePano searches Panos first, then Videos.
	/// </summary>
	public List<RemotePanoramic> Panos = new List<RemotePanoramic>();
	public List<RemotePanoramic> Videos = new List<RemotePanoramic>();

	/// <summary>
	/// May be null; UpdateWith and UpdateSingleCustomElement create an empty instance when they
	/// need one. Five hotspot image slots are treated as required files and the splash items as
	/// optional.
	/// </summary>
	public RemoteCustomSettings CustomSettings;
	/// <summary>
	/// CheckGalleryLocalContentAvailability replaces this with a new empty dictionary at the start
	/// of every call.
	/// </summary>
	public Dictionary<PanoElementPath, FileDownloadRequest> FilesMissingOnStart; // Existing only on Client after local check on FilesMissing
	/// <summary>
	/// An empty Id means the gallery has no thumbnail; isInvalid then reports the gallery as
	/// invalid.
	/// </summary>
	public ContentInfo ThumbnailContent;

	//Client specific data
	[JsonIgnore]
	public SpaceType GallerySpaceType;
	[JsonIgnore]
	public FadeStyle GalleryFadeStyle;

	/// <summary>
	/// Writes the enum under the JSON name "SpaceType" as its member name. Reading uses Enum.Parse,
	/// which is case-sensitive and throws for an unknown or null name, so such a value fails
	/// deserialization of the whole gallery.
	/// </summary>
	[JsonProperty("SpaceType")]
	private string SpaceTypeString {
		get { return GallerySpaceType.ToString(); }
		set { GallerySpaceType = (SpaceType) Enum.Parse(typeof(SpaceType), value); }
	}

	/// <summary>
	/// Same string round-trip as SpaceTypeString, for the fade style under the JSON name
	/// "FadeStyle".
	/// </summary>
	[JsonProperty("FadeStyle")]
	private string FadeStyleString {
		get { return GalleryFadeStyle.ToString(); }
		set { GalleryFadeStyle = (FadeStyle) Enum.Parse(typeof(FadeStyle), value); }
	}

	[JsonIgnore]
	public UserInfo Owner;

	[JsonIgnore]
	public bool WasSynced;

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so the gallery is invalid if the thumbnail Id is empty, or
	/// if both lists are empty or null. Thumbnail "t1", no panos and one video gives valid.
	/// </summary>
	[JsonIgnore]
	public bool isInvalid => ThumbnailContent.Id.IsNullOrEmpty() || (Panos == null || Panos.Count < 1) && (Videos == null || Videos.Count < 1);

	/// <summary>
	/// Left out of the JSON output when null. The setter is private, so within this class only
	/// deserialization assigns it.
	/// </summary>
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public FollowMode? ForcedFollowMode { get; private set; }

	public override string ToString() {
		return string.Format("Id: {0} Name: {1} ThumbId: {2} Size: {3}", Id, Name, ThumbnailContent.Id, Size);
	}

	/// <summary>
	/// Maps a custom hotspot content type to its slot in CustomSettings. Returns null when there
	/// are no custom settings or when the type is not one of the five custom hotspot kinds.
	/// </summary>
	public ContentInfo? GetCustomContentInfo(PanoElementPath elementPath) {
		if (this.CustomSettings.IsNull()) {
			return null;
		}
		switch (elementPath.contentType) {
			case ContentType.HotspotFloorplan:
				return this.CustomSettings.FloorplanSpot;
			case ContentType.CustomHotspotImage:
				return this.CustomSettings.ImageSpot;
			case ContentType.HotspotInfo:
				return this.CustomSettings.InfoSpot;
			case ContentType.CustomHotspotVideo:
				return this.CustomSettings.VideoSpot;
			case ContentType.HotspotWarp:
				return this.CustomSettings.Warp;
		}
		return null;
	}

	/// <summary>
	/// Resolves a PanoElementPath to the model object it names, returning null when any step of the
	/// lookup fails. Content types without a case here also give null.
	/// </summary>
	public RemoteObject GetRemoteElement(PanoElementPath elementPath) {
		switch (elementPath.contentType) {
			case ContentType.Minimap:
				return MiniMap;
			case ContentType.Bgm:
				// An empty panoID selects a gallery-wide track. Otherwise the track is looked up
				// inside that pano's own Bgm list.
				if (elementPath.panoID.IsNullOrEmpty()) {
					return Bgm.Find(bgm => bgm.Id.Equals(elementPath.Id));
				}
				else {
					RemotePanoramic remotePanoramic = GetRemotePano(elementPath.panoID);
					if (remotePanoramic == null) {
						return null;
					}
					return remotePanoramic.Bgm.Find(bgm => bgm.Id.Equals(elementPath.Id));
				}
			// For panos and videos the pano's own id travels in elementPath.Id, not in panoID.
			case ContentType.PanoImage:
			case ContentType.PanoVideo:
				return GetRemotePano(elementPath.Id);
			// Hotspots are found in two steps: the owning pano by panoID, then the spot by Id
			// inside that pano's matching list.
			case ContentType.HotspotImage: {
					RemotePanoramic remotePanoramic = GetRemotePano(elementPath.panoID);
					if (remotePanoramic == null) {
						return null;
					}
					return remotePanoramic.MediaSpots.Find(s => s.Id.Equals(elementPath.Id));
				}
			case ContentType.HotspotVideo: {
					RemotePanoramic remotePanoramic = GetRemotePano(elementPath.panoID);
					if (remotePanoramic == null) {
						return null;
					}
					return remotePanoramic.VideoSpots.Find(s => s.Id.Equals(elementPath.Id));
				}
			case ContentType.HotspotAnimation: {
					RemotePanoramic remotePanoramic = GetRemotePano(elementPath.panoID);
					if (remotePanoramic == null) {
						return null;
					}
					return remotePanoramic.AnimationSpots.Find(s => s.Id.Equals(elementPath.Id));
				}
			case ContentType.HotspotAnimationVideo: {
					RemotePanoramic remotePanoramic = GetRemotePano(elementPath.panoID);
					if (remotePanoramic == null) {
						return null;
					}
					return remotePanoramic.AnimationVideoSpots.Find(s => s.Id.Equals(elementPath.Id));
				}
		}

		return null;
	}

	/// <summary>
	/// Returns null when no image or video pano has the given id.
	/// </summary>
	public DepthContentInfo GetDepthmapContent(string panoID) {
		RemotePanoramic remotePanoramic = GetRemotePano(panoID);
		if (remotePanoramic == null) {
			return null;
		}
		return remotePanoramic.Depthmap;
	}

	/// <summary>
	/// Overrides are matched only against Panos, not Videos; entries whose panoId matches no pano
	/// are skipped.
	/// </summary>
	public void ApplyDepthmapSettingsOverride(List<DepthmapSettingsOverrideInfo> overrideInfo) {
		foreach (var info in overrideInfo) {
			RemotePanoramic remotePanoramic = Panos.Find(p => p.Id.Equals(info.panoId));
			if (remotePanoramic != null) {
				remotePanoramic.ApplyDepthmapSettingsOverride(info.settings);
			}
		}
	}

	/// <summary>
	/// Builds the work needed to move from this gallery to newGallery without changing this object,
	/// except that CustomSettings may be created empty. Removal entries carry the full local path
	/// as their last argument, while download entries carry only the content Id next to a
	/// FileDownloadRequest. Changed content already present goes to FilesToUpdate with an "up_"
	/// local name, and CheckGalleryLocalContentAvailability promotes those files later.
	/// </summary>
	public GalleryUpdateInfo UpdateWith(RemoteGallery newGallery, string galleryParentDir) {
		var result = new GalleryUpdateInfo();
		result.NewGalleryData = newGallery;
		// Paths come from the new gallery's Id and ContentUrl: parent "/data/", Id "g1" and
		// ContentUrl "C/" give folder "/data/g1/" and URL prefix "C/g1/".
		string _dirPath = galleryParentDir + newGallery.Id + "/";
		string _url = newGallery.ContentUrl + newGallery.Id + "/";
		// A new thumbnail Id queues deletion of the old file, if there was one, and a download of
		// the new one when it is not already on disk.
		if (ThumbnailContent.Id != newGallery.ThumbnailContent.Id) {
			if (!ThumbnailContent.Id.IsNullOrEmpty()) {
				result.FilesToRemove.Add(new PanoElementPath("", ContentType.Thumbnail, MiniMap?.Id, _dirPath + ThumbnailContent.Id));
			}
			if (!newGallery.ThumbnailContent.Id.IsNullOrEmpty() && !File.Exists(_dirPath + newGallery.ThumbnailContent.Id)) {
				result.ThumbnailDownloadRequest = new FileDownloadRequest(_url + newGallery.ThumbnailContent.Id, _dirPath + newGallery.ThumbnailContent.Id, FileDownloadRequest.FileTypes.Image);
			}
		}
		else if (!newGallery.ThumbnailContent.Id.IsNullOrEmpty()) {
			// Same Id and same timestamp means unchanged, so the file is fetched only when it is
			// absent locally.
			if (string.CompareOrdinal(ThumbnailContent.Timestamp, newGallery.ThumbnailContent.Timestamp) == 0) {
				if (!File.Exists(_dirPath + newGallery.ThumbnailContent.Id)) {
					result.ThumbnailDownloadRequest = new FileDownloadRequest(_url + newGallery.ThumbnailContent.Id, _dirPath + newGallery.ThumbnailContent.Id, FileDownloadRequest.FileTypes.Image);
				}
			}
			else {
				// A changed timestamp on the same Id re-downloads straight to the final name; the
				// thumbnail, unlike the minimap and music, is not staged under "up_".
				result.ThumbnailDownloadRequest = new FileDownloadRequest(_url + newGallery.ThumbnailContent.Id, _dirPath + newGallery.ThumbnailContent.Id, FileDownloadRequest.FileTypes.Image);
			}
		}

		// Minimap follows the thumbnail rules, except that changed content with the same Id goes
		// to FilesToUpdate and is staged.
		if (MiniMap != null) {
			if (MiniMap.Content.Id != newGallery.MiniMap?.Content.Id) {
				result.FilesToRemove.Add(new PanoElementPath("", ContentType.Minimap, MiniMap.Id, _dirPath + MiniMap.Content.Id));
				if (newGallery.MiniMap != null && !File.Exists(_dirPath + newGallery.MiniMap.Content.Id)) {
					result.FilesMissing.Add(new PanoElementPath("", ContentType.Minimap, newGallery.MiniMap.Id, newGallery.MiniMap.Content.Id), new FileDownloadRequest(_url + newGallery.MiniMap.Content.Id, _dirPath + newGallery.MiniMap.Content.Id, FileDownloadRequest.FileTypes.Image));
				}
			}
			else if (string.CompareOrdinal(MiniMap.Content.Timestamp, newGallery.MiniMap.Content.Timestamp) == 0) {
				if (!File.Exists(_dirPath + newGallery.MiniMap.Content.Id)) {
					result.FilesMissing.Add(new PanoElementPath("", ContentType.Minimap, MiniMap.Id, MiniMap.Content.Id), new FileDownloadRequest(_url + newGallery.MiniMap.Content.Id, _dirPath + newGallery.MiniMap.Content.Id, FileDownloadRequest.FileTypes.Image));
				}
			}
			else {
				// Staged as "up_" plus the Id so the current file stays usable until the update is
				// promoted.
				result.FilesToUpdate.Add(new PanoElementPath("", ContentType.Minimap, MiniMap.Id, MiniMap.Content.Id), new FileDownloadRequest(_url + newGallery.MiniMap.Content.Id, _dirPath + "up_" + newGallery.MiniMap.Content.Id, FileDownloadRequest.FileTypes.Image));
			}
		}
		else if (newGallery.MiniMap != null && !File.Exists(_dirPath + newGallery.MiniMap.Content.Id)) {
			result.FilesMissing.Add(new PanoElementPath("", ContentType.Minimap, newGallery.MiniMap.Id, newGallery.MiniMap.Content.Id), new FileDownloadRequest(_url + newGallery.MiniMap.Content.Id, _dirPath + newGallery.MiniMap.Content.Id, FileDownloadRequest.FileTypes.Image));
		}

		// CompareContent splits the tracks into Removed (only in the old list), Added (only in the
		// new list) and Matched pairs of old and new, which the code reads as Item1 and Item2.
		if (newGallery.Bgm != null) {
			var bgmCollection = ContentLoaderUtils.CompareContent(this.Bgm, newGallery.Bgm);
			foreach (var removed in bgmCollection.Removed) {
				result.FilesToRemove.Add(new PanoElementPath("", ContentType.Bgm, removed.Id, _dirPath + removed.Content.Id));
			}
			foreach (var added in bgmCollection.Added) {
				// Added tracks are queued without checking whether the file already exists.
				result.FilesMissing.Add(new PanoElementPath("", ContentType.Bgm, added.Id, added.Content.Id), new FileDownloadRequest(_url + added.Content.Id, _dirPath + added.Content.Id, FileDownloadRequest.FileTypes.Audio));
			}
			foreach (var matched in bgmCollection.Matched) {
				// Same rule as the minimap: equal timestamps re-fetch only a missing file, while
				// different timestamps stage an "up_" copy.
				if (string.CompareOrdinal(matched.Item1.Content.Timestamp, matched.Item2.Content.Timestamp) == 0) {
					if (!File.Exists(_dirPath + matched.Item2.Content.Id)) {
						result.FilesMissing.Add(new PanoElementPath("", ContentType.Bgm, matched.Item2.Id, matched.Item2.Content.Id), new FileDownloadRequest(_url + matched.Item2.Content.Id, _dirPath + matched.Item2.Content.Id, FileDownloadRequest.FileTypes.Audio));
					}
				}
				else {
					result.FilesToUpdate.Add(new PanoElementPath("", ContentType.Bgm, matched.Item2.Id, matched.Item2.Content.Id), new FileDownloadRequest(_url + matched.Item2.Content.Id, _dirPath + "up_" + matched.Item2.Content.Id, FileDownloadRequest.FileTypes.Audio));
				}
			}
		}

		// Each pano works out its own file lists: all of its files for added panos, a removal list
		// for dropped ones, and a per-pano diff for matched pairs, merged into the gallery result.
		if (newGallery.Panos != null) {
			var panoCollection = ContentLoaderUtils.CompareContent(Panos, newGallery.Panos);
			foreach (RemotePanoramic added in panoCollection.Added) {
				result.AddRangeToFilesMissing(added.GetDownloadList(_dirPath, _url));
			}
			foreach (RemotePanoramic removed in panoCollection.Removed) {
				result.FilesToRemove.AddRange(removed.GetFileRemovalList(_dirPath));
			}
			foreach (var matched in panoCollection.Matched) {
				ContentUpdateInfo panoCUI = matched.Item1.UpdateWith(matched.Item2, _dirPath, _url);
				result.AddRangeToFilesMissing(panoCUI.FilesMissing);
				result.FilesToRemove.AddRange(panoCUI.FilesToRemove);
				result.AddRangeToFilesToUpdate(panoCUI.FilesToUpdate);
			}
		}
		// Videos go through the same diff as image panos, using their own list.
		if (newGallery.Videos != null) {
			var panoCollection = ContentLoaderUtils.CompareContent(Videos, newGallery.Videos);
			foreach (RemotePanoramic added in panoCollection.Added) {
				result.AddRangeToFilesMissing(added.GetDownloadList(_dirPath, _url));
			}
			foreach (RemotePanoramic removed in panoCollection.Removed) {
				result.FilesToRemove.AddRange(removed.GetFileRemovalList(_dirPath));
			}
			foreach (var matched in panoCollection.Matched) {
				ContentUpdateInfo panoCUI = matched.Item1.UpdateWith(matched.Item2, _dirPath, _url);
				result.AddRangeToFilesMissing(panoCUI.FilesMissing);
				result.FilesToRemove.AddRange(panoCUI.FilesToRemove);
				result.AddRangeToFilesToUpdate(panoCUI.FilesToUpdate);
			}
		}
		// Custom hotspot files use a different base URL: CustomSettings.ContentUrl plus the
		// current user's profile Id and this gallery's Id.
		if (newGallery.CustomSettings != null) {
			if (this.CustomSettings.IsNull()) {
				this.CustomSettings = new RemoteCustomSettings();
			}
			_url = newGallery.CustomSettings.ContentUrl;
			// Without a UserInfo instance no custom file is queued or removed, even if the custom
			// settings changed.
			if (UserInfo.HasInstance) {
				_url += UserInfo.Instance.ProfileInfo.Id + "/" + Id + "/";

				// Each of the five slots follows one pattern: download the new image if its file
				// is absent, whatever its timestamp, and remove the old file when its Id differs.
				// If the slot is now empty but was set before, only the old file is removed.
				if (newGallery.CustomSettings.Warp != null) {
					string customId = newGallery.CustomSettings.Warp?.Id;
					if (!File.Exists(_dirPath + customId)) {
						result.FilesMissing.Add(new PanoElementPath("", ContentType.HotspotWarp, customId, customId), new FileDownloadRequest(_url + customId, _dirPath + customId, FileDownloadRequest.FileTypes.Image));
					}
					if (!this.CustomSettings.Warp.IsNull()) {
						if (this.CustomSettings.Warp?.Id != customId) {
							string oldId = this.CustomSettings.Warp?.Id;
							result.FilesToRemove.Add(new PanoElementPath("", ContentType.HotspotWarp, oldId, _dirPath + oldId));
						}
					}
				}
				else if (this.CustomSettings.Warp != null) {
					string oldId = this.CustomSettings.Warp?.Id;
					result.FilesToRemove.Add(new PanoElementPath("", ContentType.HotspotWarp, oldId, _dirPath + oldId));
				}

				if (newGallery.CustomSettings.InfoSpot != null) {
					string customId = newGallery.CustomSettings.InfoSpot?.Id;
					if (!File.Exists(_dirPath + customId)) {
						result.FilesMissing.Add(new PanoElementPath("", ContentType.HotspotInfo, customId, customId), new FileDownloadRequest(_url + customId, _dirPath + customId, FileDownloadRequest.FileTypes.Image));
					}
					if (!this.CustomSettings.InfoSpot.IsNull()) {
						if (this.CustomSettings.InfoSpot?.Id != customId) {
							string oldId = this.CustomSettings.InfoSpot?.Id;
							result.FilesToRemove.Add(new PanoElementPath("", ContentType.HotspotInfo, oldId, _dirPath + oldId));
						}
					}
				}
				else if (this.CustomSettings.InfoSpot != null) {
					string oldId = this.CustomSettings.InfoSpot?.Id;
					result.FilesToRemove.Add(new PanoElementPath("", ContentType.HotspotInfo, oldId, _dirPath + oldId));
				}

				if (newGallery.CustomSettings.ImageSpot != null) {
					string customId = newGallery.CustomSettings.ImageSpot?.Id;
					if (!File.Exists(_dirPath + customId)) {
						result.FilesMissing.Add(new PanoElementPath("", ContentType.CustomHotspotImage, customId, customId), new FileDownloadRequest(_url + customId, _dirPath + customId, FileDownloadRequest.FileTypes.Image));
					}
					if (!this.CustomSettings.ImageSpot.IsNull()) {
						if (this.CustomSettings.ImageSpot?.Id != customId) {
							string oldId = this.CustomSettings.ImageSpot?.Id;
							result.FilesToRemove.Add(new PanoElementPath("", ContentType.CustomHotspotImage, oldId, _dirPath + oldId));
						}
					}
				}
				else if (this.CustomSettings.ImageSpot != null) {
					string oldId = this.CustomSettings.ImageSpot?.Id;
					result.FilesToRemove.Add(new PanoElementPath("", ContentType.CustomHotspotImage, oldId, _dirPath + oldId));
				}

				if (newGallery.CustomSettings.VideoSpot != null) {
					string customId = newGallery.CustomSettings.VideoSpot?.Id;
					if (!File.Exists(_dirPath + customId)) {
						result.FilesMissing.Add(new PanoElementPath("", ContentType.CustomHotspotVideo, customId, customId), new FileDownloadRequest(_url + customId, _dirPath + customId, FileDownloadRequest.FileTypes.Image));
					}
					if (!this.CustomSettings.VideoSpot.IsNull()) {
						if (this.CustomSettings.VideoSpot?.Id != customId) {
							string oldId = this.CustomSettings.VideoSpot?.Id;
							result.FilesToRemove.Add(new PanoElementPath("", ContentType.CustomHotspotVideo, oldId, _dirPath + oldId));
						}
					}
				}
				else if (this.CustomSettings.VideoSpot != null) {
					string oldId = this.CustomSettings.VideoSpot?.Id;
					result.FilesToRemove.Add(new PanoElementPath("", ContentType.CustomHotspotVideo, oldId, _dirPath + oldId));
				}

				if (newGallery.CustomSettings.FloorplanSpot != null) {
					string customId = newGallery.CustomSettings.FloorplanSpot?.Id;
					if (!File.Exists(_dirPath + customId)) {
						result.FilesMissing.Add(new PanoElementPath("", ContentType.HotspotFloorplan, customId, customId), new FileDownloadRequest(_url + customId, _dirPath + customId, FileDownloadRequest.FileTypes.Image));
					}
					if (!this.CustomSettings.FloorplanSpot.IsNull()) {
						if (this.CustomSettings.FloorplanSpot?.Id != customId) {
							string oldId = this.CustomSettings.FloorplanSpot?.Id;
							result.FilesToRemove.Add(new PanoElementPath("", ContentType.HotspotFloorplan, oldId, _dirPath + oldId));
						}
					}
				}
				else if (this.CustomSettings.FloorplanSpot != null) {
					string oldId = this.CustomSettings.FloorplanSpot?.Id;
					result.FilesToRemove.Add(new PanoElementPath("", ContentType.HotspotFloorplan, oldId, _dirPath + oldId));
				}
			}
		}
		// The caller applies the lists; this method itself never downloads or deletes anything.
		return result;
	}

	/// <summary>
	/// Plans a complete download of this gallery into galleryParentDir plus Id, with no check for
	/// files already on disk. Every entry goes to FilesMissing, and the thumbnail gets its own
	/// request.
	/// </summary>
	public GalleryUpdateInfo GetDownloadList(string galleryParentDir) {
		var result = new GalleryUpdateInfo();
		result.NewGalleryData = this;
		string _dirPath = galleryParentDir + Id + "/";
		string _url = ContentUrl + Id + "/";

		if (!ThumbnailContent.Id.IsNullOrEmpty()) {
			result.ThumbnailDownloadRequest = new FileDownloadRequest(_url + ThumbnailContent.Id, _dirPath + ThumbnailContent.Id, FileDownloadRequest.FileTypes.Image);
		}

		if (MiniMap != null) {
			result.FilesMissing.Add(new PanoElementPath("", ContentType.Minimap, MiniMap.Id, MiniMap.Content.Id), new FileDownloadRequest(_url + MiniMap.Content.Id, _dirPath + MiniMap.Content.Id, FileDownloadRequest.FileTypes.Image));
		}

		if (Bgm != null) {
			foreach (var bgm in Bgm) {
				result.FilesMissing.Add(new PanoElementPath("", ContentType.Bgm, bgm.Id, bgm.Content.Id), new FileDownloadRequest(_url + bgm.Content.Id, _dirPath + bgm.Content.Id, FileDownloadRequest.FileTypes.Audio));
			}
		}

		if (Panos != null) {
			foreach (var pano in Panos) {
				result.AddRangeToFilesMissing(pano.GetDownloadList(_dirPath, _url));
			}
		}
		if (Videos != null) {
			foreach (var video in Videos) {
				result.AddRangeToFilesMissing(video.GetDownloadList(_dirPath, _url));
			}
		}

		// Custom files are included only when custom settings exist and a user is present, because
		// their URL needs the profile Id.
		if (this.CustomSettings != null && UserInfo.HasInstance) {
			_url = this.CustomSettings.ContentUrl + UserInfo.Instance.ProfileInfo.Id + "/" + Id + "/";
			if (this.CustomSettings.Warp != null) {
				var custom = (ContentInfo) this.CustomSettings.Warp;
				// These requests are built without a file type argument, unlike the other
				// downloads in this method.
				result.FilesMissing.Add(new PanoElementPath("", ContentType.HotspotWarp, custom.Id, custom.Id), new FileDownloadRequest(_url + custom.Id, _dirPath + custom.Id));
			}
			if (this.CustomSettings.InfoSpot != null) {
				var custom = (ContentInfo) this.CustomSettings.InfoSpot;
				result.FilesMissing.Add(new PanoElementPath("", ContentType.HotspotInfo, custom.Id, custom.Id), new FileDownloadRequest(_url + custom.Id, _dirPath + custom.Id));
			}
			if (this.CustomSettings.ImageSpot != null) {
				var custom = (ContentInfo) this.CustomSettings.ImageSpot;
				result.FilesMissing.Add(new PanoElementPath("", ContentType.CustomHotspotImage, custom.Id, custom.Id), new FileDownloadRequest(_url + custom.Id, _dirPath + custom.Id));
			}
			if (this.CustomSettings.VideoSpot != null) {
				var custom = (ContentInfo) this.CustomSettings.VideoSpot;
				result.FilesMissing.Add(new PanoElementPath("", ContentType.CustomHotspotVideo, custom.Id, custom.Id), new FileDownloadRequest(_url + custom.Id, _dirPath + custom.Id));
			}
			if (this.CustomSettings.FloorplanSpot != null) {
				var custom = (ContentInfo) this.CustomSettings.FloorplanSpot;
				result.FilesMissing.Add(new PanoElementPath("", ContentType.HotspotFloorplan, custom.Id, custom.Id), new FileDownloadRequest(_url + custom.Id, _dirPath + custom.Id));
			}
		}
		return result;
	}

	// Returns false if pano wasn't found.
	public bool UpdateSinglePano(RemotePanoramic updatedPanoramic, bool fullUpdate) {
		// A mime of exactly "video/mp4" routes the search to Videos, and any other mime to Panos.
		// Content.Mime must not be null, because Equals is called on it.
		if (!updatedPanoramic.Content.Mime.Equals("video/mp4")) {
			foreach (RemotePanoramic remotePanoramic in Panos) {
				if (remotePanoramic.Id.Equals(updatedPanoramic.Id)) {
					// A full update swaps in the new object. Otherwise the existing pano merges in
					// the new content through UpdatePanoContent and keeps its identity.
					if (fullUpdate) {
						Panos[Panos.FindIndex(panoramic => (panoramic.Id.Equals(updatedPanoramic.Id)))] = updatedPanoramic;
					}
					else {
						Panos[Panos.FindIndex(panoramic => (panoramic.Id.Equals(updatedPanoramic.Id)))].UpdatePanoContent(updatedPanoramic);
					}
					return true;
				}
			}
		}
		else {
			foreach (RemotePanoramic remotePanoramic in Videos) {
				if (remotePanoramic.Id.Equals(updatedPanoramic.Id)) {
					if (fullUpdate) {
						Videos[Videos.FindIndex(panoramic => (panoramic.Id.Equals(updatedPanoramic.Id)))] = updatedPanoramic;
					}
					else {
						Videos[Videos.FindIndex(panoramic => (panoramic.Id.Equals(updatedPanoramic.Id)))].UpdatePanoContent(updatedPanoramic);
					}
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Applies one add, delete or update to the in-memory model, dispatching on the content type.
	/// For Add and Update, remoteObject must be of the type the case expects, or nothing happens;
	/// Delete accepts null and then falls back to elementPath.Id. The result is false on every
	/// path.
	/// </summary>
	public bool UpdateSingleElement(PanoElementPath elementPath, RemoteObject remoteObject, GalleryUpdateType updateType = GalleryUpdateType.Add) {
		switch (elementPath.contentType) {
			case ContentType.PanoImage:
			case ContentType.PanoVideo: {
					var remotePano = remoteObject as RemotePanoramic;
					if (updateType == GalleryUpdateType.Delete || remotePano != null) {

						if (updateType == GalleryUpdateType.Add) {
							(elementPath.contentType == ContentType.PanoVideo ? Videos : Panos).Add(remotePano);
						}
						else if (updateType == GalleryUpdateType.Delete) {
							// Delete searches both lists, so removal is tried from Panos first and
							// then from Videos.
							RemotePanoramic panoramic = GetRemotePano(remotePano?.Id ?? elementPath.Id);
							if (panoramic != null) {
								if (!Panos.Remove(panoramic)) {
									Videos.Remove(panoramic);
								}
							}
						}
						else if (updateType == GalleryUpdateType.Update) {
							// An Update is always a partial merge through UpdateSinglePano, and a
							// pano that is not found is ignored.
							UpdateSinglePano(remotePano, false);
						}
					}
					break;
				}
			case ContentType.Bgm: {
					var remoteBgm = remoteObject as RemoteBgm;
					if (updateType == GalleryUpdateType.Delete || remoteBgm != null) {
						// As in GetRemoteElement, an empty panoID addresses the gallery-wide list
						// and any other value addresses a pano's list.
						if (elementPath.panoID.IsNullOrEmpty()) {
							if (updateType == GalleryUpdateType.Add) {
								Bgm.Add(remoteBgm);
							}
							else if (updateType == GalleryUpdateType.Delete) {
								RemoteBgm bgm = Bgm.Find(p => p.Id.Equals(remoteBgm?.Id ?? elementPath.Id));
								if (bgm != null) {
									Bgm.Remove(bgm);
								}
							}
							else if (updateType == GalleryUpdateType.Update) {
								// Update expects the track to exist already; otherwise FindIndex
								// returns -1 and the list indexer throws
								// ArgumentOutOfRangeException.
								Bgm[Bgm.FindIndex(b => b.Id.Equals(remoteBgm.Id))] = remoteBgm;
							}
						}
						else {
							RemotePanoramic remotePanoramic = GetRemotePano(elementPath.panoID);
							if (remotePanoramic != null) {
								if (updateType == GalleryUpdateType.Add) {
									// A pano may come without a music list, so Add creates one
									// first.
									if (remotePanoramic.Bgm == null) {
										remotePanoramic.Bgm = new List<RemoteBgm>();
									}
									remotePanoramic.Bgm.Add(remoteBgm);
								}
								else if (updateType == GalleryUpdateType.Delete) {
									RemoteBgm bgm = remotePanoramic.Bgm.Find(p => p.Id.Equals(remoteBgm?.Id ?? elementPath.Id));
									if (bgm != null) {
										remotePanoramic.Bgm.Remove(bgm);
									}
								}
								else if (updateType == GalleryUpdateType.Update) {
									remotePanoramic.Bgm[remotePanoramic.Bgm.FindIndex(b => b.Id.Equals(remoteBgm.Id))] = remoteBgm;
								}
							}
						}
					}
					break;
				}
			case ContentType.Minimap: {
					var remoteMinimap = remoteObject as RemoteMiniMap;
					// Add and Update both simply replace the minimap, and Delete clears it.
					if (updateType == GalleryUpdateType.Delete || remoteMinimap != null) {
						if (updateType == GalleryUpdateType.Add) {
							this.MiniMap = remoteMinimap;
						}
						else if (updateType == GalleryUpdateType.Delete) {
							this.MiniMap = null;
						}
						else if (updateType == GalleryUpdateType.Update) {
							this.MiniMap = remoteMinimap;
						}
					}
					break;
				}
			case ContentType.HotspotAnimation: {
					var remoteAnimationSpot = remoteObject as AnimationSpotDTO;
					if (updateType == GalleryUpdateType.Delete || remoteAnimationSpot != null) {
						// Hotspot changes need a non-empty panoID and an existing pano; otherwise
						// they are dropped without notice. The owning pano applies the change
						// itself.
						if (!elementPath.panoID.IsNullOrEmpty()) {
							RemotePanoramic remotePanoramic = GetRemotePano(elementPath.panoID);
							if (remotePanoramic != null) {
								remotePanoramic.UpdateAnimationSpot(remoteAnimationSpot, updateType);
							}
						}
					}
					break;
				}
			case ContentType.HotspotImage: {
					var remoteImageSpot = remoteObject as RemoteMediaSpot;
					if (updateType == GalleryUpdateType.Delete || remoteImageSpot != null) {
						if (!elementPath.panoID.IsNullOrEmpty()) {
							RemotePanoramic remotePanoramic = GetRemotePano(elementPath.panoID);
							if (remotePanoramic != null) {
								remotePanoramic.UpdateImageSpot(remoteImageSpot, updateType);
							}
						}
					}
					break;
				}
			case ContentType.HotspotVideo: {
					var remoteVideoSpot = remoteObject as VideoSpotDTO;
					if (updateType == GalleryUpdateType.Delete || remoteVideoSpot != null) {
						if (!elementPath.panoID.IsNullOrEmpty()) {
							RemotePanoramic remotePanoramic = GetRemotePano(elementPath.panoID);
							if (remotePanoramic != null) {
								remotePanoramic.UpdateVideoSpot(remoteVideoSpot, updateType);
							}
						}
					}
					break;
				}
			case ContentType.HotspotAnimationVideo: {
					var remoteAPIVSpot = remoteObject as AnimationVideoSpotDTO;
					if (updateType == GalleryUpdateType.Delete || remoteAPIVSpot != null) {
						if (!elementPath.panoID.IsNullOrEmpty()) {
							RemotePanoramic remotePanoramic = GetRemotePano(elementPath.panoID);
							if (remotePanoramic != null) {
								remotePanoramic.UpdateAnimationVideoSpot(remoteAPIVSpot, updateType);
							}
						}
					}
					break;
				}

		}
		return false;
	}

	/// <summary>
	/// Sets one custom hotspot slot to contentInfo, creating CustomSettings if needed. updateType
	/// is not read, so a delete is done by passing null; other content types change nothing except
	/// the possible new CustomSettings. The result is always false.
	/// </summary>
	public bool UpdateSingleCustomElement(PanoElementPath elementPath, ContentInfo? contentInfo, GalleryUpdateType updateType = GalleryUpdateType.Add) {
		if (this.CustomSettings.IsNull()) {
			this.CustomSettings = new RemoteCustomSettings();
		}
		switch (elementPath.contentType) {
			case ContentType.HotspotWarp:
				this.CustomSettings.Warp = contentInfo;
				break;
			case ContentType.HotspotInfo:
				this.CustomSettings.InfoSpot = contentInfo;
				break;
			case ContentType.CustomHotspotImage:
				this.CustomSettings.ImageSpot = contentInfo;
				break;
			case ContentType.CustomHotspotVideo:
				this.CustomSettings.VideoSpot = contentInfo;
				break;
			case ContentType.HotspotFloorplan:
				this.CustomSettings.FloorplanSpot = contentInfo;
				break;
		}
		return false;
	}

	/// <summary>
	/// Null depth data is accepted only for Delete; a non-delete call without data returns before
	/// any lookup. The pano must be found by panoID, otherwise the call does nothing.
	/// </summary>
	public void UpdateDepthmap(PanoElementPath elementPath, DepthContentInfo depthContentInfo, GalleryUpdateType updateType = GalleryUpdateType.Add) {
		if (updateType != GalleryUpdateType.Delete && depthContentInfo == null) {
			return;
		}

		if (!elementPath.panoID.IsNullOrEmpty()) {
			RemotePanoramic remotePanoramic = GetRemotePano(elementPath.panoID);
			if (!remotePanoramic.IsNull()) {
				remotePanoramic.UpdateDepthMap(depthContentInfo, updateType);
			}
		}
	}

	/// <summary>
	/// Image panos take precedence over videos when both share an id; returns null when neither
	/// list has it.
	/// </summary>
	public RemotePanoramic GetRemotePano(string id) {
		RemotePanoramic remotePanoramic = null;
		remotePanoramic = Panos.Find(panoramic => (panoramic.Id.Equals(id)));
		if (remotePanoramic == null) {
			remotePanoramic = Videos.Find(panoramic => (panoramic.Id.Equals(id)));
		}
		return remotePanoramic;
	}

	/// <summary>
	/// Returns TRUE if all needed files for proper gallery load are present locally, FALSE if some files are missing
	/// </summary>
	public bool CheckGalleryLocalContentAvailability(string galleryParentDir, bool usePendingUpdateFiles = false, bool cleanUpUnusedFiles = false) {
		// Collects the full path of every file the gallery uses, returning false at the first
		// required file that is missing. Promotions of staged files done before that point stay in
		// place.
		List<string> filesToKeep = new List<string>();

		var _dirPath = galleryParentDir + Id + "/";

		// Reset on each call, before any early return.
		FilesMissingOnStart = new Dictionary<PanoElementPath, FileDownloadRequest>();
		if (!ThumbnailContent.Id.IsNullOrEmpty()) {
			// When usePendingUpdateFiles is set, a staged "up_" file replaces the live one before
			// the existence check, so the check sees the updated content.
			if (usePendingUpdateFiles && File.Exists(_dirPath + "up_" + ThumbnailContent.Id)) {
				ReplaceFile(_dirPath + ThumbnailContent.Id, _dirPath + "up_" + ThumbnailContent.Id);
			}
			if (!File.Exists(_dirPath + ThumbnailContent.Id)) {
				return false;
			}
			else {
				filesToKeep.Add(_dirPath + ThumbnailContent.Id);
			}
		}

		if (MiniMap != null) {
			if (usePendingUpdateFiles && File.Exists(_dirPath + "up_" + MiniMap.Content.Id)) {
				ReplaceFile(_dirPath + MiniMap.Content.Id, _dirPath + "up_" + MiniMap.Content.Id);
			}
			if (!File.Exists(_dirPath + MiniMap.Content.Id)) {
				return false;
			}
			else {
				filesToKeep.Add(_dirPath + MiniMap.Content.Id);
			}
		}

		if (Bgm != null) {
			foreach (var bgm in Bgm) {
				if (usePendingUpdateFiles && File.Exists(_dirPath + "up_" + bgm.Content.Id)) {
					ReplaceFile(_dirPath + bgm.Content.Id, _dirPath + "up_" + bgm.Content.Id);
				}
				if (!File.Exists(_dirPath + bgm.Content.Id)) {
					return false;
				}
				else {
					filesToKeep.Add(_dirPath + bgm.Content.Id);
				}
			}
		}

		List<string> fileList;
		if (Panos != null) {
			foreach (RemotePanoramic pano in Panos) {
				// Each pano checks and promotes its own files and reports through fileList the
				// paths to keep.
				if (!pano.CheckPanoLocalContentAvailability(_dirPath, usePendingUpdateFiles, out fileList)) {
					return false;
				}
				else {
					filesToKeep.AddRange(fileList);
				}
			}
		}
		if (Videos != null) {
			foreach (RemotePanoramic pano in Videos) {
				if (!pano.CheckPanoLocalContentAvailability(_dirPath, usePendingUpdateFiles, out fileList)) {
					return false;
				}
				else {
					filesToKeep.AddRange(fileList);
				}
			}
		}

		if (this.CustomSettings != null) {
			if (!this.CustomSettings.Warp.IsNull()) {
				var custom = (ContentInfo) this.CustomSettings.Warp;
				if (usePendingUpdateFiles && File.Exists(_dirPath + "up_" + custom.Id)) {
					ReplaceFile(_dirPath + custom.Id, _dirPath + "up_" + custom.Id);
				}
				if (!File.Exists(_dirPath + custom.Id)) {
					return false;
				}
				else {
					filesToKeep.Add(_dirPath + custom.Id);
				}
			}
			if (!this.CustomSettings.InfoSpot.IsNull()) {
				var custom = (ContentInfo) this.CustomSettings.InfoSpot;
				if (usePendingUpdateFiles && File.Exists(_dirPath + "up_" + custom.Id)) {
					ReplaceFile(_dirPath + custom.Id, _dirPath + "up_" + custom.Id);
				}
				if (!File.Exists(_dirPath + custom.Id)) {
					return false;
				}
				else {
					filesToKeep.Add(_dirPath + custom.Id);
				}
			}
			if (!this.CustomSettings.ImageSpot.IsNull()) {
				var custom = (ContentInfo) this.CustomSettings.ImageSpot;
				if (usePendingUpdateFiles && File.Exists(_dirPath + "up_" + custom.Id)) {
					ReplaceFile(_dirPath + custom.Id, _dirPath + "up_" + custom.Id);
				}
				if (!File.Exists(_dirPath + custom.Id)) {
					return false;
				}
				else {
					filesToKeep.Add(_dirPath + custom.Id);
				}
			}
			if (!this.CustomSettings.VideoSpot.IsNull()) {
				var custom = (ContentInfo) this.CustomSettings.VideoSpot;
				if (usePendingUpdateFiles && File.Exists(_dirPath + "up_" + custom.Id)) {
					ReplaceFile(_dirPath + custom.Id, _dirPath + "up_" + custom.Id);
				}
				if (!File.Exists(_dirPath + custom.Id)) {
					return false;
				}
				else {
					filesToKeep.Add(_dirPath + custom.Id);
				}
			}
			if (!this.CustomSettings.FloorplanSpot.IsNull()) {
				var custom = (ContentInfo) this.CustomSettings.FloorplanSpot;
				if (usePendingUpdateFiles && File.Exists(_dirPath + "up_" + custom.Id)) {
					ReplaceFile(_dirPath + custom.Id, _dirPath + "up_" + custom.Id);
				}
				if (!File.Exists(_dirPath + custom.Id)) {
					return false;
				}
				else {
					filesToKeep.Add(_dirPath + custom.Id);
				}
			}
			// Landing pano, watermark, logo and splash screen are optional: a missing file does
			// not fail the check, but a present one is kept during cleanup.
			if (!this.CustomSettings.LandingPano.IsNull()) {
				var custom = (ContentInfo) this.CustomSettings.LandingPano;
				if (usePendingUpdateFiles && File.Exists(_dirPath + "up_" + custom.Id)) {
					ReplaceFile(_dirPath + custom.Id, _dirPath + "up_" + custom.Id);
				}
				if (File.Exists(_dirPath + custom.Id)) {
					filesToKeep.Add(_dirPath + custom.Id);
				}
			}
			if (!this.CustomSettings.Watermark.IsNull()) {
				var custom = (ContentInfo) this.CustomSettings.Watermark;
				if (usePendingUpdateFiles && File.Exists(_dirPath + "up_" + custom.Id)) {
					ReplaceFile(_dirPath + custom.Id, _dirPath + "up_" + custom.Id);
				}
				if (File.Exists(_dirPath + custom.Id)) {
					filesToKeep.Add(_dirPath + custom.Id);
				}
			}
			if (!this.CustomSettings.Logo.IsNull()) {
				var custom = (ContentInfo) this.CustomSettings.Logo;

				if (usePendingUpdateFiles && File.Exists(_dirPath + "up_" + custom.Id)) {
					ReplaceFile(_dirPath + custom.Id, _dirPath + "up_" + custom.Id);
				}
				if (File.Exists(_dirPath + custom.Id)) {
					filesToKeep.Add(_dirPath + custom.Id);
				}
			}
			if (!this.CustomSettings.SplashScreen.IsNull()) {
				var custom = (ContentInfo) this.CustomSettings.SplashScreen;

				if (usePendingUpdateFiles && File.Exists(_dirPath + "up_" + custom.Id)) {
					ReplaceFile(_dirPath + custom.Id, _dirPath + "up_" + custom.Id);
				}
				if (File.Exists(_dirPath + custom.Id)) {
					filesToKeep.Add(_dirPath + custom.Id);
				}
			}
		}

		//Clean up unused files
		if (cleanUpUnusedFiles) {
			// Cleanup runs only after every required file was found, because a missing one returns
			// earlier. Matching is by exact string, and the kept paths use the same form, _dirPath
			// plus the file name, that this listing returns for a folder path ending in "/".
			foreach (var filePath in Directory.GetFiles(_dirPath).ToList()) {
				if (!filesToKeep.Contains(filePath)) {
					try {
						// A file that cannot be deleted is left in place and the loop continues.
						File.Delete(filePath);
					}
					catch (Exception) {
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Copies the splash-related custom content into a new object tagged with this gallery's Id.
	/// SplashScreenPortrait is always null here, and the result is null when there are no custom
	/// settings.
	/// </summary>
	public RemoteSplashCustomContentInfo GetSplashInfo() {
		if (this.CustomSettings.IsNull()) {
			return null;
		}
		return new RemoteSplashCustomContentInfo {
			Logo = this.CustomSettings.Logo,
			Watermark = this.CustomSettings.Watermark,
			LandingPano = this.CustomSettings.LandingPano,
			SplashScreen = this.CustomSettings.SplashScreen,
			SplashScreenPortrait = null,
			tourId = Id,
			Timestamp = this.CustomSettings.Timestamp,
			ContentUrl = this.CustomSettings.ContentUrl
		};
	}

	/// <summary>
	/// Moves newFile onto oldFile's name, deleting any existing oldFile first, and returns false on
	/// any exception. Callers in this class ignore the result and rely on the File.Exists check
	/// that follows.
	/// </summary>
	bool ReplaceFile(string oldFile, string newFile) {
		try {
			if (File.Exists(oldFile)) {
				File.Delete(oldFile);
			}
			// If the move fails after the delete, the original is gone and only the staged file
			// remains.
			File.Move(newFile, oldFile);
			return true;
		}
		catch (Exception) {
			return false;
		}
	}
}
