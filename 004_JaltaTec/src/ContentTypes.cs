using IBM.Cloud.SDK.Utilities;
using System;
using UnityEngine;

/// <summary>
/// File via http structure
/// </summary>
[Serializable]
public struct ContentInfo
{
    public string Id;
    public string OrigId;
    public string Type;
    public string Mime;
    public string VersionId;
    /// <summary>
    /// Timestamp is kept as text, while CreationDate and LastUpdateDate are numbers. Don't compare
    /// them directly.
    /// </summary>
    public string Timestamp;
    public string OriginalName;
    public string Name;

    /// <summary>
    /// These are nullable, so a missing value stays null rather than 0. Check HasValue before using
    /// them.
    /// </summary>
    public long? Size;
    public long? CreationDate;
    public long? LastUpdateDate;
}

/// <summary>
/// Indicates global (brand) assets, which needs to be displayed at some place in app
/// (i.e. logo, icon, etc)
/// </summary>
public enum BrandsTag
{
    /// <summary>
    /// App image, by which it is represented in standalone players
    /// </summary>
    AppIcon,

    /// <summary>
    /// Logo, which is displayed through splash screen
    /// </summary>
    [Obsolete("DEPRECATED. Use CustomLogin tag instead.")]
    SplashWithLogo,

    /// <summary>
    /// Background image for parent portal login screen
    /// </summary>
    SplashNoLogo,

    /// <summary>
    /// Tags take their values from their position. Deprecated tags are kept rather than removed,
    /// because removing or inserting a member shifts the value of every later tag.
    /// </summary>
    [Obsolete("Depreciated")]
    /// <summary>
    /// Custom panoramas to select via Spaceviewer select panoramas gui
    /// </summary>
    Panoramas,


    [Obsolete("I don't know what this tag was used for")]
    Galleries,

    /// <summary>
    /// Image to show when panorama can't be loaded (for example, it doesn't exist or a link is broken)
    /// </summary>
    ImagePickerPanel,

    SplashMainColor,
    SplashPositiveColor,
    SplashNegativeColor,
    SplashSmallLogo,
    SplashPositiveAlterColor,
    SplashNegativeAlterColor,
    
    /// <summary>
    /// Color of HUD background (top or scroll bar)
    /// </summary>
    HudBgColor,
    
    /// <summary>
    /// Main HUD's labels color
    /// </summary>
    HudMainLabel,
    
    /// <summary>
    /// Color for logo, displayed through HUD
    /// </summary>
    HudLogo,

    HudPrimaryColor,
    HudSecondaryColor,

    /// <summary>
    /// This is the replacement named by the obsolete message on SplashWithLogo.
    /// </summary>
    CustomLogin,

    Warp,

    /// <summary>
    /// Editor's exclusive over-ride color to change colors of button and interactive button icons.
    /// </summary>
    HudThirdColor,

    /// <summary>
    /// Add new tags after this one so existing values stay the same.
    /// </summary>
    TutorialButton
}
