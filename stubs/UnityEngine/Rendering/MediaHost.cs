// Host side of the media stand-ins (not a Unity API): blank assets for Engine.FillReferences and the Downloads folder
// the native Shell32 shim reports.
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EngineHost
{
    public static class MediaHost
    {
        // For Engine.BlankAssetFactory: a 4x4 white texture, a sprite of one, a material, a shader, one second of silence.
        public static Object Blank(Type t)
        {
            if (t == typeof(Texture2D) || t == typeof(Texture))
            {
                return WhiteTexture();
            }
            if (t == typeof(Sprite))
            {
                return Sprite.Create(WhiteTexture(), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            }
            if (t == typeof(Material))
            {
                return new Material(Shader.Find("Standard"));
            }
            if (t == typeof(Shader))
            {
                return Shader.Create("Standard");
            }
            if (t == typeof(AudioClip))
            {
                return AudioClip.Create("", 44100, 1, 44100, false);
            }
            if (t == typeof(RenderTexture))
            {
                return new RenderTexture(256, 256, 24);
            }
            return null;
        }

        static Texture2D WhiteTexture()
        {
            var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            tex.SetPixels32(Array.ConvertAll(new Color32[16], _ => (Color32)Color.white));
            tex.Apply();
            return tex;
        }

        [DllImport("libc", EntryPoint = "setenv")]
        static extern int SetEnv(string name, string value, int overwrite);

        [DllImport("libc", EntryPoint = "unsetenv")]
        static extern int UnsetEnv(string name);

        // The Shell32 shim reads THEVIEWER_DOWNLOADS_DIR from the process environment, which
        // Environment.SetEnvironmentVariable does not change on Linux; this does (null: back to $HOME/Downloads).
        public static void SetDownloadsFolder(string folder)
        {
            Environment.SetEnvironmentVariable("THEVIEWER_DOWNLOADS_DIR", folder);
            if (folder == null)
            {
                UnsetEnv("THEVIEWER_DOWNLOADS_DIR");
            }
            else
            {
                SetEnv("THEVIEWER_DOWNLOADS_DIR", folder, 1);
            }
        }
    }
}
