/*
 * Provides a scale ratio for a panorama image and caches it in memory and on disk.
 * ScaleImageIfRequired registers the path, reads a stored scale from a file named after
 * masterScaleId when one exists, and hands the value to ScaleImageIfNeeded. ScaleImageIfNeeded
 * calls OnImageScalingFinished right away, with the path and the scale joined by '|'. The handler
 * saves any scale other than 1 to a file named after the path, records it in RatiosHistory and
 * removes the pending request, which ends the waiting loop. GetMaxTextureSizeForPanoType gives a
 * texture size limit for each panorama type based on device memory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using JaltaTec.Pano;
using UnityEngine;
using Object = UnityEngine.Object;

public class ImageScaler : MonoSingleton<ImageScaler>
#pragma warning disable 618
{
    // We store the imagePaths which we request to scale
    // and remove them from this hashSet when finished scaling. 
    private static readonly HashSet<string> ScaleRequests = new HashSet<string>();
    /// <summary>
    /// Last known scale for each image path. Entries are overwritten on each new result and nothing
    /// here removes them.
    /// </summary>
    private static readonly Dictionary<string,float> RatiosHistory = new Dictionary<string,float>();

    private static void
        ScaleImageIfNeeded(string imagePath,  // This is our ID actuall
            string callbackObject, 
            string callbackMethod, 
            float masterScale, 
            int maxTextureSize) {
        // Path and scale travel as one string, for example "a.jpg|0.5". InvariantCulture keeps the
        // dot as the decimal separator so the handler's invariant parse reads the value back.
        MonoSingleton<ImageScaler>.Instance.
            OnImageScalingFinished(imagePath+"|"+masterScale.ToString(CultureInfo.InvariantCulture));
    }

    private static void ScaleImageIfNeeded(string imagePath, float masterScale,  int maxTextureSize) {
        ScaleImageIfNeeded(imagePath, MonoSingleton<ImageScaler>.Instance.gameObject.name, "OnImageScalingFinished", masterScale, maxTextureSize);
    }


    public static int GetMaxTextureSizeForPanoType(PanoType panoType)
    {
        switch (panoType)
        {
            case PanoType.SphericalMonoStandard:
            case PanoType.SphericalStereoStandard:
            case PanoType.SphericalMonoDepthmap:
            case PanoType.SphericalStereoDepthmap:
                // systemMemorySize is in megabytes, so 1025 MB or more allows the device's maximum
                // texture size and anything less is capped at 4096.
                if (SystemInfo.systemMemorySize >= 1025)
                    return SystemInfo.maxTextureSize;
                return 4096;
            case PanoType.CubeStripMonoHorizontal:
            case PanoType.CubeStripStereoHorizontal:
                int cubeSize = 4096;
                if (SystemInfo.systemMemorySize < 1025)
                    cubeSize = 2048; //better leave it on low margin that app will not crash
                // A horizontal strip holds six faces side by side, or twelve for stereo. For
                // example, a stereo strip on a low-memory device gives 12 * 2048 = 24576.
                int multiplier = panoType == PanoType.CubeStripMonoHorizontal ? 6 : 12;
                return multiplier * cubeSize;
            case PanoType.Unknown:
            case PanoType.VidSphericalMono:
            case PanoType.VidSphericalStereo:
                // Video and unknown types are rejected, and any unlisted value throws
                // ArgumentOutOfRangeException.
                throw new ArgumentException("Invalid PanoType for scaling", nameof(panoType));
            default:
                throw new ArgumentOutOfRangeException(nameof(panoType), panoType, null);
        }
    }

    public static async Task<float> ScaleImageIfRequired(string imagePath, string masterScaleId, int maxTextureSize, CancellationToken cancellationToken)
    {
        if (!ScaleRequests.Contains(imagePath))
            ScaleRequests.Add(imagePath);

        float masterScale = 1.0f;
        if(!masterScaleId.IsNullOrEmpty())
        {
            try
            {
                // A missing or unreadable scale file leaves masterScale at 1.
                if (File.Exists(masterScaleId+"_scale"))
                    masterScale = float.Parse(File.ReadAllText(masterScaleId + "_scale"));
            }
            catch (Exception) { } //not important
        }

        ScaleImageIfNeeded(imagePath, masterScale, maxTextureSize);

        // Polls every 100 ms until a ratio exists or the request is withdrawn. Cancelling the
        // token makes Task.Delay throw, which ends the wait with an exception.
        while (!RatiosHistory.ContainsKey(imagePath)  && ScaleRequests.Contains(imagePath))
        {
            await Task.Delay(100, cancellationToken);
        }

        return RatiosHistory[imagePath];
    }

    public void OnImageScalingFinished(string scaleRequestIdAndScale)
    {
        try
        {
            string[] parts = scaleRequestIdAndScale.Split('|');
            string scaleRequestId = parts[0];
            float scale = 1.0f;
            float.TryParse(parts[1], NumberStyles.Any,CultureInfo.InvariantCulture, out scale);
            //store the scale in file for next load
            if (Math.Abs(scale - 1.0f) > Single.Epsilon)
            {
                try
                {
                    File.WriteAllText(scaleRequestId+"_scale",scale.ToString());
                }
                catch (Exception) { } //not important
            }

            
            //check if was requested for scaling correct path
            ScaleRequests.Contains(scaleRequestId); //not important
            
            // The ratio is stored before the request is removed, so the polling loop finds a value
            // once it sees the request gone.
            RatiosHistory[scaleRequestId] = scale;
            ScaleRequests.Remove(scaleRequestId);
        }
        catch (Exception) { } //not important
    }


}
