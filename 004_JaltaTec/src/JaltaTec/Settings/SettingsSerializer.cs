/*
 * Persists SharedSettings as JSON at a fixed path and lets subclasses add their own settings
 * through two virtual hooks, which always run after the shared part. Loading reads the file if it
 * exists; otherwise it creates defaults, makes the folder and saves them, logging instead of
 * throwing if that save fails. In both cases E_OnSharedSettingsLoaded then receives the resulting
 * object.
 */
using System;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using DG.Tweening;

namespace JaltaTec.Settings 
{
    public class SettingsSerializer 
    {
        SharedSettings sharedSettings;
        readonly string sharedSettingsJsonPath = "sdcard/jaltaTec/Settings/SharedSettings.json";
        
        public event Action<SharedSettings> E_OnSharedSettingsLoaded;

        protected virtual void LoadSpecificSettings() { }

        protected virtual void SaveSpecificSettings() { }

        public void SaveSettings()
        {
            SaveSharedSettings();
            SaveSpecificSettings();
        }


        public void LoadSettings()
        {
            LoadSharedSettings();
            LoadSpecificSettings();
        }

        void SaveSharedSettings()
        {
            var jsonString = JsonConvert.SerializeObject(sharedSettings);
            File.WriteAllText(sharedSettingsJsonPath, jsonString);
        }

        void LoadSharedSettings()
        {
            if (File.Exists(sharedSettingsJsonPath))
            {
                LoadSharedSettingsFromJson();
            }
            else
            {
                CreateDefaultSharedSettingsWithJson();
            }

            // Raised on both branches, so subscribers get defaults even when writing them failed.
            if(E_OnSharedSettingsLoaded != null)
                E_OnSharedSettingsLoaded(sharedSettings);
        }

        void LoadSharedSettingsFromJson()
        {
            var jsonString = File.ReadAllText(sharedSettingsJsonPath);
            sharedSettings = JsonConvert.DeserializeObject<SharedSettings>(jsonString);
        }

        void CreateDefaultSharedSettingsWithJson()
        {
            sharedSettings = new SharedSettings();

            try
            {
                CreateSharedSettingsJsonFile();
                // Runs SaveSpecificSettings as well, before LoadSpecificSettings has run for this
                // load.
                SaveSettings();
            }
            catch (Exception e)
            {
                Debug.LogError($"Cannot save settings to JSON: {e.Message}");
            }
        }

        /// <summary>
        /// Only the folder is created here; CreateDirectory does nothing if it already exists, and
        /// the file itself is written by SaveSharedSettings.
        /// </summary>
        void CreateSharedSettingsJsonFile()
        {
            var directory = Path.GetDirectoryName(sharedSettingsJsonPath);
            Directory.CreateDirectory(directory);
        }
    }
}
