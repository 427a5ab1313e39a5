/*
 * Loads a spherical pano that has a depthmap into memory by chaining callbacks. It loads the first
 * depthmap texture, then the first pano image, then every image spot one at a time, then each
 * animation spot's frames one at a time, left eye before right eye. Each step is started only from
 * the resolve handler of the step before it, so the requests run strictly in sequence. The fields
 * hold the pano and the queues that this chain shares. When the last frame resolves, one response
 * is sent. It reports success if the pano's loading state ends as Loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

using JaltaTec.Settings;
using JaltaTec;
using JaltaTec.Pano;

/// <summary>
/// A process that is run once per load request. All of its state belongs to the single request that
/// Run stores.
/// </summary>
public class DepthmapPanoLoader : LoadPanoIntoMemoryProcess
{
    #region Fields

    /// <summary>
    /// Taken from the request in Run. Every later step reads or writes this same pano.
    /// </summary>
    protected Pano pano;
    /// <summary>
    /// Rebuilt from pano.ImageSpots when the image spot stage starts. Each resolve handler dequeues
    /// the next entry from it.
    /// </summary>
    private Queue<ImageSpot> _imageSpotsQueue = new Queue<ImageSpot>();
    /// <summary>
    /// Rebuilt from pano.AnimationSpots when the variant stage starts.
    /// </summary>
    private Queue<AnimationSpot> _variantsQueue = new Queue<AnimationSpot>();
    private bool _allImageSpotsLoaded = true;
    private bool _isPanoTextureLoaded = false;

    #endregion


    #region Properties

    /// <summary>
    /// Casts the base Request with "as". If the stored request is a different subtype, this returns
    /// null.
    /// </summary>
    protected LoadSphericalPanoWithDepthmapIntoMemoryRequest request
    {
        get => Request as LoadSphericalPanoWithDepthmapIntoMemoryRequest;
        set => Request = value;
    }

    #endregion


    #region Methods

    /// <summary>
    /// Precondition: the request must be a LoadSphericalPanoWithDepthmapIntoMemoryRequest. Any
    /// other subtype becomes null here, and reading request.Pano in the overload below then throws.
    /// </summary>
    public override void Run(LoadPanoIntoMemoryRequest request)
    {
        LoadSphericalPanoWithDepthmapIntoMemoryRequest req = request as LoadSphericalPanoWithDepthmapIntoMemoryRequest;
        Run(req);
    }

    public async void Run(LoadSphericalPanoWithDepthmapIntoMemoryRequest request)
    {
        // Stored first because every later step reads request.IsOperationAsync through the
        // property.
        this.request = request;
        pano = request.Pano;

        // Set the Pano's loading status to IsLoading (probably unnecessary, since
        // pano.LoadingState gets set to IsLoading inside the Pano.Image.Texture setter).
        pano.LoadingState = LoadingState.IsLoading;

        LoadDepthmapTextureViaPlugin();
    }

    private void LoadDepthmapTextureViaPlugin()
    {

        // Only the first depthmap is loaded, so pano.Depthmaps must hold at least one entry.
        Picture depthmap = pano.Depthmaps[0];

        // Create a LoadPictureDataRequest for the depthmap, with mipmaps, filter mode
        // and anisotropic filtering taken from the dev settings.
        LoadPictureDataRequest depthmapTextureRequest =
            new LoadPictureDataRequest(depthmap, request.IsOperationAsync, SettingsManager.CurrentDevSettings.MipMaps, true,
                                       SettingsManager.CurrentDevSettings.MipMaps ? FilterMode.Trilinear : FilterMode.Bilinear,
                                       SettingsManager.CurrentDevSettings.Aniso ? 16 : 0);

        // Continue with the pano texture once the depthmap has loaded.
        depthmapTextureRequest.E_OnRequestResolved += OnDepthmapTextureLoaded;

        // Create and run the LoadPictureDataProcess.
        RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(depthmapTextureRequest);
    }

    private void LoadPanoTextureViaPlugin()
    {

        // Only the first image is loaded, so pano.Images must be non-empty.
        Picture panoImage = pano.Images[0];

        // Create a LoadPictureDataRequest for the pano image, with mipmaps, filter mode
        // and anisotropic filtering taken from the dev settings.
        LoadPictureDataRequest panoTextureRequest =
            new LoadPictureDataRequest(panoImage, request.IsOperationAsync, SettingsManager.CurrentDevSettings.MipMaps, true,
                                       SettingsManager.CurrentDevSettings.MipMaps ? FilterMode.Trilinear : FilterMode.Bilinear,
                                       SettingsManager.CurrentDevSettings.Aniso ? 16 : 0);

        // Continue with the image spots once the pano texture has loaded.
        panoTextureRequest.E_OnRequestResolved += OnPanoTextureLoaded;

        // Create and run the LoadPictureDataProcess.
        RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(panoTextureRequest);
    }

    private void OnPanoTextureLoaded(LoadPictureDataResponse panoTextureLoadResponse)
    {
        pano.LoadingState = LoadingState.Loaded;

        // Set pano.LoadingState to Loaded or NotLoaded, depending on whether the
        // pano.ImageTexture was successfully loaded.
        bool success = panoTextureLoadResponse.IsOperationSuccessful;
        // This overwrites both the line above and the state set after the depthmap loads. As a
        // result, the final success check in OnAllVariantsLoaded depends on this pano texture
        // result.
        pano.LoadingState = success ? LoadingState.Loaded : LoadingState.NotLoaded;

        // Load the pano's image spots (ie, icons) now that the texture is loaded.
        LoadImageSpots();
    }

    private void OnDepthmapTextureLoaded(LoadPictureDataResponse depthmapTextureLoadResponse)
    {
        // Set pano.LoadingState to Loaded or NotLoaded, depending on whether the
        // depthmap texture was successfully loaded.
        bool success = depthmapTextureLoadResponse.IsOperationSuccessful;
        // This state stands only until the pano texture resolves and sets it again.
        pano.LoadingState = success ? LoadingState.Loaded : LoadingState.NotLoaded;

        // Load the pano's normal image texture.

        LoadPanoTextureViaPlugin();
    }

    /// <summary>
    /// Builds a texture of the target size with a mip chain and fills mip level 0 by bilinear
    /// sampling. It samples the source at normalized coordinates. Example: with targetWidth 4,
    /// pixel index 5 gives x = 0.25 * (5 % 4) = 0.25 and y = 0.25 * (5 / 4) = 0.25.
    /// </summary>
    private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
        Color[] rpixels = result.GetPixels(0);
        float incX = (1.0f / (float)targetWidth);
        float incY = (1.0f / (float)targetHeight);
        for (int px = 0; px < rpixels.Length; px++)
        {
            rpixels[px] = source.GetPixelBilinear(incX * (px % targetWidth), incY * Mathf.Floor((px / targetWidth)));
        }

        result.SetPixels(rpixels, 0);
        result.Apply();
        return result;
    }
    private void LoadImageSpots()
    {
        // A null ImageSpots list is treated as empty, so the chain goes straight on to the
        // variants.
        _imageSpotsQueue = new Queue<ImageSpot>(pano.ImageSpots ?? new List<ImageSpot>());
        LoadNextImageSpot();
    }

    private void LoadNextImageSpot()
    {
        // Called once at the start and then once from each spot's resolve handler. It ends by
        // handing off to the variant stage.
        if (_imageSpotsQueue.Count > 0)
        {
            LoadImageSpotTexture(_imageSpotsQueue.Dequeue());
        }
        else
        {
            OnAllImageSpotsLoaded();
        }
    }

    private void LoadImageSpotTexture(ImageSpot imageSpot)
    {
        //  Create a Load Picture Data Request.
        LoadPictureDataRequest loadPictureDataRequest;

        // The case-insensitive check means "image/PNG" also matches. PNG spots always load
        // synchronously with fixed settings: mipmaps on, bilinear filtering, anisotropic level 1,
        // and the fourth flag false. They ignore the dev settings.
        if (imageSpot.Image.Mime.ToLower().Contains("/png"))
        {
            loadPictureDataRequest =
                new LoadPictureDataRequest(imageSpot.Image, false, true, false, FilterMode.Bilinear, 1);
        }
        else
        {
            loadPictureDataRequest =
                new LoadPictureDataRequest(imageSpot.Image, request.IsOperationAsync, SettingsManager.CurrentDevSettings.MipMaps, true,
                                           SettingsManager.CurrentDevSettings.MipMaps ? FilterMode.Trilinear : FilterMode.Bilinear,
                                           SettingsManager.CurrentDevSettings.Aniso ? 16 : 0);
        }

        // Add an OnRequestResolved event handler for the LoadPictureDataRequest request.
        loadPictureDataRequest.E_OnRequestResolved += (LoadPictureDataResponse response) =>
        {
            // A failed spot does not stop the chain. It keeps its previous loading state and the
            // next spot is loaded anyway.
            if (!response.IsOperationSuccessful)
            {
                _allImageSpotsLoaded = false;
            }
            imageSpot.Image.LoadingState = response.IsOperationSuccessful ? LoadingState.Loaded : imageSpot.Image.LoadingState;
            LoadNextImageSpot();
        };

        // Run the LoadPictureDataProcess.
        RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(loadPictureDataRequest);
    }

    private void OnAllImageSpotsLoaded()
    {
        LoadVariants();
    }

    private void SendResponse(bool isOperationSuccessful)
    {
        // The response carries an empty string and 0 as its fixed extra values.
        LoadSphericalPanoWithDepthmapIntoMemoryResponse response = new LoadSphericalPanoWithDepthmapIntoMemoryResponse(request,
                                                                                    isOperationSuccessful, "",
                                                                                    0);

        // Resolve runs before OnProcessFinished, so the request's listeners see the response
        // before the process reports that it is done.
        request.Resolve(response);
        OnProcessFinished();
    }

    private void LoadVariants()
    {
        // Each animation spot counts as one variant, and its frames are loaded before the next
        // variant starts.
        _variantsQueue = new Queue<AnimationSpot>(pano.AnimationSpots);
        LoadNextVariant();
    }

    private void LoadNextVariant()
    {
        if (_variantsQueue.Count > 0)
            LoadVariant(_variantsQueue.Dequeue());
        else
            OnAllVariantsLoaded();
    }

    private void OnAllVariantsLoaded()
    {
        // Success is judged only by the pano's own loading state. Failures of image spots or
        // frames do not affect it.
        SendResponse(pano.LoadingState == LoadingState.Loaded);
    }

    /// <summary>
    /// Shared by all variants and replaced in LoadVariant. This works because a variant starts only
    /// after the previous one's frames are done.
    /// </summary>
    private Queue<AnimationFrame> _framesQueue;

    private void LoadVariant(AnimationSpot variant)
    {
        _framesQueue = new Queue<AnimationFrame>(variant.Frames);
        LoadNextFrame();
    }

    private void LoadNextFrame()
    {
        if (_framesQueue.Count > 0)
            LoadFrame(_framesQueue.Dequeue());
        else
            OnAllFramesLoaded();
    }

    private void OnAllFramesLoaded()
    {
        LoadNextVariant();
    }

    private void LoadFrame(AnimationFrame frame)
    {
        // Each frame loads its left eye texture first. The right eye request is created and run
        // only inside the left eye's resolve handler.
        LoadPictureDataRequest leftEyeTexLoadRequest =
            new LoadPictureDataRequest(frame.LeftEyeTexture, request.IsOperationAsync, SettingsManager.CurrentDevSettings.MipMaps, true,
                                       SettingsManager.CurrentDevSettings.MipMaps ? FilterMode.Trilinear : FilterMode.Bilinear,
                                       SettingsManager.CurrentDevSettings.Aniso ? 16 : 0);
        leftEyeTexLoadRequest.E_OnRequestResolved += (LoadPictureDataResponse leftTexLoadResponse) =>
        {
            LoadPictureDataRequest rightEyeTexLoadRequest =
            new LoadPictureDataRequest(frame.RightEyeTexture, request.IsOperationAsync, SettingsManager.CurrentDevSettings.MipMaps, true,
                                       SettingsManager.CurrentDevSettings.MipMaps ? FilterMode.Trilinear : FilterMode.Bilinear,
                                       SettingsManager.CurrentDevSettings.Aniso ? 16 : 0);
            // Both eye results are ignored. The next frame starts once the right eye resolves,
            // whether or not it succeeded.
            rightEyeTexLoadRequest.E_OnRequestResolved += (LoadPictureDataResponse rightTexLoadResponse) =>
            {
                LoadNextFrame();
            };

            RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(rightEyeTexLoadRequest);
        };
        RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(leftEyeTexLoadRequest);
    }

    /// <summary>
    /// Marks the video as loading and has the player prepare it. When the player's callback fires,
    /// it marks the video loaded and sends the response based on the pano's state.
    /// </summary>
    private void LoadVideoSpot(AnimationVideoSpot spot)
    {
        spot.Video.LoadState = LoadState.Loading;
        AnimationVideoSpotPlayer.Instance.PrepareNewVideoSpot(spot, () =>
        {
            spot.Video.LoadState = LoadState.Loaded;
            SendResponse(pano.LoadingState == LoadingState.Loaded);
        });
    }

    #endregion

}
