/*
 * Resolves gateway connection settings for debug builds. The static constructor reads a text file
 * and passes its lines to SetCredentials, preferring the file from the folder resolved through
 * SHGetKnownFolderPath over gateway.txt in persistent data. The Set*Gateway methods instead write
 * a chosen URL to the persistent-data file and apply it at once. Exists becomes true once either
 * path supplies settings.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

public static class DebugCredentials
{
    #region  GatewaySettings
    public static bool Exists = false;
    public static bool UseAcc = false;
    public static bool UseNgrok = false;
    public static string GatewayUrl { get; private set; }
    public static string GatewayKey { get; private set; }
    public static string GatewayAppId { get; private set; }

    /// <summary>
    /// Runs before the first use of any member. Field initializers run before this body, so
    /// GATEWAY_DEV_SETTING_FILE is already set here. If the chosen file exists but cannot be read,
    /// the method returns, leaving Exists false and all three properties null.
    /// </summary>
    static DebugCredentials()
    {
        string[] gatewayCredentials = null;

        // The property returns null when the shell call fails, and File.Exists then reports false,
        // so the persistent-data file is tried next.
        if (File.Exists(CREDENTIALS_FILE_PATH))
        {
            try
            {
                gatewayCredentials = File.ReadAllLines(CREDENTIALS_FILE_PATH);
            }
            catch { return; }
            SetCredentials(gatewayCredentials);
            Exists = true;
        }
        else if (File.Exists(GATEWAY_DEV_SETTING_FILE))
        {
            try
            {
                gatewayCredentials = File.ReadAllLines(GATEWAY_DEV_SETTING_FILE);
            }
            catch { return; }
            SetCredentials(gatewayCredentials);
            Exists = true;
        }
    }

    public static readonly string GATEWAY_DEV_SETTING_FILE = Path.Combine(Application.persistentDataPath, "gateway.txt");
    private static string CREDENTIALS_FILE_PATH
    {
        get
        {
            IntPtr outPath;
            var r = SHGetKnownFolderPath(new Guid("{374DE290-123F-4565-9164-39C4925E467B}"), 0, IntPtr.Zero, out outPath);
            // Any nonzero result leaves outPath unusable, so no path is built from it.
            if (r != 0) return null;
            var downloadsPath = Marshal.PtrToStringUni(outPath);

            return Path.Combine(downloadsPath, "gateway.txt");
        }
    }

    public static void SetAccGateway()
    {
        SetMCGateway(0);
    }

    public static void SetDevGateway()
    {
        SetMCGateway(1);
    }

    public static void SetLocalGateway()
    {
        SetMCGateway(2);
    }

    public static void SetLocal2Gateway()
    {
        SetMCGateway(3);
    }

    /// <summary>
    /// Maps 0 to 3 onto fixed gateway URLs, saves that URL as the file's only line and applies it.
    /// Only index 0 is passed on, so GatewayKey and GatewayAppId keep any earlier values. Any other
    /// number deletes the saved file but leaves the loaded settings unchanged.
    /// </summary>
    private static void SetMCGateway(int debugUrl)
    {

        string[] gatewayCredentials = { "https://prod.gateway.example" };
        switch (debugUrl)
        {
            case 0:
                // ACC URL
                gatewayCredentials[0] = "https://acc.gateway.example";
                break;
            case 1:
                gatewayCredentials[0] = "https://dev.gateway.example";
                break;
            case 2:
                gatewayCredentials[0] = "https://tunnel.gateway.example";
                break;
            case 3:
                gatewayCredentials[0] = "https://tunnel2.gateway.example";
                break;
            default:
                gatewayCredentials = null;
                // delete the dev setting file
                if (File.Exists(GATEWAY_DEV_SETTING_FILE))
                {
                    File.Delete(GATEWAY_DEV_SETTING_FILE);
                }
                break;
        }
        if (gatewayCredentials != null)
        {
            Exists = true;
            File.WriteAllText(GATEWAY_DEV_SETTING_FILE, gatewayCredentials[0]);
            SetCredentials(gatewayCredentials);
        }

    }


    /// <summary>
    /// Lines are read by position: URL, key, then app id. Each value is applied only when present
    /// and non-empty, so a short array leaves the later properties untouched.
    /// </summary>
    private static void SetCredentials(string[] gatewayCredentials)
    {
        if (gatewayCredentials == null || gatewayCredentials.Length == 0) { return; }

        if (gatewayCredentials.Length > 0 && !string.IsNullOrEmpty(gatewayCredentials[0]) && Uri.IsWellFormedUriString(gatewayCredentials[0], UriKind.RelativeOrAbsolute))
        {
            // Trailing slashes are removed, e.g. "a/b//" becomes "a/b".
            GatewayUrl = gatewayCredentials[0].TrimEnd('/');
        }

        if (gatewayCredentials.Length > 1 && !string.IsNullOrEmpty(gatewayCredentials[1]))
        {
            GatewayKey = gatewayCredentials[1];
        }
        if (gatewayCredentials.Length > 2 && !string.IsNullOrEmpty(gatewayCredentials[2]))
        {
            GatewayAppId = gatewayCredentials[2];
        }
    }

    // DLL stuff required to get the Downloads dir
    [DllImport("Shell32.dll", EntryPoint = "SHGetKnownFolderPath")]
    static extern int SHGetKnownFolderPath(
    [MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
    uint dwFlags,
    IntPtr hToken,
    out IntPtr ppszPath);
    #endregion
}
