namespace JaltaTec.Settings
{
    /// <summary>
    /// Developer-mode settings; the dev panel edits them in memory and only its Save button writes
    /// them to the dev settings file.
    /// </summary>
    public class DevSettings : Settings<DevSettings>
    {
        /// <summary>
        /// Eye texture scale while viewing a pano and while the HUD is open.
        /// </summary>
        public float RenderScale { get; set; } = 1f;
        public float RenderScaleHUD { get; set; } = 1f;
        public float ViewportScale { get; set; } = 1f;

        /// <summary>
        /// Anti-aliasing sample count: 0, 2, 4 or 8.
        /// </summary>
        public int Msaa { get; set; } = 4;

        /// <summary>
        /// Pano textures get mipmaps with trilinear filtering, and 16x anisotropic filtering when
        /// Aniso is set.
        /// </summary>
        public bool MipMaps { get; set; } = true;
        public bool Aniso { get; set; }

        /// <summary>
        /// Head rotation follows the gyro at (11 - GyroSmoothing) per second, so a higher value is
        /// smoother and slower.
        /// </summary>
        public float GyroSmoothing { get; set; } = 5f;

        public bool FpsDisplay { get; set; }
        public bool PirateMode { get; set; }
        public bool DisableDepthmaps { get; set; }
        public bool ConnectionStatusDisplay { get; set; }
        public bool NotifyLoadTimes { get; set; }
        public bool SharedExperienceEnabled { get; set; } = true;
        public bool TransparentSpotDebugEnabled { get; set; }
        public bool UseSystemDownloader { get; set; }
        public bool MaxFPSMode { get; set; }
    }
}
