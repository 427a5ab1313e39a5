namespace JaltaTec.Pano
{
    public static partial class PanoLoader
    {
        private static IPanoLoader _relayedLoader;

        /// <summary>
        /// Runs the local pano loader: each pano it restores or finds on disk is raised again as
        /// <see cref="E_OnPanoLoaded"/>, which ContentLoader passes on to the library.
        /// </summary>
        private static void LoadLocalPanos()
        {
            if (_relayedLoader != localPanoLoader)
            {
                _relayedLoader = localPanoLoader;
                localPanoLoader.E_OnPanoLoaded += pano => E_OnPanoLoaded?.Invoke(pano);
            }

            localPanoLoader.LoadPanos();
        }
    }
}
