namespace JaltaTec.Pano
{
    public enum ContentAttribute
    {
        None,
        Hidden
    }
    
    public enum FadeStyle
    {
        None,
        CrossFade,
        RadialToBlack,
        ToBlack,
        Fade3D
    }

    public enum FileSource
    {
        Local,
        Resources,
        Remote
    }

    public enum LoadingState
    {
        NotLoaded,
        IsLoading,
        Loaded
    }
    public enum PanoSource
    {
        Default,
        GoogleDrive
    }
    /// <summary>
    /// Unknown is the default value, so an unset type reads as Unknown rather than a real
    /// projection.
    /// </summary>
    public enum PanoType
    {
        Unknown,
        SphericalMonoStandard,
        SphericalStereoStandard,
        VidSphericalMono,
        VidSphericalStereo,
        CubeStripMonoHorizontal,
        CubeStripStereoHorizontal,
        SphericalMonoDepthmap,
        SphericalStereoDepthmap
    }
    public enum SpaceType
    {
        UserSpace,
        GroupSpace,
        PublicSpace
    }

    /// <summary>
    /// Only one subviewer kind exists at present.
    /// </summary>
    public enum SubViewerType
    {
        Primary
    }

    public enum ViewType
    {
        Left,
        Right
    }
    public enum ViewableType
    {
        Pano,
        Gallery,
        VideoPano,
        Project
    }

    public enum WarpUseType
    {
        Click,
        Gaze
    }
}
