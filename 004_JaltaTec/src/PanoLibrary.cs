/*
 * Finds a pano in the library by the file path of its main image. It scans the content in order
 * and returns the first match.
 */
using UnityEngine;
using JaltaTec.Pano;

public class PanoLibrary : PanoramicLibrary<Pano>
{
    public bool TryGetPano(string imagePath, out Pano pano) {
        pano = null;

        for (var i = 0; i < content.Count; i++) {
            pano = content[i];

            if (pano.Image != null && pano.Image.FilePath == imagePath) {
                return true;
            }
        }

        return false;
    }
}
