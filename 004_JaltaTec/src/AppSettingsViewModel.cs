/// <summary>
/// Editable wrapper around an AppSettingsModel in which every settings property forwards its getter
/// and setter to the same-named property of Model. Writes therefore change the wrapped model
/// directly, and nothing is copied. Model must be assigned before any forwarded property is read or
/// written, or a NullReferenceException follows. ModelFilePath and Name are the only values stored
/// on the view model itself rather than on Model.
/// </summary>
public class AppSettingsViewModel
{
    public AppSettingsModel Model { get; set; }

    public string Origin
    {
        get => Model.Origin;
        set => Model.Origin = value;
    }

    public string GatewayUrl
    {
        get => Model.GatewayUrl;
        set => Model.GatewayUrl = value;
    }

    public string GatewayUrl_Dev
    {
        get => Model.GatewayUrl_Dev;
        set => Model.GatewayUrl_Dev = value;
    }

    public string GatewayKey
    {
        get => Model.GatewayKey;
        set => Model.GatewayKey = value;
    }

    public string GatewayKey_Dev
    {
        get => Model.GatewayKey_Dev;
        set => Model.GatewayKey_Dev = value;
    }

    public string GatewayAppId
    {
        get => Model.GatewayAppId;
        set => Model.GatewayAppId = value;
    }

    public string GatewayAppId_Dev
    {
        get => Model.GatewayAppId_Dev;
        set => Model.GatewayAppId_Dev = value;
    }

    public string AnalyticsKey
    {
        get => Model.AnalyticsKey;
        set => Model.AnalyticsKey = value;
    }
    
    public string AnalyticsKey_Dev
    {
        get => Model.AnalyticsKey_Dev;
        set => Model.AnalyticsKey_Dev = value;
    }

    public bool CanLoadLocalContent
    {
        get => Model.CanLoadLocalContent;
        set => Model.CanLoadLocalContent = value;
    }
    
    public bool UseSplashShadowMask
    {
        get => Model.UseSplashShadowMask;
        set => Model.UseSplashShadowMask = value;
    }

    public string ModelFilePath { get; set; }
    public string Name { get; set; }
}
