/*
 * JSON-mapped customization record from the CMS: viewer settings, custom icon content and branding
 * content. Members marked NullValueHandling.Ignore are left out when null on write, and a null in
 * the JSON does not overwrite them on read. HasCustomContent is never read from JSON; Validate
 * must be called after deserializing to set it.
 */
using Newtonsoft.Json;

/// <summary>
///     Represented the Custom Settings detailing in the CMS.
/// </summary>
public class RemoteCustomSettings
{
    /// <summary>
    ///     Indicates that there are remote content overrides.
    /// </summary>
    [JsonIgnore]
    public bool HasCustomContent;

    public string Id;
    public string ContentUrl;
    public string Timestamp;

    /// <summary>
    /// Reads and writes the JSON key "ViewerSetting" (singular) into this field.
    /// </summary>
    [JsonProperty("ViewerSetting", NullValueHandling = NullValueHandling.Ignore)]
    public ViewerSettings ViewerSettings;

    // Custom Icons
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ContentInfo? ImageSpot;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ContentInfo? InfoSpot;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ContentInfo? Warp;
    
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ContentInfo? Warp2;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ContentInfo? FloorplanSpot;
    
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ContentInfo? VideoSpot;


    // Customization
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ContentInfo? Logo;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ContentInfo? SplashScreen;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ContentInfo? SplashScreenPortrait;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ContentInfo? LandingPano;
    
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public ContentInfo? Watermark;


    /// <summary>
    ///     Sets <see cref="HasCustomContent"/> to true if viewer settings or any custom icon is present.
    /// </summary>
    public void Validate()
    {
        // Only these six members count; Warp2, Logo, SplashScreen, SplashScreenPortrait,
        // LandingPano and Watermark never set the flag, and it is never reset to false here.
        if(!ViewerSettings.IsNull()
        || !ImageSpot.IsNull()
        || !InfoSpot.IsNull()
        || !VideoSpot.IsNull()
        || !FloorplanSpot.IsNull()
        || !Warp.IsNull()
        )
        {
            HasCustomContent = true;
        }
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so reference-type members are shared with the
    /// original.
    /// </summary>
    public RemoteCustomSettings Clone() { return (RemoteCustomSettings)MemberwiseClone(); }
}
