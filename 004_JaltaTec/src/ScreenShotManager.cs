using System;
using System.Diagnostics;
using System.Collections;
using System.IO;
using JaltaTec.Pano;
using UnityEngine;

/// <summary>
/// Saves a JPG of what a camera renders and logs the capture to analytics.
/// </summary>
public static class ScreenShotManager
{
    private static string _directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                                                        "theViewer/Screenshots/");
    
    /// <summary>
    /// Calls to this method are compiled in only on Android and Windows standalone builds; on other
    /// platforms every call is removed.
    /// </summary>
    [Conditional("UNITY_ANDROID"), Conditional("UNITY_STANDALONE_WIN")]
    public static void TakeScreenShot(Camera camera)
    {
        Coroutiner.RunCoroutine(CaptureScreenshot(camera));
    }

    private static IEnumerator CaptureScreenshot(Camera camera)
    {
        // We should only read the screen buffer after rendering is complete
        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;
        
        RenderTexture renderTexture = new RenderTexture(width, height, 24);
        
        // The camera's previous target is kept and set back once it has rendered to this
        // texture.
        RenderTexture previousTarget = camera.targetTexture;
        camera.targetTexture = renderTexture;
        
        camera.Render();
        camera.targetTexture = previousTarget;
        
        RenderTexture.active = renderTexture;
        
        // Create a texture the size of the screen, RGB24 format
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        // Read screen contents into the texture
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        // Reset right after reading, so later code doesn't read from or draw to the capture
        // texture.
        RenderTexture.active = null;

        // Encode texture into JPG
        byte[] bytes = ImageConversion.EncodeToJPG(tex);
        UnityEngine.Object.Destroy(tex);

        if (!Directory.Exists(_directoryPath))
        {
            Directory.CreateDirectory(_directoryPath);
        }

        // Minutes and seconds are not zero-padded, and two shots within the same second share a
        // name, so the later one overwrites the earlier.
        File.WriteAllBytes(_directoryPath + "Screen_" + DateTime.UtcNow.ToString("yy_MM_dd_HH_m_s") + ".jpg", bytes);
        
        // Throws if no pano is being viewed; the gallery id may be null.
        KafkaAPI.LogEvent(new KafkaEvents.ScreenshotTaken(ContentManager.Instance.ViewedPano.Id, ContentManager.Instance.SelectedGallery?.Id));
        
        UnityEngine.Object.Destroy(renderTexture);
    }
}
