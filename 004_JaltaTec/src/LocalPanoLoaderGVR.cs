/*
 * On Windows, adds pano images found in a VRTours folder under the user's Downloads folder to the
 * cached panos. It finds the folder through the Shell32 known-folder API. It waits for the cached
 * panos to load first. It then creates panos for image paths not already used, links warps between
 * panos by name, and saves the list after each success. The local-panos event fires once every
 * creation callback has returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using JaltaTec;
using JaltaTec.Pano;

using Debug = UnityEngine.Debug;
using UnityEngine;

/// <summary>
/// Class for finding spheric panos in the VRTours folder inside the user's Downloads folder on PC.
/// </summary>
public class LocalPanoLoaderGVR : LocalPanoLoader
{
	[DllImport("Shell32.dll", EntryPoint = "SHGetKnownFolderPath")]
	static extern int SHGetKnownFolderPath(
		[MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
		uint dwFlags,
		IntPtr hToken,
		out IntPtr ppszPath); // API uses CoTaskMemAlloc

	/// <summary>
	/// Returns null when the shell call fails. Otherwise it returns the Downloads path combined
	/// with "VRTours".
	/// </summary>
	private string panoTexturesPath
	{
		get
		{
			IntPtr pszPath;

			// P/Invoke returns path in unmanaged memory
			if (SHGetKnownFolderPath(new Guid("{374DE290-123F-4565-9164-39C4925E467B}") /* KnownFolder_Downloads */, 0, IntPtr.Zero, out pszPath) != 0)
			{
				// Uh oh. Found nothing.
				return null;
			}

			// Marshal to managed string
			return Path.Combine(Marshal.PtrToStringUni(pszPath), "VRTours");
		}
	}

    public override void LoadPanos()
    {
        // Routes the cached-panos event into LoadLocalPanos instead of forwarding it straight out.
        // This way the folder scan runs after the cache is read.
        e_onAllCachedPanosLoaded += LoadLocalPanos;
        LoadCachedPanos();
    }

	/// <summary>
	/// Loads the panos found in the local tours folder that aren't loaded yet and links their warps.
	/// </summary>
	private void LoadLocalPanos(List<Pano> loadedPanos)
	{
        // When local content is not allowed, the cached list is passed on unchanged.
        if (!AppSettings.CanLoadLocalContent)
        {
            e_onLocalPanosLoaded.InvokeIfNotNull(loadedPanos);
            return;
        }

        int numberOfLoadedPanos = 0;
        int numberOfPanos = 0;
        // Skips any image path that a loaded pano already uses as one of its images.
        var panosToLoad = PanoHelper.GetPanoTexturePaths(panoTexturesPath)
                              .Where(texPath => !loadedPanos.Any(pano => pano.Images.Any(image => image.FilePath == texPath)))
                              .ToArray();

		numberOfPanos = panosToLoad.Length;
        if (numberOfPanos == 0)
        {
            e_onLocalPanosLoaded.InvokeIfNotNull(loadedPanos);
            return;
        }

		// Runs once per creation. A null pano is a failed creation: it still counts toward the
		// total but is not added.
		Action<Pano> panoOnLoaded = pano =>
		{
			numberOfLoadedPanos++;
			if (pano != null)
			{
				loadedPanos.Add(pano);
                SavePanos(loadedPanos);
                e_onPanoLoaded.InvokeIfNotNull(pano);
			}

            //hook up warps that we can, regardless of success
			foreach (var p in loadedPanos)
            {
                // Only FILE-source panos are linked. For the new pano, its unset warps are
                // resolved by name among all loaded panos. Every pano's unset warp whose
                // DestinationId equals the new pano's name is pointed at it. Example: if A warps
                // to "B" and B loads later, A's warp now reaches B.
                if (pano != null && p.Source == ViewableSource.FILE)
                {
                    if(pano.Id == p.Id)
                    {
                        foreach (var warp in p.Warps)
                        {
                            if (warp.DestinationPanoramic.IsNull())
                            {
                                Pano warpDestinationCandidate = GetPanoByName(warp.DestinationId, loadedPanos);
                                if (warpDestinationCandidate!=null)
                                {
                                    warp.DestinationPanoramic = warpDestinationCandidate;

                                }
                            }
                        }
                    }
                    foreach (var warp in p.Warps)
                    {
                        if (warp.DestinationPanoramic.IsNull() && warp.DestinationId == pano.Name)
                        {
                            warp.DestinationPanoramic = pano;
                        }
                    }
                }
            }

			// Fires once every callback has arrived, successful or not.
			if (numberOfLoadedPanos >= numberOfPanos)
			{
				e_onLocalPanosLoaded.InvokeIfNotNull(loadedPanos);
				loadedPanos = null;
			}
		};

        for (var i = 0; i < panosToLoad.Length; i++)
		{
            RuntimePanoCreator.Instance.CreateAsync(panosToLoad[i], panoOnLoaded, false);
		}
	}

    /// <summary>
    /// Linear search that returns the first pano with that exact name, or null if none matches.
    /// </summary>
    private Pano GetPanoByName(string panoName, List<Pano> loadedPanos)
	{
		foreach (Pano pano in loadedPanos)
		{
			if (pano.Name == panoName)
			{
				return pano;
			}
		}
		return null;
	}
}
