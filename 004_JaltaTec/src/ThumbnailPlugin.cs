using System.Collections.Generic;
using JaltaTec.Pano;
using UnityEngine;

public class ThumbnailPlugin : MonoSingleton<ThumbnailPlugin>
{
    /// <summary>
    /// DO NOT RENAME. This method name is called from Android java plugin
    /// </summary>
    public const string ON_ASYNC_THUMBNAIL_CREATOPM_FINISHED_METHOD_NAME = "OnAsyncThumbnailOperationFinished";
    private IThumbnailPlugin platformPlugin;
    private Dictionary<string, ThumbnailRequest> thumbnailRequests = new Dictionary<string, ThumbnailRequest>(); //used for retrieving operation callbacks, key is input image path

    protected override void InitializeInstance()
    {
#if UNITY_ANDROID
        platformPlugin = new AndroidThumbnailPlugin();
#elif UNITY_STANDALONE_WIN || UNITY_EDITOR
        platformPlugin = new WindowsThumbnailPlugin();
#endif

    }

    public static ThumbnailResponse CreateThumbnail(ThumbnailRequest request)
    {
        return Instance.CreatThumbnail_Instance(request);
    }

    public static void CreateThumbnailAsync(ThumbnailRequest request)
    {

        Instance.CreateThumbnailAsync_Instance(request);
    }

    /// <summary>
    /// Blocking method which creates a thumbnail and returns a response
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    ThumbnailResponse CreatThumbnail_Instance(ThumbnailRequest request)
    {
        var outputParams = new OutputParams(platformPlugin.CreateThumbnail(request));
        return new ThumbnailResponse(outputParams.PanoType, outputParams.IsOperationSuccessful);
    }
    /// <summary>
    /// Async method which processes the thumbnail creation request passed into it
    /// </summary>
    /// <param name="request"></param>
    void CreateThumbnailAsync_Instance(ThumbnailRequest request)
    {
        thumbnailRequests.Add(request.InputImagePath, request);
        platformPlugin.CreateThumbnailAsync(request);
    }
    /// <summary>
    /// Method called when plugin finishes <see cref="CreateThumbnailAsync(ThumbnailRequest)"/> operation
    /// </summary>
    /// <param name="parameters"></param>
    public void OnAsyncThumbnailOperationFinished(string parameters)
    {
        var outputParams = new OutputParams(parameters);

        var request = thumbnailRequests[outputParams.InputImagePath];
        var response = new ThumbnailResponse(outputParams.PanoType, outputParams.IsOperationSuccessful);
        request.E_OnOperationFinished(response);
        thumbnailRequests.Remove(outputParams.InputImagePath);
    }

    private void OnDestroy()
    {
        platformPlugin.Dispose();
    }

    public static void Log(string message)
    {
#if UNITY_ANDROID
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject logger = new AndroidJavaObject("co.jaltatecutils.viewerplugin.Logger", jo);
        logger.Call<string>("Log", message);
#endif
    }

    class OutputParams
    {
        public bool IsOperationSuccessful;
        public string InputImagePath;
        public float PanoRatio;
        public PanoType PanoType;

        string m_paramString;

        public OutputParams(string paramString)
        {
            Debug.Log(paramString);
            this.m_paramString = paramString;
            var values = paramString.Split('|');

            for (int i = 0; i < values.Length; i++)
            {
                Debug.Log($"Param {i}: {values[i]}");
            }

            /*
        * IS_SUCCESSFUL|INPUT_IMAGE_PATH|PanoRatio
        */
            bool success = bool.TryParse(values[0].ToString(), out IsOperationSuccessful);
            Debug.Log($"Parsing success: {success}");

            this.InputImagePath = values[1];

            if (IsOperationSuccessful) //operation was succesful
            {
                PanoRatio = float.Parse(values[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                this.PanoType = PanoHelper.GetPanoTypeBasedOnImageRatio(this.PanoRatio);
            }
            else //operation failed - string contains message
            {
                Debug.Log(values[2]);
            }

            UnityEngine.Debug.LogFormat("Created pano type: {0}, ratio was: {1}", this.PanoType, this.PanoRatio);
        }

        public override string ToString()
        {
            return m_paramString;
        }
    }
}
