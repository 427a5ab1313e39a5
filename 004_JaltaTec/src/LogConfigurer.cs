/*
 * Decides per class whether logging is on, using a LogConfig asset that is loaded lazily from
 * Resources as "LogConfigObject". ShouldLog allows logging when ShouldLogAll is set, or when an
 * entry matching the type's short name has UseLog true, and both are gated by the static
 * LoggingEnabled switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class ClassLogConfig
{
    [SerializeField] public string Class;
    [SerializeField] public bool UseLog;
    [SerializeField] public bool UseLogInEditor;
}

public class LogConfig : ScriptableObject
{
    [SerializeField] public List<ClassLogConfig> Configs;
    [SerializeField] public bool ShouldLogAll;

    public bool ShouldUseLog(Type type)
    {
        // Matching uses Type.Name without the namespace, so two classes with the same short name
        // share one entry.
        return Configs.Any(config => config.Class == type.Name && config.UseLog);
    }
}

public static class LogConfigurer
{
    public static bool LoggingEnabled = true;
    
    private static LogConfig _config;

    public static LogConfig Config
    {
        get
        {
            try
            {
                if (_config == null)
                    _config = Resources.Load<LogConfig>("LogConfigObject");
            }
            catch (Exception e) { UnityEngine.Debug.LogError("Failed to load DBG logger config!" + e); }

            return _config;
        }
    }

    public static bool ShouldLog(Type type)
    {
        // Without the asset this returns true even when LoggingEnabled is false, and the load and
        // the warning repeat on every call because _config stays null.
        if (Config == null)
        {
            UnityEngine.Debug.LogWarning("No LogConfig file has been supplied. All classes will use log");
            return true;
        }

        return LoggingEnabled && (Config.ShouldLogAll || Config.ShouldUseLog(type));
    }

}
