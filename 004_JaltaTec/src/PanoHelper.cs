/*
 * Static helpers for panoramas. They read warp and info spot data stored as JSON in an image's
 * EXIF comment, pick a pano layout from an image's aspect ratio, and list the image files in a
 * gallery folder. The EXIF path reads the tag, deserializes it with Newtonsoft.Json and copies
 * only the two spot lists into an existing pano.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using JaltaTec.Pano;
using UnityEngine;

public static class PanoHelper
{
    // EXIF XPComment tag (0x9C9C)
    private const int XpCommentTag = 40092;

    /// <summary>
    /// Returns false, leaving destinationPano untouched, when the tag is missing or the JSON fails
    /// to parse or parses to null. On success it overwrites both Warps and InfoSpots, replacing a
    /// missing list with an empty one, and keeps every other field of destinationPano.
    /// </summary>
    public static bool TryLoadPanoDataFromExif(string imagePath, Pano destinationPano)
    {
        string timelineJson;
        if (!ExifHelper.TryGetExifTagFromFile(imagePath, XpCommentTag, out timelineJson))
            return false;

        Pano readPano;
        if (!TryGetPanoFromJson(timelineJson, out readPano) || readPano == null)
            return false;
        if (readPano.Warps != null)
            destinationPano.Warps = readPano.Warps;
        else
            destinationPano.Warps = new List<Warp>();

        if (readPano.InfoSpots != null)
            destinationPano.InfoSpots = readPano.InfoSpots;
        else
            destinationPano.InfoSpots = new List<InfoSpot>();

        return true;
    }

    public static PanoType GetPanoTypeBasedOnTexture(Texture2D texture)
    {
        if (texture == null)
            throw new Exception($"Cannot get {typeof(PanoType)} based on null {typeof(Texture2D)}");

        // The float cast keeps the division fractional: a 6144 by 1024 texture gives a ratio of 6
        // and so the cube strip mono type.
        return GetPanoTypeBasedOnImageRatio((float)texture.width / texture.height);
    }

    /// <summary>
    /// Mathf.Approximately allows only a tiny tolerance, so a ratio such as 1.999 or 3 matches none
    /// of the cases and falls back to spherical mono.
    /// </summary>
    public static PanoType GetPanoTypeBasedOnImageRatio(float ratio)
    {
        if (Mathf.Approximately(ratio, 2))
        {
            return PanoType.SphericalMonoStandard;
        }

        if (Mathf.Approximately(ratio, 1))
        {
            return PanoType.SphericalStereoStandard;
        }

        if (Mathf.Approximately(ratio, 6))
        {
            return PanoType.CubeStripMonoHorizontal;
        }

        if (Mathf.Approximately(ratio, 12))
        {
            return PanoType.CubeStripStereoHorizontal;
        }

        return PanoType.SphericalMonoStandard;
    }

    private static bool TryGetPanoFromJson(string jsonValue, out Pano pano)
    {
        pano = null;

        try
        {
            // A null or empty string deserializes to a null pano while still returning true, so
            // the caller checks readPano for null.
            pano = JsonConvert.DeserializeObject<Pano>(jsonValue);
            return true;
        }
        catch (Exception)
        {
        }

        return false;
    }


    /// <summary>
    /// This method gets the texure paths of all pano gallery image in the given directory
    /// </summary>
    public static List<string> GetPanoTexturePaths(string panoTexturesPath)
    {
        try
        {
            // A missing folder is created and reported as empty rather than treated as an error.
            if (!Directory.Exists(panoTexturesPath))
            {
                Directory.CreateDirectory(panoTexturesPath);
                return new List<string>();
            }

            List<string> filePaths = new List<string>();
            // Only files directly in the folder are listed, and a file is kept when its extension
            // is .jpg, .jpeg or .png in any letter case. Any exception yields an empty list.
            foreach (string f in Directory.GetFiles(panoTexturesPath))
            {
                if (f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                    f.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
                    f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
                    filePaths.Add(f);
            }

            return filePaths;
        }
        catch
        {
            return new List<string>();
        }
    }
}
