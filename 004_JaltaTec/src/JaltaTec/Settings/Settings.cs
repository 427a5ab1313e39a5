using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace JaltaTec.Settings
{
    /// <summary>
    /// Base of a settings class kept as one JSON file: Load reads it back, falling back to the
    /// defaults of a new instance, and Save writes it whole.
    /// </summary>
    public abstract class Settings<T> where T : Settings<T>, new()
    {
        /// <summary>
        /// A missing, empty or unreadable file gives a new instance with its defaults, which is
        /// written at once so the file exists from then on.
        /// </summary>
        public static T Load(string path)
        {
            T settings = null;
            if (File.Exists(path))
            {
                try
                {
                    settings = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
                }
                catch (Exception e)
                {
                    Debug.LogError($"Cannot read settings from {path}: {e.Message}");
                }
            }

            if (settings == null)
            {
                settings = new T();
                Save(settings, path);
            }

            return settings;
        }

        /// <summary>
        /// Writes the whole object, creating the folder when needed; a failure is only logged and
        /// the values stay in memory.
        /// </summary>
        public static void Save(T settings, string path)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(settings, Formatting.Indented));
            }
            catch (Exception e)
            {
                Debug.LogError($"Cannot save settings to {path}: {e.Message}");
            }
        }
    }
}
