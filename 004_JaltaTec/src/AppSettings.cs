/*
 * Loads app configuration from JSON text assets under Resources and exposes it through static
 * accessors on the singleton Instance. InitializeInstance reads a primary model and a fallback
 * model, then keeps the primary as _currentModel when it loaded, else the fallback. Gateway values
 * come from DebugCredentials whenever those exist, and from _currentModel otherwise, so debug
 * settings take precedence over the bundled file. If neither file loads, _currentModel stays null
 * and any accessor that reads it throws NullReferenceException.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using UnityEngine;

public class AppSettings : MonoSingleton<AppSettings>
{
    public static readonly string MODEL_FILE_PATH = $"Settings/AppSettings.json";
    public static readonly string FALLBACK_MODEL_FILE_PATH = $"Settings/AppSettings_fallback.json";
    public static readonly string KafkaRestProxyUrl = "https://analytics.vrgallery.example";
    public static readonly string AnalyticsEventsEndpointName = "events";
    public static readonly string AnalyticsHeatpointsEndpointName = "heatpoints";
    public static readonly string AnalyticsAuditEndpointName = "analyticsAudit";

    public static readonly bool LoginEnabled = true;

    [SerializeField] private bool _useDevGatewayInEditor;
    private AppSettingsModel _settingsModel;
    private AppSettingsModel _fallbackSettingsModel;
    private AppSettingsModel _currentModel;

    protected override void InitializeInstance()
    {
        LoadSettingsModel(ref _settingsModel, MODEL_FILE_PATH);
        LoadSettingsModel(ref _fallbackSettingsModel, FALLBACK_MODEL_FILE_PATH);
        
        // Both files are read every time; the fallback only matters when the primary asset was
        // absent or did not deserialize.
        _currentModel = _settingsModel ?? _fallbackSettingsModel;
        
        Debug.Log("AppSettings loaded");
    }

    private void LoadSettingsModel(ref AppSettingsModel model, string modelPath)
    {
        try
        {
            // Resources.Load takes a path without an extension, so "Settings/AppSettings.json"
            // becomes "Settings/AppSettings".
            modelPath = Path.ChangeExtension(modelPath, null);

            TextAsset jsonFile = Resources.Load<TextAsset>(modelPath);

            // A missing asset or a parse exception leaves model unchanged, which is null on this
            // first load, and nothing is logged.
            if (jsonFile != null)
            {
                model = JsonConvert.DeserializeObject<AppSettingsModel>(jsonFile.text);
            }
        }
        catch (Exception)
        {
        }
    }

    public static string AnalyticsKey => Instance._currentModel.AnalyticsKey;

    public static class Gateway
    {
        /// <summary>
        /// With debug credentials and a blank GatewayUrl, one of three fixed hosts is chosen:
        /// UseNgrok is checked first, then UseAcc picks the third host over the second. A non-empty
        /// debug GatewayUrl is used as is.
        /// </summary>
        public static string Url => DebugCredentials.Exists
            ? DebugCredentials.GatewayUrl.IsNullOrEmpty()
                ? DebugCredentials.UseNgrok
                    ? "https://tunnel.vrgallery.example"
                    : !DebugCredentials.UseAcc
                        ? "https://dev.vrgallery.example"
                        : "https://acc.vrgallery.example"
                : DebugCredentials.GatewayUrl
            : Instance._currentModel.GatewayUrl;

        /// <summary>
        /// With debug credentials present, an empty debug key falls back to the model's _Dev key,
        /// never to the production GatewayKey; AppId below follows the same rule.
        /// </summary>
        public static string Key => DebugCredentials.Exists
            ? DebugCredentials.GatewayKey.IsNullOrEmpty()
                ? Instance._currentModel.GatewayKey_Dev
                : DebugCredentials.GatewayKey
            : Instance._currentModel.GatewayKey;

        public static string AppId => DebugCredentials.Exists
            ? DebugCredentials.GatewayAppId.IsNullOrEmpty()
                ? Instance._currentModel.GatewayAppId_Dev
                : DebugCredentials.GatewayAppId
            : Instance._currentModel.GatewayAppId;
    }

    public static bool UseSplashShadowMask => Instance._currentModel.UseSplashShadowMask;
    
    public static bool CanLoadLocalContent => Instance._currentModel.CanLoadLocalContent;
}
