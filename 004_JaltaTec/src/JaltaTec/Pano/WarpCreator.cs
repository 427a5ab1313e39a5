/*
 * Reads warp records from a JPEG's EXIF text. The first tag is tried and then the second, and a
 * value is used only if it is non-empty and starts with '$'. The text is split on '$', and every
 * record that Warp.TryParse accepts is returned in order. If any step fails, the result is an
 * empty list, never null.
 */
using System;
using System.Collections.Generic;

namespace JaltaTec.Pano
{
public class WarpCreator
{
	public static List<Warp> GetWarpsFromJPEGFile(string filePath)
	{
        if (ExifHelper.TryGetExifTagFromFile(filePath, 40091, out var exifTagValue) || ExifHelper.TryGetExifTagFromFile(filePath, 270, out exifTagValue))
        {
            if (CheckIfExifTagValueIsValid(exifTagValue))
            {
                return ParseToWarps(exifTagValue);
            }
        }

        return new List<Warp>();
    }

    private static bool CheckIfExifTagValueIsValid(string exifTagValue)
    {
        return !string.IsNullOrEmpty(exifTagValue) && exifTagValue.StartsWith("$");
    }

	private static List<Warp> ParseToWarps(string text)
	{
		List<Warp> warps = new List<Warp>();
		// RemoveEmptyEntries drops the empty piece before the leading '$' and any pieces between
		// repeated '$' characters.
		string[] records = text.Split(new[] { '$' }, StringSplitOptions.RemoveEmptyEntries);
		foreach (string record in records)
		{
			if (Warp.TryParse(record, out var warp))
			{
				warps.Add(warp);
			}
		}
		return warps;
	}
}
}
