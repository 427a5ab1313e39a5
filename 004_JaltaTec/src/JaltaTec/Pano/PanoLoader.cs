using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JaltaTec;
using JaltaTec.Settings;
using UnityEngine;
using UnityEngine.Networking;

namespace JaltaTec.Pano
{
    /// <summary>
    /// Loads Panos from file system
    /// </summary>
    public static partial class PanoLoader
    {
        private static IPanoLoader localPanoLoader;

        /// <summary>
        /// Creates the local pano loader if needed and loads the local panos
        /// </summary>
        public static void LoadPanos()
        {
            // The loader is created once and reused by later calls.
            if (localPanoLoader == null)
            {
                localPanoLoader = new LocalPanoLoaderGVR();
            }
            LoadLocalPanos();
        }

        /// <summary>
        /// Saves the panos through the local pano loader
        /// </summary>
        public static void SavePanos(IEnumerable<Pano> l_panos)
        {
            // LoadPanos must have run first; before that the loader is null.
            localPanoLoader.SavePanos(l_panos);
        }


        public static event Action<Pano> E_OnPanoLoaded;
    }
}
