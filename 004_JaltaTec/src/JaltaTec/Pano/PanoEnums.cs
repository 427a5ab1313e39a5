/*
 * Enums describing panorama content: visibility, fade styles, file and pano sources, loading
 * progress, projection and layer layout, space scopes, viewer roles, eye side, viewable kinds and
 * warp triggers.
 */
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
        Fade3D,
        Default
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
        SphericalStereoDepthmap,
        /// <summary>
        /// These aliases share numbers with earlier members: SphericalSingleLayer equals
        /// SphericalMonoStandard (1) and SphericalMultipleOverlayLayers equals
        /// SphericalStereoStandard (2). A switch cannot list both names of one pair, and ToString
        /// on 1 may give either name.
        /// </summary>
        SphericalSingleLayer = SphericalMonoStandard, SphericalMultipleOverlayLayers = SphericalStereoStandard,
        /// <summary>
        /// VstripSingleLayer is 5 and VstripMultipleOverlayLayers is 6, the same values as the two
        /// cube strip members.
        /// </summary>
        VstripSingleLayer = CubeStripMonoHorizontal, VstripMultipleOverlayLayers = CubeStripStereoHorizontal,
        /// <summary>
        /// SphericalStereoDepthmap is 8, so 9 is the next free value and SphericalIndexed takes 10
        /// implicitly.
        /// </summary>
        SphericalMultipleOverlayLayersWithDepthmap = 9, SphericalIndexed
    }
    public enum SpaceType
    {
        UserSpace,
        GroupSpace,
        PublicSpace,
        Local
    }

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
        Project,
        /// <summary>
        /// Photo is an alias for Pano (0). Default is 4, directly after Project (3), so it has no
        /// duplicate.
        /// </summary>
        Photo = Pano, Default = 4
    }

    public enum WarpUseType
    {
        Click,
        Gaze
    }
}
