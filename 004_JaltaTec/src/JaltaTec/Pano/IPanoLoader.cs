/*
 * Loads panoramas without returning them, delivering one Pano per E_OnPanoLoaded event, and saves
 * any given sequence of panoramas.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace JaltaTec.Pano
{
    public interface IPanoLoader
    {
        public event Action<Pano> E_OnPanoLoaded;
        public void LoadPanos();

        public void SavePanos(IEnumerable<Pano> l_panos);
    }
}
