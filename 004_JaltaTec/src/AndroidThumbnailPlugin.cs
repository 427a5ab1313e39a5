/*
 * Bridges thumbnail requests to a Java class through Unity's JNI wrappers. The constructor looks
 * up the current Android activity and the Java creator class. Each create call forwards the
 * request fields as static-call arguments, and Dispose releases both Java references.
 */
using JaltaTec.Pano;
using UnityEngine;

public class AndroidThumbnailPlugin : IThumbnailPlugin
{

    private AndroidJavaObject activityObject; // object of type android.app.Activity
    private AndroidJavaClass thumbnailCreatorClass; //class that creates thumbnail with android api



    public AndroidThumbnailPlugin()
    {
        using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            activityObject = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        }

        thumbnailCreatorClass = new AndroidJavaClass("co.jaltatecutils.viewerplugin.ThumbnailCreator");
    }

    public string CreateThumbnail(ThumbnailRequest request)
    {
        // The Java side returns one '|'-delimited string that ThumbnailPlugin parses, and the
        // argument order must match the Java method signature.
        return thumbnailCreatorClass.CallStatic<string>("CreateThumbnail", request.InputImagePath, request.OutputThumbnailPath, request.ThumbnailWidth, request.ThumbnailHeight, request.UseFilter);
    }

    public void CreateThumbnailAsync(ThumbnailRequest request)
    {
        // The last argument names the C# method the Java side calls on completion. Results arrive
        // through ThumbnailPlugin.OnAsyncThumbnailOperationFinished.
        thumbnailCreatorClass.CallStatic("CreateThumbnailAsync", request.InputImagePath, request.OutputThumbnailPath, request.ThumbnailWidth, request.ThumbnailHeight, request.UseFilter, ThumbnailPlugin.ON_ASYNC_THUMBNAIL_CREATOPM_FINISHED_METHOD_NAME);
    }

    public void Dispose()
    {
        thumbnailCreatorClass.Dispose();
        activityObject.Dispose();
    }
}
