// Stand-in for the UniGif library's first-frame decoder: the GIF's first frame is decoded by the served StbImageSharp
// package (through the Texture2D stand-in).
using UnityEngine;

public static class UniGif
{
    public static Texture2D GetFirstFrame(byte[] bytes, FilterMode filterMode, TextureWrapMode wrapMode)
    {
        var tex = new Texture2D(1, 1);
        if (!tex.LoadImage(bytes))
        {
            return null;
        }
        tex.filterMode = filterMode;
        tex.wrapMode = wrapMode;
        return tex;
    }
}
