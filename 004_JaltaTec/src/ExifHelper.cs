/*
 * Reads one EXIF tag from an image file. Any exception from opening or reading the file becomes
 * false, with a null value.
 */
using ExifLib;
using System;

public static class ExifHelper
{
    public static bool TryGetExifTagFromFile(string filePath, ushort tag, out string tagValue)
    {
        try
        {
            var reader = new ExifReader(filePath);
            return reader.GetTagValue(tag, out tagValue);
        }
        catch (Exception)
        {
            tagValue = null;
            return false;
        }
    }
}
