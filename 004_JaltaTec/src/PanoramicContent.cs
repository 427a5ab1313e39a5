/*
 * Abstract base for panoramic content. It carries the pano's layout type, landing angle and lists
 * of warps, info, image, video, animation and transparent spots, stored both as Unity-serialized
 * fields and as JSON. Two constructors build it from a RemotePanoramic: one copies the plain
 * fields, and the other also turns media entries into spots with file paths under a content
 * folder. Setup builds the constellation from the current warps and transparent spots, then
 * assigns the view object and loads the thumbnail. A one-shot landing angle override can be set
 * and later consumed.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;

public abstract class PanoramicContent : ViewableContent
{
    #region Panoramic Data

    [SerializeField] private List<ImageSpot> _imageSpots = new List<ImageSpot>();
    [SerializeField] private List<AnimationSpot> _animationSpots = new List<AnimationSpot>();
    [SerializeField] private List<VideoSpot> _videoSpots = new List<VideoSpot>();
    [SerializeField] private List<AnimationVideoSpot> _animationVideoSpots = new List<AnimationVideoSpot>();
    [SerializeField] private List<TransparentSpot> _transparentSpots = new List<TransparentSpot>();
    [SerializeField] private List<DepthmapTransparentSpot> _depthmaptransparentSpots = new List<DepthmapTransparentSpot>();
    [SerializeField] private List<TransparentPublicSpot> _transparentPublicSpots = new List<TransparentPublicSpot>();
    [SerializeField] private PanoType _panoType;
    /// <summary>
    /// _warps and _infoSpots start null, unlike the other spot lists, which start empty.
    /// </summary>
    [SerializeField] private List<Warp> _warps;
    [SerializeField] private List<InfoSpot> _infoSpots;
    [SerializeField] private float _landingAngle;
    /// <summary>
    /// Kept apart from _landingAngle and not serialized; it is written by SetLandingAngleOverride
    /// and read by ConsumeLandingAngleOverride.
    /// </summary>
    private float _landingAngleOverride;



    public List<Warp> Warps
    {
        get { return _warps; }
        set { _warps = value; }
    }

    public List<InfoSpot> InfoSpots
    {
        get { return _infoSpots; }
        set { _infoSpots = value; }
    }

    public List<ImageSpot> ImageSpots
    {
        get { return _imageSpots; }
        set { _imageSpots = value; }
    }

    public PanoType PanoType
    {
        get { return _panoType; }
        set { _panoType = value; }
    }

    public PanoSource PanoSource { get; set; }

    public double Size;

    [JsonIgnore] public UserInfo Owner;

    #endregion

    public List<AnimationSpot> AnimationSpots { get { return _animationSpots; } set { _animationSpots = value; } }

    public List<VideoSpot> VideoSpots { get { return _videoSpots; } set { _videoSpots = value; } }
    
    public List<TransparentSpot> TransparentSpots { get { return _transparentSpots; } set { _transparentSpots = value; } }
    
    public List<DepthmapTransparentSpot> DepthmapTransparentSpots { get { return _depthmaptransparentSpots; } set { _depthmaptransparentSpots = value; } }

    public List<TransparentPublicSpot> TransparentPublicSpots { get { return _transparentPublicSpots; } set { _transparentPublicSpots = value; } }

    public List<AnimationVideoSpot> AnimationVideoSpots { get { return _animationVideoSpots; } set { _animationVideoSpots = value; } }

    /// <summary>
    /// JSON reads and writes the angle through this private nullable property. A null value sets
    /// IsAngleSet to false and the angle to 0, and any other value sets both. The getter never
    /// returns null, so serialization always writes a number.
    /// </summary>
    [JsonProperty] private double? LandingAngle
    {
        get { return _landingAngle; }
        set
        {
            IsAngleSet = value != null;
            _landingAngle = (float)value.GetValueOrDefault();
        }
    }

    [JsonIgnore]
    public bool OverridePanoLandingAngle { get; protected set; } = false;


    /// <summary>
    /// Shares _landingAngle with LandingAngle but leaves IsAngleSet unchanged when set.
    /// </summary>
    public float PanoLandingAngle { get { return _landingAngle; } set { _landingAngle = value; } }

    [JsonIgnore]
    public bool IsAngleSet { get; protected set; } = false;

    [JsonIgnore]
    public PanoConstellation Constellation { get; protected set; }

    [JsonIgnore]
    public LoadingState LoadingState { get; set; } = LoadingState.NotLoaded;

    [JsonIgnore]
    public bool IsLoaded { get { return LoadingState == LoadingState.Loaded; } }

    [JsonIgnore]
    public bool IsStillLoading { get { return LoadingState == LoadingState.IsLoading; } }

    [JsonIgnore]
    public bool IsNotLoaded { get { return LoadingState == LoadingState.NotLoaded; } }

    public List<BoundingBox> BoundingBoxes;

    protected PanoramicContent() { }

    protected PanoramicContent(RemotePanoramic p, bool isPredefined) : base()
    {
        Id = p.Id;
        Name = p.Name;
        Timestamp = p.Timestamp;
        IsPredefined = isPredefined;
        FadeStyle = p.PanoFadeStyle;

        PanoLandingAngle = p.PanoLandingAngle;
        IsAngleSet = p.IsAngleSet;
        // A null source list stays null here, whereas the constructor that takes a content folder
        // fills most other lists with empty ones instead.
        Warps = p.Warps?.ConvertAll(w => (Warp)w);
        InfoSpots = p.InfoSpots?.ConvertAll(i => (InfoSpot)i);
        BoundingBoxes = p.BoundingBoxes;
        TransparentSpots = p.TransparentSpots;
        DepthmapTransparentSpots = p.DepthmapTransparentSpots;
        TransparentPublicSpots = p.TransparentPublicSpots;

        // A missing size becomes 0.
        Size = p.Size.IsNull() ? 0 : p.Size.Value;
    }

    protected PanoramicContent(RemotePanoramic p, string contentDir, bool isPredefined) : this(p, isPredefined)
    {

        PanoType = p.PanoType;

        // Each null source list in this constructor becomes an empty list, except InfoSpots and
        // the transparent lists, which stay null when the source has none.
        AnimationSpots = p.AnimationSpots?.Select((dto) => new AnimationSpot(dto, contentDir))?.ToList() ??
                         new List<AnimationSpot>();

        // Paths are built by plain concatenation, so contentDir needs its trailing separator: dir/
        // plus id a1 gives dir/a1.
        BgmPlaylist = p.Bgm?.Select(m => new Bgm(m, contentDir + m.ContentId))?.ToList() ?? new List<Bgm>();

        InfoSpots = p.InfoSpots?.ConvertAll(i => (InfoSpot)i);

        // Only media spots of type IMAGE or UNKNOWN become image spots; all other types are
        // dropped.
        ImageSpots = p.MediaSpots?.Where(s => s.SpotType == MediaSpotType.IMAGE || s.SpotType == MediaSpotType.UNKNOWN).Select(s => new ImageSpot(s, contentDir)).ToList() ?? new List<ImageSpot>();

        // Each video spot file is taken to be the video id with .mp4 appended, under contentDir.
        VideoSpots = p.VideoSpots?.Select(v => new VideoSpot(v, contentDir + v.Video.Id + ".mp4")).ToList() ?? new List<VideoSpot>();

        AnimationVideoSpots = p.AnimationVideoSpots?.Select(dto => new AnimationVideoSpot(dto, contentDir)).ToList() ?? new List<AnimationVideoSpot>();

        TransparentSpots = p.TransparentSpots;
        DepthmapTransparentSpots = p.DepthmapTransparentSpots;
        TransparentPublicSpots = p.TransparentPublicSpots;

    }

    /// <summary>
    /// The constellation is built from the lists held at this moment, so Warps and the transparent
    /// spot lists should be filled before this is called.
    /// </summary>
    public virtual void Setup()
    {
        Constellation = new PanoConstellation(Warps, TransparentSpots, DepthmapTransparentSpots, TransparentPublicSpots);
        AssignViewObject();
        LoadThumbnail();
    }


    /// <summary>
    /// Clears the override flag and returns the stored value. The value itself is kept, so
    /// GetLandingAngleOverride still returns it afterwards.
    /// </summary>
    public float ConsumeLandingAngleOverride()
    {
        OverridePanoLandingAngle = false;
        return _landingAngleOverride;
    }

    /// <summary>
    /// Stores the value and keeps OverridePanoLandingAngle true until the next
    /// ConsumeLandingAngleOverride.
    /// </summary>
    public void SetLandingAngleOverride(float value)
    {
        _landingAngleOverride = value;
        OverridePanoLandingAngle = true;
    }
    public float GetLandingAngleOverride()
    {
        return _landingAngleOverride;
    }
}
