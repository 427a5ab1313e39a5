/*
 * Describes one panorama as serialized with Newtonsoft.Json and works out the local files it
 * needs: the main image or mp4 video, an optional depth map, background audio and several kinds of
 * spots. Before a planning method builds any paths, HasLocalFileNames confirms that every id can
 * be appended to a content directory as a plain file name. GetDownloadList plans a fresh download
 * of everything, and GetFileRemovalList plans the matching deletions. UpdateWith compares this
 * instance with a newer copy and sorts the results into removals, missing files and updated files,
 * staging changed main content under an "up_" prefix. CheckPanoLocalContentAvailability later
 * swaps staged files into place and confirms each file exists, while the Update* methods edit the
 * depth map and spot lists in place for incremental gallery changes.
 */
using System;
using System.Collections.Generic;
using JaltaTec;
using JaltaTec.Extensions;
using JaltaTec.Pano;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class RemotePanoramic : RemoteObject
{
    public string ThumbnailId;
    public string ThumbnailTimestamp;
    /// <summary>
    /// Left out of serialized JSON while null; a Size missing from the JSON stays null after
    /// deserialization.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public double? Size;
    /// <summary>
    /// Backing store shared by LandingAngle, which faces JSON, and PanoLandingAngle, which faces
    /// code; it stays 0 when no angle arrives.
    /// </summary>
    private float _landingAngle = 0;
    /// <summary>
    /// Kept as a raw string, so a name PanoType doesn't know still deserializes; the PanoType
    /// property parses it case-insensitively.
    /// </summary>
    public string Type;
    public ContentInfo Content;
    /// <summary>
    /// Left out of JSON while null. When present, it turns a standard spherical type into its
    /// depthmap variant in PanoType and adds a depth map file to the download and removal lists.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public DepthContentInfo Depthmap;
    
    /// <summary>
    /// Not written to JSON directly; it travels through the private FadeStyleString property under
    /// the name FadeStyle.
    /// </summary>
    [JsonIgnore] public FadeStyle PanoFadeStyle;
    
    /// <summary>
    /// Enum.Parse here is case-sensitive and throws for a name FadeStyle does not define, so such a
    /// value makes deserializing the whole object fail. The getter never returns null, so
    /// DefaultValueHandling.Ignore never drops the value.
    /// </summary>
    [JsonProperty("FadeStyle", DefaultValueHandling = DefaultValueHandling.Ignore)]
    string FadeStyleString
    {
        get { return PanoFadeStyle.ToString(); }
        set { PanoFadeStyle = (FadeStyle) Enum.Parse(typeof(FadeStyle), value); }
    }

    /// <summary>
    /// Serialized through the VideoSpots property; UpdateVideoSpot creates the list on the first
    /// Add.
    /// </summary>
    private List<VideoSpotDTO> _videoSpotDtos;

    public List<VideoSpotDTO> VideoSpots
    {
        get { return _videoSpotDtos; }
        set { _videoSpotDtos = value; }
    }

    /// <summary>
    /// Each list below stays null when absent from JSON, and the file-list methods below test each
    /// list for null before looping over it.
    /// </summary>
    public List<RemoteBgm> Bgm;
    public List<RemoteWarp> Warps;
    public List<RemoteInfoSpot> InfoSpots;

    public List<RemoteMediaSpot> MediaSpots;

    public List<AnimationSpotDTO> AnimationSpots;
    
    /// <summary>
    /// BoundingBoxes and the three transparent spot lists are carried through JSON only; none of
    /// the file or update methods here reads them.
    /// </summary>
    public List<BoundingBox> BoundingBoxes;

    public List<AnimationVideoSpotDTO> AnimationVideoSpots;

    public List<TransparentSpot> TransparentSpots;

    public List<DepthmapTransparentSpot> DepthmapTransparentSpots;

    public List<TransparentPublicSpot> TransparentPublicSpots;

    /// <summary>
    /// True for any Mime other than jpg, jpeg or png, compared case-insensitively, so an mp4 video
    /// panorama also reports true. Throws if Content or its Mime is null.
    /// </summary>
    public bool IsInvalid
    {
        get
        {
            return !(Content.Mime.Equals("image/jpg", System.StringComparison.InvariantCultureIgnoreCase)
                     || Content.Mime.Equals("image/jpeg", System.StringComparison.InvariantCultureIgnoreCase)
                     || Content.Mime.Equals("image/png", System.StringComparison.InvariantCultureIgnoreCase));
        }
    }

    /// <summary>
    /// ContentId and Timestamp forward to Content and throw while Content is null; as public
    /// properties without JsonIgnore, they are also read and written by Newtonsoft.Json.
    /// </summary>
    public string ContentId
    {
        get { return Content.Id; }
        set { Content.Id = value; }
    }

    public string Timestamp
    {
        get { return Content.Timestamp; }
        set { Content.Timestamp = value; }
    }

    /// <summary>
    /// Enum.TryParse ignores case. A null or unknown Type leaves type at the enum default, which is
    /// reported as SphericalMonoStandard. Example: Type "sphericalStereoStandard" with a Depthmap
    /// returns SphericalStereoDepthmap; the same Type without one returns SphericalStereoStandard.
    /// </summary>
    [JsonIgnore]
    public PanoType PanoType
    {
        get
        {
            Enum.TryParse(Type, true, out PanoType type);
            if (type == PanoType.SphericalMonoStandard && Depthmap != null)
            {
                return PanoType.SphericalMonoDepthmap;
            }
            if (type == PanoType.SphericalStereoStandard && Depthmap != null)
            {
                return PanoType.SphericalStereoDepthmap;
            }
            return type == default(PanoType) ? PanoType.SphericalMonoStandard : type;
        }
    }

    /// <summary>
    /// Set to true by the LandingAngle setter when the JSON carries a number. It stays false when
    /// the key is absent or null, because NullValueHandling.Ignore skips null values when reading.
    /// PanoLandingAngle never changes it.
    /// </summary>
    public bool IsAngleSet;

    /// <summary>
    /// Private, JSON-only view of _landingAngle. The getter never returns null, so the angle is
    /// always written, as 0 when unset.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    double? LandingAngle
    {
        get
        {
            return _landingAngle;
        }
        set
        {
            IsAngleSet = value.HasValue;
            _landingAngle = (float)(value ?? 0);
        }
    }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] 
    public VideoPanoSettings Settings;

    /// <summary>
    /// Code-facing float access to the same angle; unlike LandingAngle, its setter leaves
    /// IsAngleSet unchanged.
    /// </summary>
    [JsonIgnore]
    public float PanoLandingAngle
    {
        get
        {
            return _landingAngle;
        }
        set
        {
            _landingAngle = value;
        }
    }

    /// <summary>
    /// string.Format prints null arguments such as Size or ThumbnailId as empty text.
    /// </summary>
    public override string ToString()
    {
        return string.Format("Id: {0} Name: {1} Type: {2} Size: {3} ContentId: {4} ThumbId: {5}", Id, Name, Type, Size,
            ContentId, ThumbnailId);
    }

    /// <summary>
    /// Adds this panorama's content ids to a gallery-wide map from key to timestamp. It returns the
    /// dictionary it was given, changed in place, or a new one when that argument is null. Example:
    /// galleryId "g1" and Content.Id "p1" with timestamp "t7" give the entry "g1/p1" -&gt; "t7".
    /// The indexer overwrites, so an id shared by several entries keeps the last timestamp written.
    /// </summary>
    public Dictionary<string, string> AppendFlatContentList(Dictionary<string, string> currentContentList, string galleryId)
    {
        var flatContentList = currentContentList ?? new Dictionary<string, string>();
               
        // When galleryId.IsNullOrEmpty() holds, the keys are bare ids with no prefix.
        string locationResolvedGalleryId = galleryId.IsNullOrEmpty() ? "" : galleryId + "/";
        flatContentList[locationResolvedGalleryId + Content.Id] = Content.Timestamp;

        if (Bgm != null)
        {
            foreach (var bgm in Bgm)
            {
                flatContentList[locationResolvedGalleryId + bgm.ContentId] = bgm.Timestamp;
            }
        }


        if (MediaSpots != null)
        {
            foreach (var mediaSpot in MediaSpots)
            {
                flatContentList[locationResolvedGalleryId + mediaSpot.Content.Id] = mediaSpot.Content.Timestamp;
            }
        }

        // Animation spots and video spots are listed by spot id with a null timestamp, not by
        // their content ids.
        if (AnimationSpots != null)
        {
            foreach (var animationSpot in AnimationSpots)
            {
                flatContentList[locationResolvedGalleryId + animationSpot.Id] = null;
            }
        }

        if (VideoSpots != null)
        {
            foreach (var videoSpot in VideoSpots)
            {
                flatContentList[locationResolvedGalleryId + videoSpot.Id] = null;
            }
        }

        // Unlike plain video spots, animation video spots contribute their video id and its
        // timestamp.
        if (AnimationVideoSpots != null)
        {
            foreach (var animationVideoSpot in AnimationVideoSpots)
            {
                flatContentList[locationResolvedGalleryId + animationVideoSpot.Video.Id] = animationVideoSpot.Video.Timestamp;
            }
        }

        return flatContentList;
    }
    
    /// <summary>
    /// The same map for this panorama alone, built in a new dictionary.
    /// </summary>
    public Dictionary<string, string> GetFlatContentList(string galleryId)
    {
        return AppendFlatContentList(null, galleryId);
    }

    /// <summary>
    /// Compares this instance with newPanoramic and returns three lists: files to delete
    /// (FilesToRemove), files to fetch because they are absent (FilesMissing), and files to fetch
    /// because their timestamp changed (FilesToUpdate). Nothing is downloaded or deleted here; the
    /// only disk access is File.Exists. Paths are built by plain concatenation, so contentDir and
    /// contentUrl must end with a separator.
    /// </summary>
    public ContentUpdateInfo UpdateWith(
        RemotePanoramic newPanoramic,
        string contentDir,
        string contentUrl)
    {
        // Every id is appended to contentDir below, so both panoramas are refused up front if any
        // id contains a slash or backslash, or is "." or "..".
        if (!HasLocalFileNames() || !newPanoramic.HasLocalFileNames())
        {
            throw new ArgumentException("Panoramic content ids must be plain file names.", "newPanoramic");
        }

        var contentUpdateInfo = new ContentUpdateInfo();

        // Starts as the live path of the new content. Later branches reassign this variable, and
        // the animation requests further down pass whatever value it holds last.
        string contentFilePath = contentDir + newPanoramic.Content.Id;

        // The old Content's Mime chooses between the video and image layouts; mp4 files carry a
        // ".mp4" suffix on disk, while images are stored under the bare id.
        if (Content.Mime == "video/mp4")
        {
            contentFilePath += ".mp4";

            // Three cases follow. A changed id schedules the old file for removal and fetches the
            // new one if it isn't already there. The same id with an ordinally equal timestamp
            // only re-fetches a file that has gone missing. The same id with a different timestamp
            // downloads into an "up_" copy, which CheckPanoLocalContentAvailability later moves
            // over the live file.
            if (Content.Id != newPanoramic.Content.Id)
            {
                // FilesToRemove entries carry the old file's full path. FilesMissing and
                // FilesToUpdate entries pair an element key holding a bare id with a request
                // holding the URL and the destination.
                contentUpdateInfo.FilesToRemove.Add(new PanoElementPath(Id, ContentType.Video, 
                    Id, contentDir + Content.Id + ".mp4"));

                if (!System.IO.File.Exists(contentFilePath))
                {
                    contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.Video, Id, newPanoramic.Content.Id),
                        new FileDownloadRequest(contentUrl + newPanoramic.Content.Id, contentFilePath,
                            FileDownloadRequest.FileTypes.Video));
                }
            }
            else if (string.CompareOrdinal(Content.Timestamp, newPanoramic.Content.Timestamp) == 0)
            {
                if (!System.IO.File.Exists(contentFilePath))
                {
                    contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.Video, Id, Content.Id),
                        new FileDownloadRequest(contentUrl + newPanoramic.Content.Id, contentFilePath,
                            FileDownloadRequest.FileTypes.Video));
                }
            }
            else
            {
                // Example: contentDir "/g/" and id "abc" give "/g/up_abc.mp4", and "/g/abc.mp4"
                // stays in use until the swap.
                contentFilePath = contentDir + "up_" + newPanoramic.Content.Id + ".mp4";

                contentUpdateInfo.FilesToUpdate.Add(new PanoElementPath(Id, ContentType.Video, Id, Content.Id),
                    new FileDownloadRequest(contentUrl + newPanoramic.Content.Id, contentFilePath,
                        FileDownloadRequest.FileTypes.Video));
            }
        }
        else
        {
            // Images follow the same three cases, and their requests also pass the maximum texture
            // size ImageScaler reports for this panorama's PanoType.
            if (Content.Id != newPanoramic.Content.Id)
            {
                contentUpdateInfo.FilesToRemove.Add(new PanoElementPath(Id, ContentType.SphereResource,
                    Id, contentDir + Content.Id));

                if (!System.IO.File.Exists(contentFilePath))
                {
                    contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.SphereResource, Id, Content.Id),
                        new FileDownloadRequest(contentUrl + newPanoramic.Content.Id, contentFilePath,
                            FileDownloadRequest.FileTypes.Image, "",
                            ImageScaler.GetMaxTextureSizeForPanoType(PanoType)));
                }
            }
            else if (string.CompareOrdinal(Content.Timestamp, newPanoramic.Content.Timestamp) == 0)
            {
                if (!System.IO.File.Exists(contentFilePath))
                {
                    contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.SphereResource, Id, Content.Id),
                        new FileDownloadRequest(contentUrl + Content.Id, contentFilePath,
                            FileDownloadRequest.FileTypes.Image, "",
                            ImageScaler.GetMaxTextureSizeForPanoType(PanoType)));
                }
            }
            else
            {
                // Example: contentDir "/g/" and id "abc" stage the new image at "/g/up_abc".
                contentFilePath = contentDir + "up_" + newPanoramic.Content.Id;
                
                contentUpdateInfo.FilesToUpdate.Add(
                    new PanoElementPath(Id, ContentType.SphereResource, Id, Content.Id),
                    new FileDownloadRequest(contentUrl + Content.Id, contentFilePath,
                        FileDownloadRequest.FileTypes.Image, "",
                        ImageScaler.GetMaxTextureSizeForPanoType(PanoType)));
            }
        }

        // The depth map is handled only when the new panorama has one and its type resolves to a
        // depthmap variant. A depth map that newPanoramic no longer has is not scheduled for
        // removal here.
        if (newPanoramic.Depthmap != null)
        {
            if (newPanoramic.PanoType == PanoType.SphericalMonoDepthmap ||
                newPanoramic.PanoType == PanoType.SphericalStereoDepthmap)
            {
                string depthMapId = newPanoramic.Depthmap.Content.Id;
                contentFilePath = contentDir + depthMapId;

                // The file is fetched from its id plus "-stereo" but saved under the bare id,
                // which is the name GetFileRemovalList and CheckPanoLocalContentAvailability look
                // for.
                var request = new FileDownloadRequest(contentUrl + depthMapId + "-stereo", contentFilePath,
                    FileDownloadRequest.FileTypes.Image, "",
                    ImageScaler.GetMaxTextureSizeForPanoType(PanoType));
                // An old panorama without a depth map falls into the second case, so a newly added
                // depth map is fetched only when its file is absent. A changed timestamp puts the
                // request under FilesToUpdate with the live path, not an "up_" copy.
                if (Depthmap != null && Depthmap.Content.Id != newPanoramic.Depthmap.Content.Id)
                {
                    contentUpdateInfo.FilesToRemove.Add(new PanoElementPath(Id, ContentType.Depthmap,
                        Id, contentDir + Depthmap.Content.Id));
                    if (!System.IO.File.Exists(contentFilePath))
                    {
                        contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.Depthmap, Id, depthMapId),
                           request);
                    }

                }
                else if (Depthmap == null ||
                         string.CompareOrdinal(Depthmap.Content.Timestamp, newPanoramic.Depthmap.Content.Timestamp) ==
                         0)
                {
                    if (!System.IO.File.Exists(contentFilePath))
                    {
                        contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.Depthmap, Id, depthMapId),
                           request);
                    }
                }
                else
                {
                    contentUpdateInfo.FilesToUpdate.Add(new PanoElementPath(Id, ContentType.Depthmap, Id, depthMapId),
                       request);
                }
            }
        }

        // CompareContent splits the old and new lists. As the results are used below, Removed
        // entries are deleted and Added entries are fetched. Matched pairs (Item1 old, Item2 new)
        // are fetched again when their timestamps differ ordinally or their file is gone. Audio
        // updates write straight to the live path.
        if (newPanoramic.Bgm != null)
        {
            var bgmResult = ContentLoaderUtils.CompareContent(Bgm, newPanoramic.Bgm);

            foreach (var element in bgmResult.Removed)
            {
                contentUpdateInfo.FilesToRemove.Add(new PanoElementPath(Id, ContentType.Audio, element.Id, contentDir + element.Content.Id));
            }

            foreach (var element in bgmResult.Added)
            {
                contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.Audio, element.Id, element.Content.Id),
                    new FileDownloadRequest(contentUrl + element.Content.Id, contentDir + element.Content.Id, FileDownloadRequest.FileTypes.Audio));
            }

            foreach (var element in bgmResult.Matched)
            {
                if (string.CompareOrdinal(element.Item1.Content.Timestamp, element.Item2.Content.Timestamp) == 0)
                {
                    if (!System.IO.File.Exists(contentDir + element.Item2.Content.Id))
                    {
                        contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.Audio, element.Item2.Id, element.Item2.Content.Id),
                            new FileDownloadRequest(contentUrl + element.Item2.Content.Id, contentDir + element.Item2.Content.Id, FileDownloadRequest.FileTypes.Audio));
                    }
                }
                else
                {
                    contentUpdateInfo.FilesToUpdate.Add(new PanoElementPath(Id, ContentType.Audio, element.Item2.Id, element.Item2.Content.Id),
                        new FileDownloadRequest(contentUrl + element.Item2.Content.Id, contentDir + element.Item2.Content.Id, FileDownloadRequest.FileTypes.Audio));
                }
                
            }
        }
                
        // Media spots go through the same comparison; their requests give only the URL and path,
        // leaving the remaining FileDownloadRequest arguments at their defaults.
        if (newPanoramic.MediaSpots != null)
        {
            var spotResult = ContentLoaderUtils.CompareContent(MediaSpots, newPanoramic.MediaSpots);
            
            foreach (var element in spotResult.Removed)
            {
                contentUpdateInfo.FilesToRemove.Add(new PanoElementPath(Id, ContentType.ImageSpotTexture, element.Id, contentDir + element.Content.Id));
            }

            foreach (var element in spotResult.Added)
            {
                contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.ImageSpotTexture, element.Id, element.Content.Id),
                    new FileDownloadRequest(contentUrl + element.Content.Id, contentDir + element.Content.Id));
            }

            foreach (var element in spotResult.Matched)
            {
                if (string.CompareOrdinal(element.Item1.Content.Timestamp, element.Item2.Content.Timestamp) == 0)
                {
                    if (!System.IO.File.Exists(contentDir + element.Item2.Content.Id))
                    {
                        contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.ImageSpotTexture, element.Item2.Id, element.Item2.Content.Id),
                            new FileDownloadRequest(contentUrl + element.Item2.Content.Id, contentDir + element.Item2.Content.Id));
                    }
                }
                else
                {
                    contentUpdateInfo.FilesToUpdate.Add(new PanoElementPath(Id, ContentType.ImageSpotTexture, element.Item2.Id, element.Item2.Content.Id),
                        new FileDownloadRequest(contentUrl + element.Item2.Content.Id, contentDir + element.Item2.Content.Id));
                }
            }
        }

        // Each animation spot keeps its frames in a subdirectory named after the spot id, with two
        // textures per frame, one for each eye. Removed spots delete every frame texture, and
        // added spots fetch every frame.
        if (newPanoramic.AnimationSpots != null)
        {
            var animationResult = ContentLoaderUtils.CompareContent(AnimationSpots, newPanoramic.AnimationSpots);
            
            foreach (var element in animationResult.Removed)
            {
                string animDirectoryPath = contentDir + element.Id + "/";
                foreach (var frame in element.Frames)
                {
                    contentUpdateInfo.FilesToRemove.Add(new PanoElementPath(Id, ContentType.AnimationTexture, element.Id, animDirectoryPath + frame.LeftEyeTexture.Id));
                    contentUpdateInfo.FilesToRemove.Add(new PanoElementPath(Id, ContentType.AnimationTexture, element.Id, animDirectoryPath + frame.RightEyeTexture.Id));
                }
            }

            foreach (var animation in animationResult.Added)
            {
                string animUrl = contentUrl + animation.Id + "/";
                string animDestPath = contentDir + animation.Id + "/";
                foreach (var frame in animation.Frames)
                {
                    contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.AnimationTexture, animation.Id, frame.LeftEyeTexture.Id),
                        new FileDownloadRequest(animUrl + frame.LeftEyeTexture.Id, animDestPath + frame.LeftEyeTexture.Id, FileDownloadRequest.FileTypes.Image, contentFilePath, 4096));
                    contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.AnimationTexture, animation.Id, frame.RightEyeTexture.Id),
                        new FileDownloadRequest(animUrl + frame.RightEyeTexture.Id, animDestPath + frame.RightEyeTexture.Id, FileDownloadRequest.FileTypes.Image, contentFilePath, 4096));
                }
            }

            // Matched animations are not compared by timestamp; a frame texture is fetched only
            // when its file is absent.
            foreach (var element in animationResult.Matched)
            {
                string animUrl = contentUrl + element.Item2.Id + "/";
                string animDestPath = contentDir + element.Item2.Id + "/";
                foreach (var frame in element.Item2.Frames)
                {
                    string leftEyeFilePath = animDestPath + frame.LeftEyeTexture.Id;
                    if (!System.IO.File.Exists(leftEyeFilePath))
                    {
                        contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.AnimationTexture, element.Item2.Id, frame.LeftEyeTexture.Id),
                            new FileDownloadRequest(animUrl + frame.LeftEyeTexture.Id, leftEyeFilePath, FileDownloadRequest.FileTypes.Image, contentFilePath, 4096));
                    }

                    string rightEyeFilePath = animDestPath + frame.RightEyeTexture.Id;
                    if (!System.IO.File.Exists(rightEyeFilePath))
                    {
                        contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.AnimationTexture, element.Item2.Id, frame.RightEyeTexture.Id),
                            new FileDownloadRequest(animUrl + frame.RightEyeTexture.Id, rightEyeFilePath, FileDownloadRequest.FileTypes.Image, contentFilePath, 4096));
                    }
                }
            }
        }

        // Video spot paths get ".mp4" only when the video's Mime is exactly "video/mp4";
        // tempOutputPath is recomputed for each element.
        if (newPanoramic.VideoSpots != null)
        {
            string tempOutputPath = "";
            var videoResult = ContentLoaderUtils.CompareContent(VideoSpots, newPanoramic.VideoSpots);
            
            foreach (var element in videoResult.Removed)
            {
                // The removal path is built from the old spot's video id and Mime.
                tempOutputPath = contentDir + element.Video.Id;
                if (element.Video.Mime == "video/mp4")
                {
                    tempOutputPath += ".mp4";
                }
                contentUpdateInfo.FilesToRemove.Add(new PanoElementPath(Id, ContentType.VideoSpot, element.Id, tempOutputPath));
            }

            foreach (var element in videoResult.Added)
            {
                tempOutputPath = contentDir + element.Video.Id;
                if (element.Video.Mime == "video/mp4")
                {
                    tempOutputPath += ".mp4";
                }
                contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.VideoSpot, element.Id, element.Video.Id),
                    new FileDownloadRequest(contentUrl + element.Video.Id, tempOutputPath));
            }

            foreach (var element in videoResult.Matched)
            {
                tempOutputPath = contentDir + element.Item2.Video.Id;
                if (element.Item2.Video.Mime == "video/mp4")
                {
                    tempOutputPath += ".mp4";
                }
                if (string.CompareOrdinal(element.Item1.Video.Timestamp, element.Item2.Video.Timestamp) == 0)
                {
                    if (!System.IO.File.Exists(tempOutputPath))
                    {
                        contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.VideoSpot, element.Item2.Id, element.Item2.Video.Id),
                            new FileDownloadRequest(contentUrl + element.Item2.Video.Id, tempOutputPath));
                    }

                }
                else
                {
                    contentUpdateInfo.FilesToUpdate.Add(new PanoElementPath(Id, ContentType.VideoSpot, element.Item2.Id, element.Item2.Video.Id),
                        new FileDownloadRequest(contentUrl + element.Item2.Video.Id, tempOutputPath));
                }
            }
        }

        
        // Animation video spots go through the same comparison as video spots, under
        // ContentType.AnimationVideo.
        if (newPanoramic.AnimationVideoSpots != null)
        {
            string tempOutputPath = "";
            var videoResult = ContentLoaderUtils.CompareContent(AnimationVideoSpots, newPanoramic.AnimationVideoSpots);
            
            foreach (var element in videoResult.Removed)
            {
                tempOutputPath = contentDir + element.Video.Id;
                if (element.Video.Mime == "video/mp4")
                {
                    tempOutputPath += ".mp4";
                }
                contentUpdateInfo.FilesToRemove.Add(new PanoElementPath(Id, ContentType.AnimationVideo, element.Id, tempOutputPath));
            }

            foreach (var element in videoResult.Added)
            {
                tempOutputPath = contentDir + element.Video.Id;
                if (element.Video.Mime == "video/mp4")
                {
                    tempOutputPath += ".mp4";
                }
                contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.AnimationVideo, element.Id, element.Video.Id),
                    new FileDownloadRequest(contentUrl + element.Video.Id, tempOutputPath));
            }

            foreach (var element in videoResult.Matched)
            {
                tempOutputPath = contentDir + element.Item2.Video.Id;
                if (element.Item2.Video.Mime == "video/mp4")
                {
                    tempOutputPath += ".mp4";
                }
                if (string.CompareOrdinal(element.Item1.Video.Timestamp, element.Item2.Video.Timestamp) == 0)
                {
                    if (!System.IO.File.Exists(tempOutputPath))
                    {
                        contentUpdateInfo.FilesMissing.Add(new PanoElementPath(Id, ContentType.AnimationVideo, element.Item2.Id, element.Item2.Video.Id),
                            new FileDownloadRequest(contentUrl + element.Item2.Video.Id, tempOutputPath));
                    }

                }
                else
                {
                    contentUpdateInfo.FilesToUpdate.Add(new PanoElementPath(Id, ContentType.AnimationVideo, element.Item2.Id, element.Item2.Video.Id),
                        new FileDownloadRequest(contentUrl + element.Item2.Video.Id, tempOutputPath));
                }
            }
        }

        return contentUpdateInfo;
    }

    /// <summary>
    /// Lists every file this panorama needs for a fresh download into contentOutputDir, keyed by
    /// element, without checking what is already on disk. Dictionary.Add throws when a key equals
    /// one already present, so a repeated element makes the whole call fail. Throws
    /// InvalidOperationException if any id is not a plain file name.
    /// </summary>
    public Dictionary<PanoElementPath, FileDownloadRequest> GetDownloadList(string contentOutputDir, string contentUrl)
    {
        if (!HasLocalFileNames())
        {
            throw new InvalidOperationException("Panoramic content ids must be plain file names.");
        }

        var downloadList = new Dictionary<PanoElementPath, FileDownloadRequest>();
        // Path of the main file; the media spot and animation texture requests below also receive
        // it.
        string pathToPanoMainTexture = contentOutputDir + Content.Id;
        
        if (Content.Mime == "video/mp4")
        {
            pathToPanoMainTexture += ".mp4";
            downloadList.Add(new PanoElementPath(Id, ContentType.Video, Id, Content.Id),
                new FileDownloadRequest(contentUrl + Content.Id, pathToPanoMainTexture,
                    FileDownloadRequest.FileTypes.Video));
        }
        else
        {
            downloadList.Add(new PanoElementPath(Id, ContentType.SphereResource, Id, Content.Id),
                new FileDownloadRequest(contentUrl + Content.Id, pathToPanoMainTexture,
                    FileDownloadRequest.FileTypes.Image, "",
                    ImageScaler.GetMaxTextureSizeForPanoType(PanoType)));
        }
        
        // As in UpdateWith, the depth map is fetched from the "-stereo" URL into a file named by
        // its bare id.
        if (Depthmap != null)
        {
            downloadList.Add(new PanoElementPath(Id, ContentType.Depthmap, Id, Depthmap.Content.Id),
                new FileDownloadRequest(contentUrl + Depthmap.Content.Id + "-stereo", contentOutputDir + Depthmap.Content.Id,
                    FileDownloadRequest.FileTypes.Image, "", ImageScaler.GetMaxTextureSizeForPanoType(PanoType)));
        }

        if (Bgm != null)
        {
            foreach (var bgm in Bgm)
            {
                downloadList.Add(new PanoElementPath(Id, ContentType.Audio, bgm.Id, bgm.Content.Id),
                    new FileDownloadRequest(contentUrl + bgm.Content.Id, contentOutputDir + bgm.Content.Id,
                        FileDownloadRequest.FileTypes.Audio));
            }
        }

        // Media spot images are saved under their bare content id directly in contentOutputDir.
        if (MediaSpots != null)
        {
            foreach (var mediaSpot in MediaSpots)
            {
                downloadList.Add(new PanoElementPath(Id, ContentType.ImageSpotTexture, mediaSpot.Id, mediaSpot.Content.Id),
                    new FileDownloadRequest(contentUrl + mediaSpot.Content.Id, contentOutputDir + mediaSpot.Content.Id,
                        FileDownloadRequest.FileTypes.Image, pathToPanoMainTexture, 4096));
            }
        }

        if (AnimationSpots != null)
        {
            foreach (var animationSpot in AnimationSpots)
            {
                string animUrl = contentUrl + animationSpot.Id + "/";
                string animOuputPath = contentOutputDir + animationSpot.Id + "/";
                foreach (var frame in animationSpot.Frames)
                {
                    downloadList.Add(new PanoElementPath(Id, ContentType.AnimationTexture, animationSpot.Id, frame.LeftEyeTexture.Id),
                        new FileDownloadRequest(animUrl + frame.LeftEyeTexture.Id, animOuputPath + frame.LeftEyeTexture.Id,
                            FileDownloadRequest.FileTypes.Image, pathToPanoMainTexture, 4096));

                    downloadList.Add(new PanoElementPath(Id, ContentType.AnimationTexture, animationSpot.Id, frame.RightEyeTexture.Id),
                        new FileDownloadRequest(animUrl + frame.RightEyeTexture.Id, animOuputPath + frame.RightEyeTexture.Id,
                            FileDownloadRequest.FileTypes.Image, pathToPanoMainTexture, 4096));
                }
            }
        }

        // Video spots always get ".mp4" here, whatever their Mime; animation video spots below get
        // it only for "video/mp4".
        if (VideoSpots != null)
        {
            foreach (var videoSpot in VideoSpots)
            {
                downloadList.Add(new PanoElementPath(Id, ContentType.VideoSpot, videoSpot.Id, videoSpot.Video.Id),
                    new FileDownloadRequest(contentUrl + videoSpot.Video.Id, contentOutputDir + videoSpot.Video.Id + ".mp4",
                        FileDownloadRequest.FileTypes.Video));
            }
        }

        if (AnimationVideoSpots != null)
        {
            foreach (var vs in AnimationVideoSpots)
            {
                string tempOutPath = contentOutputDir + vs.Video.Id;
                if (vs.Video.Mime == "video/mp4")
                {
                    tempOutPath += ".mp4";
                }
                downloadList.Add(new PanoElementPath(Id, ContentType.AnimationVideo, vs.Id, vs.Video.Id),
                    new FileDownloadRequest(contentUrl + vs.Video.Id, tempOutPath,
                        FileDownloadRequest.FileTypes.Video));
            }
        }

        return downloadList;
    }

    /// <summary>
    /// Full local paths of every file GetDownloadList would create for this panorama. Here the
    /// fourth PanoElementPath argument is a path, while the download lists use a bare id. Nothing
    /// is deleted by this method.
    /// </summary>
    public List<PanoElementPath> GetFileRemovalList(string contentOutputDir)
    {
        if (!HasLocalFileNames())
        {
            throw new InvalidOperationException("Panoramic content ids must be plain file names.");
        }

        List<PanoElementPath> removalList = new List<PanoElementPath>();
        if (Content.Mime == "video/mp4")
        {
            removalList.Add(new PanoElementPath(Id, ContentType.Video, Id,
                contentOutputDir + Content.Id + ".mp4"));
        }
        else
        {
            removalList.Add(new PanoElementPath(Id, ContentType.SphereResource, Id,
                contentOutputDir + Content.Id));
        }
        
        if (Depthmap != null)
        {
            removalList.Add(new PanoElementPath(Id, ContentType.Depthmap, Id,
                contentOutputDir + Depthmap.Content.Id));
        }

        if (Bgm != null)
        {
            foreach (var bgm in Bgm)
            {
                removalList.Add(new PanoElementPath(Id, ContentType.Audio, bgm.Id, contentOutputDir +
                                                                                   bgm.Content.Id));
            }
        }

        if (MediaSpots != null)
        {
            foreach (var mediaSpot in MediaSpots)
            {
                removalList.Add(new PanoElementPath(Id, ContentType.ImageSpotTexture, mediaSpot.Id,
                    contentOutputDir + mediaSpot.Content.Id));
            }
        }

        if (AnimationSpots != null)
        {
            foreach (var animationSpot in AnimationSpots)
            {
                // Frame textures live in the per-spot subdirectory; the directory itself is not
                // added to the list.
                string animDirectoryPath = contentOutputDir + animationSpot.Id + "/";
                foreach (var frame in animationSpot.Frames)
                {
                    removalList.Add(new PanoElementPath(Id, ContentType.AnimationTexture, animationSpot.Id,
                        animDirectoryPath + frame.LeftEyeTexture.Id));

                    removalList.Add(new PanoElementPath(Id, ContentType.AnimationTexture, animationSpot.Id,
                        animDirectoryPath + frame.RightEyeTexture.Id));
                }
            }
        }

        if (VideoSpots != null)
        {
            foreach (var videoSpot in VideoSpots)
            {
                // Video spots are saved with ".mp4" (GetDownloadList), so the path carries it.
                removalList.Add(new PanoElementPath(Id, ContentType.VideoSpot, videoSpot.Id,
                    contentOutputDir + videoSpot.Video.Id + ".mp4"));
            }
        }
        
        if (AnimationVideoSpots != null)
        {
            foreach (var animationVideoSpot in AnimationVideoSpots)
            {
                string tmpOutputPath = contentOutputDir + animationVideoSpot.Video.Id;
                if (animationVideoSpot.Video.Mime == "video/mp4")
                {
                    tmpOutputPath += ".mp4";
                }
                removalList.Add(new PanoElementPath(Id, ContentType.AnimationVideo, animationVideoSpot.Id,
                    tmpOutputPath));
            }
        }
        
        return removalList;
    }

    /// <summary>
    /// Copies only Name and Content from updatedPanoramic; the spot lists, the depth map and the
    /// other fields keep their current values.
    /// </summary>
    public void Update(bool fullUpdate, RemotePanoramic updatedPanoramic)
    {
        Name = updatedPanoramic.Name;
        Content = updatedPanoramic.Content;
    }

    /// <summary>
    /// Add and Update both replace the depth map, Remove clears it, and other update types leave it
    /// unchanged. Clearing it also turns a depthmap PanoType back into its standard type.
    /// </summary>
    public void UpdateDepthMap(DepthContentInfo depthContentInfo, GalleryUpdateType updateType)
    {
        if (updateType == GalleryUpdateType.Add)
        {
            Depthmap = depthContentInfo;
        }
        else if (updateType == GalleryUpdateType.Remove)
        {
            Depthmap = null;
        }
        else if (updateType == GalleryUpdateType.Update)
        {
            Depthmap = depthContentInfo;
        }
    }
    
    /// <summary>
    /// Add appends without checking for an existing id and creates the list on first use. Remove
    /// and Update act on the first spot with a matching Id and expect the list to exist already; an
    /// unknown id changes nothing. The other three Update*Spot methods below follow the same rules.
    /// </summary>
    public void UpdateAnimationSpot(AnimationSpotDTO animationSpotDto, GalleryUpdateType updateType)
    {
        if (updateType == GalleryUpdateType.Add)
        {
            if (AnimationSpots == null)
            {
                AnimationSpots = new List<AnimationSpotDTO>();
            }

            AnimationSpots.Add(animationSpotDto);
        }
        else
        {
            AnimationSpotDTO element = AnimationSpots.Find((s => s.Id.Equals(animationSpotDto.Id)));
            if (element != null)
            {
                if (updateType == GalleryUpdateType.Remove)
                {
                    AnimationSpots.Remove(element);
                }
                else if (updateType == GalleryUpdateType.Update)
                {
                    // Replacing by index keeps the spot's position in the list.
                    AnimationSpots[AnimationSpots.IndexOf(element)] = animationSpotDto;
                }
            }
        }
    }

    public void UpdateImageSpot(RemoteMediaSpot imageSpot, GalleryUpdateType updateType)
    {
        if (updateType == GalleryUpdateType.Add)
        {
            if (MediaSpots == null)
            {
                MediaSpots = new List<RemoteMediaSpot>();
            }

            MediaSpots.Add(imageSpot);
        }
        else
        {
            RemoteMediaSpot element = MediaSpots.Find((s => s.Id.Equals(imageSpot.Id)));
            if (element != null)
            {
                if (updateType == GalleryUpdateType.Remove)
                {
                    MediaSpots.Remove(element);
                }
                else if (updateType == GalleryUpdateType.Update)
                {
                    MediaSpots[MediaSpots.IndexOf(element)] = imageSpot;
                }
            }
        }
    }
    
    public void UpdateVideoSpot(VideoSpotDTO videoSpot, GalleryUpdateType updateType)
    {
        if (updateType == GalleryUpdateType.Add)
        {
            if (VideoSpots == null)
            {
                VideoSpots = new List<VideoSpotDTO>();
            }

            VideoSpots.Add(videoSpot);
        }
        else
        {
            VideoSpotDTO element = VideoSpots.Find((s => s.Id.Equals(videoSpot.Id)));
            if (element != null)
            {
                if (updateType == GalleryUpdateType.Remove)
                {
                    VideoSpots.Remove(element);
                }
                else if (updateType == GalleryUpdateType.Update)
                {
                    VideoSpots[VideoSpots.IndexOf(element)] = videoSpot;
                }
            }
        }
    }
    
    public void UpdateAnimationVideoSpot(AnimationVideoSpotDTO animationSpot, GalleryUpdateType updateType)
    {
        if (updateType == GalleryUpdateType.Add)
        {
            if (AnimationVideoSpots == null)
            {
                AnimationVideoSpots = new List<AnimationVideoSpotDTO>();
            }

            AnimationVideoSpots.Add(animationSpot);
        }
        else
        {
            AnimationVideoSpotDTO element = AnimationVideoSpots.Find((s => s.Id.Equals(animationSpot.Id)));
            if (element != null)
            {
                if (updateType == GalleryUpdateType.Remove)
                {
                    AnimationVideoSpots.Remove(element);
                }
                else if (updateType == GalleryUpdateType.Update)
                {
                    AnimationVideoSpots[AnimationVideoSpots.IndexOf(element)] = animationSpot;
                }
            }
        }
    }

    /// <summary>
    /// Replaces only the content; unlike Update, Name is left as it is.
    /// </summary>
    public void UpdatePanoContent(RemotePanoramic pano)
    {
        Content = pano.Content;
    }

    /// <summary>
    /// Reports whether every file this panorama needs is on disk under galleryDir and collects
    /// confirmed paths in usedFiles. With usePendingUpdateFiles, each staged "up_" file is first
    /// moved over its live counterpart, which is where UpdateWith's staged updates take effect.
    /// Returns false at the first missing file, leaving usedFiles with only the paths confirmed up
    /// to that point. Returns false with an empty list when an id is not a plain file name.
    /// </summary>
    public bool CheckPanoLocalContentAvailability(string galleryDir, bool usePendingUpdateFiles, out List<string> usedFiles)
    {
        usedFiles = new List<string>();
        if (!HasLocalFileNames())
        {
            return false;
        }
        // The Mime test is ordinal and case-sensitive. Example: id "abc" with Mime "video/mp4"
        // gives "abc.mp4", so "/g/up_abc.mp4" is moved over "/g/abc.mp4".
        string pathToMainSphereTexture = Content.Id + (Content.Mime.Equals("video/mp4") ? ".mp4" : "");
        if (usePendingUpdateFiles && System.IO.File.Exists(galleryDir + "up_" + pathToMainSphereTexture))
        {
            ReplaceFile(galleryDir + pathToMainSphereTexture, galleryDir + "up_" + pathToMainSphereTexture);
        }
        if (!System.IO.File.Exists(galleryDir + pathToMainSphereTexture))
        {
            return false;
        }
        else
        {
            usedFiles.Add(galleryDir + pathToMainSphereTexture);   
        }
        
        // The same variable now holds the depth map id, which is checked after any pending swap.
        if (Depthmap != null)
        {
            pathToMainSphereTexture = Depthmap.Content.Id;
            if (usePendingUpdateFiles)
            {
                if (System.IO.File.Exists(galleryDir + "up_" + Depthmap.Content.Id))
                {
                    ReplaceFile(galleryDir + Depthmap.Content.Id, galleryDir + "up_" + Depthmap.Content.Id);
                }
                if (!System.IO.File.Exists(galleryDir + Depthmap.Content.Id))
                {
                    return false;
                }
                else
                {
                    usedFiles.Add(galleryDir + Depthmap.Content.Id);
                }
            }
            if (!System.IO.File.Exists(galleryDir + pathToMainSphereTexture))
            {
                return false;
            }
        }

        // Audio files and media spot images get the same swap-then-check treatment, both under
        // bare ids with no suffix.
        if (Bgm != null)
        {
            foreach (var bgm in Bgm)
            {
                if (usePendingUpdateFiles)
                {
                    if (System.IO.File.Exists(galleryDir + "up_" + bgm.Content.Id))
                    {
                        ReplaceFile(galleryDir + bgm.Content.Id, galleryDir + "up_" + bgm.Content.Id);
                    }   
                }
                if (!System.IO.File.Exists(galleryDir + bgm.Content.Id))
                {
                    return false;       
                }
                else
                {
                    usedFiles.Add( galleryDir + bgm.Content.Id);
                }
            }
        }
        
        if (MediaSpots != null)
        {
            foreach (var mediaSpot in MediaSpots)
            {
                if (usePendingUpdateFiles)
                {
                    if (System.IO.File.Exists(galleryDir + "up_" + mediaSpot.Content.Id))
                    {
                        ReplaceFile(galleryDir + mediaSpot.Content.Id, galleryDir + "up_" + mediaSpot.Content.Id);
                    }   
                }
                if (!System.IO.File.Exists(galleryDir + mediaSpot.Content.Id))
                {
                    return false;       
                }
                else 
                { 
                    usedFiles.Add( galleryDir + mediaSpot.Content.Id);
                }
            }
        }
        
        // Frame textures are only checked for presence; no pending swap is done for them.
        if (AnimationSpots != null)
        {
            foreach (var animationSpot in AnimationSpots)
            {
                foreach (var frame in animationSpot.Frames)
                {
                    string directoryPath = galleryDir + animationSpot.Id + "/";

                    if (!System.IO.File.Exists(directoryPath + frame.LeftEyeTexture.Id) ||
                        !System.IO.File.Exists(directoryPath + frame.RightEyeTexture.Id))
                    {
                        return false;
                    }
                }
            }
        }

        // Video spots always carry ".mp4" here, in both the staged name and the live name.
        if (VideoSpots != null)
        {
            foreach (var videoSpot in VideoSpots)
            {
                if (usePendingUpdateFiles)
                {
                    if (System.IO.File.Exists(galleryDir + "up_" + videoSpot.Video.Id + ".mp4"))
                    {
                        ReplaceFile(galleryDir + videoSpot.Video.Id + ".mp4", galleryDir + "up_" + videoSpot.Video.Id + ".mp4");
                    }   
                }
                if (!System.IO.File.Exists(galleryDir + videoSpot.Video.Id + ".mp4"))
                {
                    return false;
                }
                else
                {
                    usedFiles.Add(galleryDir + videoSpot.Video.Id + ".mp4");
                }
            }
        }
        
        if (AnimationVideoSpots != null)
        {
            foreach (var animationVideoSpot in AnimationVideoSpots)
            {
                // The suffix is added only for "video/mp4", matching how UpdateWith and
                // GetDownloadList name these files.
                string spotVideoId = animationVideoSpot.Video.Id;
                if (animationVideoSpot.Video.Mime == "video/mp4")
                {
                    spotVideoId += ".mp4";
                }
                
                if (usePendingUpdateFiles)
                {
                    if (System.IO.File.Exists(galleryDir + "up_" + spotVideoId))
                    {
                        ReplaceFile(galleryDir + spotVideoId, galleryDir + "up_" + spotVideoId);
                    }   
                }
                if (!System.IO.File.Exists(galleryDir + spotVideoId))
                {
                    return false;
                }
                else
                {
                    usedFiles.Add( galleryDir + spotVideoId);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Does nothing when the panorama has no depth map.
    /// </summary>
    public void ApplyDepthmapSettingsOverride(DepthmapContentSettings settings)
    {
        if (Depthmap != null)
        {
            Depthmap.AppSettings = settings;
        }
    }

    /// <summary>
    /// Accepts null, which becomes an empty string when concatenated into a path. Rejects "." and
    /// "..", and any id containing '/' or '\\'. Example: "pano1.jpg" passes, while "../x" and "a/b"
    /// fail.
    /// </summary>
    private static bool IsFileName(string id)
    {
        return id == null || (id != "." && id != ".." && id.IndexOfAny(new[] { '/', '\\' }) < 0);
    }

    /// <summary>
    /// Checks every id that becomes a file or directory name under the content directory, including
    /// animation spot ids, which are used as subdirectory names. Throws if Content is null.
    /// </summary>
    private bool HasLocalFileNames()
    {
        if (!IsFileName(Content.Id)) return false;
        if (Depthmap != null && !IsFileName(Depthmap.Content.Id)) return false;
        if (Bgm != null && Bgm.Exists(b => !IsFileName(b.Content.Id))) return false;
        if (MediaSpots != null && MediaSpots.Exists(m => !IsFileName(m.Content.Id))) return false;
        if (VideoSpots != null && VideoSpots.Exists(v => !IsFileName(v.Video.Id))) return false;
        if (AnimationVideoSpots != null && AnimationVideoSpots.Exists(v => !IsFileName(v.Video.Id))) return false;
        if (AnimationSpots != null)
        {
            foreach (var animationSpot in AnimationSpots)
            {
                if (!IsFileName(animationSpot.Id)) return false;
                foreach (var frame in animationSpot.Frames)
                {
                    if (!IsFileName(frame.LeftEyeTexture.Id) || !IsFileName(frame.RightEyeTexture.Id)) return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Moves newFile over oldFile, deleting oldFile first because File.Move throws when the target
    /// exists. Any exception is caught and reported as false; the callers ignore the result and
    /// rely on the File.Exists check that follows. If Delete succeeds and Move then fails, oldFile
    /// is gone, so that check reports the content as unavailable.
    /// </summary>
    private bool ReplaceFile(string oldFile, string newFile)
    {
        try
        {
            if (System.IO.File.Exists(oldFile))
            {
                System.IO.File.Delete(oldFile);
            }

            System.IO.File.Move(newFile, oldFile);

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
