/*
 * Passes pano resizing to a Java class on Android through Unity's JNI wrappers. The constructor
 * fetches the current activity and a handle to the Java resizer class, the two resize methods
 * forward a request's fields to its static methods, and Dispose releases both Java references.
 */
using UnityEngine;

public class AndroidPanoResizerPlugin : IPanoResizerPlugin
{
    public AndroidPanoResizerPlugin()
    {
        using (AndroidJavaClass unityActivityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            _activityObject = unityActivityClass.GetStatic<AndroidJavaObject>("currentActivity");
        }

        _panoResizerClass = new AndroidJavaClass("co.jaltatecutils.viewerplugin.PanoResizer");
    }

    public void Dispose()
    {
        _activityObject.Dispose();
        _panoResizerClass.Dispose();
    }

    public string ResizePano(PanoResizeRequest request)
    {
        return _panoResizerClass.CallStatic<string>("ResizePano", request.InputPath, request.OutputPath, request.MaxSize, request.UseFilter);
    }

    public void ResizePanoAsync(PanoResizeRequest request)
    {
        // The final argument names PanoResizer.OnAsyncPanoResized, the method that parses the
        // pipe-separated result for this request.
        _panoResizerClass.CallStatic("ResizePanoAsync", request.InputPath, request.OutputPath, request.MaxSize, request.UseFilter, "OnAsyncPanoResized");
    }

    private readonly AndroidJavaObject _activityObject;
    private readonly AndroidJavaClass _panoResizerClass;
}
