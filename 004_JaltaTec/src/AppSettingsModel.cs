/// <summary>
/// Property bag that AppSettings fills by deserializing settings JSON with Json.NET; most gateway
/// and analytics values come as a plain field paired with a _Dev counterpart.
/// </summary>
public class AppSettingsModel
{
    public string Origin { get; set; }
    public string GatewayUrl { get; set; }
    public string GatewayUrl_Dev { get; set; }
    public string GatewayKey { get; set; }
    public string GatewayKey_Dev { get; set; }
    public string GatewayAppId { get; set; }
    public string GatewayAppId_Dev { get; set; }
    public string AnalyticsKey { get; set; }
    public string AnalyticsKey_Dev { get; set; }
    public bool CanLoadLocalContent { get; set; }
    public bool UseSplashShadowMask { get; set; }
}
