using UnityEngine;

namespace JaltaTec.Settings
{
    /// <summary>
    /// Keeps the CPU level the app asks for: high while a pano loads, 0 once it is shown. Headsets
    /// clock their CPU by it; a desktop has no such control, so the level is only kept and logged.
    /// </summary>
    public static class PowerManager
    {
        private const int MaxCpuLevel = 3;

        private static int _cpuLevel;

        public static void RequestCpuLevel(int level)
        {
            level = Mathf.Clamp(level, 0, MaxCpuLevel);
            if (level == _cpuLevel)
                return;

            _cpuLevel = level;
            Debug.Log($"[PowerManager] CPU level {level}");
        }
    }
}
