/*
 * Unloads a spherical pano with a depthmap from memory as a chain of steps. First it destroys the
 * depthmap and pano textures, unless they came from Resources. Then it unloads each loaded image
 * spot, then each animation frame's left and right eye textures. Each step starts from the
 * previous step's completion, and the queues in the fields carry the remaining work between
 * callbacks. When the request is async, the whole chain waits until the pano viewer raises its
 * ready-to-view event. The chain ends with a response that reports success if the pano's state is
 * NotLoaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

using JaltaTec.Settings;
using JaltaTec;
using JaltaTec.Pano;

public class DepthmapPanoUnloader : UnloadPanoFromMemoryProcess
{
    #region Fields

    /// <summary>
    /// Taken from the request in Run. It may be null, and the unload action checks for that.
    /// </summary>
    protected Pano pano;
    private Queue<ImageSpot> _imageSpots;
    private bool _allSpotsUnloaded = true;
    private Queue<AnimationSpot> _variantsQueue = new Queue<AnimationSpot>();
    private Queue<AnimationFrame> _framesQueue = new Queue<AnimationFrame>();

    #endregion


    #region Properties

    /// <summary>
    /// Uses an "as" cast, so a request of another subtype reads as null.
    /// </summary>
    protected UnloadSphericalPanoWithDepthmapFromMemoryRequest request
    {
        get => Request as UnloadSphericalPanoWithDepthmapFromMemoryRequest;
        set => Request = value;
    }

    #endregion


    #region Methods

    /// <summary>
    /// Precondition: the request must be an UnloadSphericalPanoWithDepthmapFromMemoryRequest.
    /// Otherwise req is null and request.Pano throws.
    /// </summary>
    public override void Run(UnloadPanoFromMemoryRequest request)
    {
        UnloadSphericalPanoWithDepthmapFromMemoryRequest req =
     request as UnloadSphericalPanoWithDepthmapFromMemoryRequest;
        Run(req);
    }

    public void Run(UnloadSphericalPanoWithDepthmapFromMemoryRequest request)
    {
        this.request = request;
        pano = request.Pano;

        UnloadPanoTexture();
    }

    private void UnloadPanoTexture()
    {
        // Wrapped in an action so the same steps can either run now or be deferred to the viewer's
        // event.
        Action unloadImageRequest = () =>
        {
            // Unload the depthmap and pano textures.
            try
            {
                // With no pano texture, the remaining steps still run so the request is resolved.
                if (pano != null && pano.Image != null && pano.Image.Texture != null)
                {
                    // The depthmap is released first. Its success callback has an empty body, so
                    // the chain continues only from the pano texture step that follows.
                    RunUnloadDepthTextureRequest();
                    RunUnloadPanoTextureRequest();
                }
                else if (pano != null)
                {
                    OnPanoTextureUnloaded(true);
                }
                else
                {
                    // With no pano at all, nothing is unloaded and a failure response is sent at
                    // once.
                    SendResponse(false);
                }
            }
            catch (Exception)
            {
                // Exceptions propagate to whoever invoked the action, which is this method or the
                // event raiser.
                throw;
            }
        };

        // When async, unloading waits for E_OneShonOnReadyToViewNewPano. If that event is never
        // raised, the request is never resolved.
        if (request.IsOperationAsync)
        {
            ContentManager.Instance.PanoViewerManager.E_OneShonOnReadyToViewNewPano += unloadImageRequest;
        }
        else
        {
            unloadImageRequest();
        }
    }

    private void RunUnloadPanoTextureRequest()
    {
        // The source check uses pano.Image only. Textures from Resources are left in place, but
        // the chain still continues.
        if (pano.Image.FileSource != FileSource.Resources)
        {
            try
            {
                // Destroys every image texture, but only pano.Image's Texture reference is cleared
                // afterwards.
                for(var i = 0; i < pano.Images.Length; ++i)
                {
                    UnityEngine.Object.Destroy(pano.Images[i].Texture);
                }

                pano.Image.Texture = null;
                OnPanoTextureUnloaded(true);
            }
            catch (Exception)
            {
                OnPanoTextureUnloaded(false);
            }
        }
        else
        {
            OnPanoTextureUnloaded(true);
        }
    }

    private void RunUnloadDepthTextureRequest()
    {
        // Only unload the texture if it WAS NOT loaded from Resources.
        if (pano.Depthmaps[0].FileSource != FileSource.Resources)
        {
            try
            {
                for (var i = 0; i < pano.Depthmaps.Length; ++i)
                {
                    UnityEngine.Object.Destroy(pano.Depthmaps[i].Texture);
                }

                // Only the first two depthmap references are cleared. The length check keeps a
                // one-entry array from going out of range.
                pano.Depthmaps[0].Texture = null;

                if (pano.Depthmaps.Length >= 2)
                {
                    pano.Depthmaps[1].Texture = null;
                }
                OnDepthPanoTextureUnloaded(true);
            }
            catch (Exception)
            {
                OnPanoTextureUnloaded(false);
            }
        }
        else
        {
            //If loaded from Resources, no unload required.
            OnDepthPanoTextureUnloaded(true);
        }
    }

    /// <summary>
    /// Called once the pano texture has been unloaded; continues with the image spots.
    /// </summary>
    /// <param name="success">True if unloaded successfully, false otherwise.</param>
    private void OnPanoTextureUnloaded(bool success)
    {
        // On failure the pano stays marked Loaded. The final response then reports failure because
        // it checks for NotLoaded.
        pano.LoadingState = success ? LoadingState.NotLoaded : LoadingState.Loaded;
        UnloadImageSpots();
    }

    private void OnDepthPanoTextureUnloaded(bool success)
    {
    }

    private void SendResponse(bool isOperationSuccessful)
    {
        UnloadSphericalPanoWithDepthmapFromMemoryResponse response = new UnloadSphericalPanoWithDepthmapFromMemoryResponse(request,
                                                                                          isOperationSuccessful,
                                                                                          "", 0);

        request.Resolve(response);
        OnProcessFinished();
    }

    private void UnloadImageSpots()
    {
        // A null list is treated as empty.
        _imageSpots = new Queue<ImageSpot>(pano.ImageSpots ?? new List<ImageSpot>());
        UnloadNextImageSpot();
    }

    private void UnloadNextImageSpot()
    {
        if (_imageSpots.Count > 0)
            UnloadImageSpot(_imageSpots.Dequeue());
        else
            OnAllImageSpotsUnloaded();
    }

    private void UnloadImageSpot(ImageSpot imageSpot)
    {
        try
        {
            // Spots with no image, no texture, or a state other than Loaded are skipped straight
            // to the next spot.
            if (imageSpot.Image != null && imageSpot.Image.Texture != null && imageSpot.Image.LoadingState == LoadingState.Loaded)
            {
                UnloadPictureDataRequest unloadPictureDataRequest = new UnloadPictureDataRequest(imageSpot.Image,
                                                                                                 false,
                                                                                                 false);

                unloadPictureDataRequest.E_OnRequestResolved += (UnloadPictureDataResponse response) =>
                {
                    if (!response.IsOperationSuccessful)
                    {
                        _allSpotsUnloaded = false;
                    }
                    // A failed unload keeps the spot's previous state, and the chain moves on
                    // regardless.
                    imageSpot.Image.LoadingState = response.IsOperationSuccessful ? LoadingState.NotLoaded : imageSpot.Image.LoadingState;
                    UnloadNextImageSpot();
                };

                RequestProcessor<UnloadPictureDataRequest>.Instance.RunProcessFromRequest<UnloadPictureDataProcess>(unloadPictureDataRequest);
            }
            else
            {
                UnloadNextImageSpot();
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    private void OnAllImageSpotsUnloaded()
    {
        UnloadVariants();
    }

    private void UnloadVariants()
    {
        _variantsQueue = new Queue<AnimationSpot>(pano.AnimationSpots);
        UnloadNextVariant();
    }

    private void UnloadNextVariant()
    {
        if (_variantsQueue.Count > 0)
            UnloadVariant(_variantsQueue.Dequeue());
        else
            OnAllVariantsUnloaded();
    }

    private void OnAllVariantsUnloaded()
    {
        SendResponse(pano.LoadingState == LoadingState.NotLoaded);
    }

    private void UnloadVariant(AnimationSpot variant)
    {
        // The shared frames queue is replaced for each variant. When it empties, UnloadNextFrame
        // moves directly to the next variant.
        _framesQueue = new Queue<AnimationFrame>(variant.Frames);
        UnloadNextFrame();
    }

    private void UnloadNextFrame()
    {
        if (_framesQueue.Count > 0)
            UnloadFrame(_framesQueue.Dequeue());
        else
            UnloadNextVariant();
    }

    private void UnloadFrame(AnimationFrame frame)
    {
        // The right eye unload starts only after the left eye resolves. Both results are ignored.
        UnloadPictureDataRequest leftEyeTexUnloadRequest = new UnloadPictureDataRequest(frame.LeftEyeTexture, false, false);
        leftEyeTexUnloadRequest.E_OnRequestResolved += (UnloadPictureDataResponse Lresponse) =>
        {
            UnloadPictureDataRequest rightEyeTexUnloadRequest = new UnloadPictureDataRequest(frame.RightEyeTexture, false, false);
            rightEyeTexUnloadRequest.E_OnRequestResolved += (UnloadPictureDataResponse Rresponse) =>
            {
                UnloadNextFrame();
            };
            RequestProcessor<UnloadPictureDataRequest>.Instance.RunProcessFromRequest<UnloadPictureDataProcess>(rightEyeTexUnloadRequest);
        };
        RequestProcessor<UnloadPictureDataRequest>.Instance.RunProcessFromRequest<UnloadPictureDataProcess>(leftEyeTexUnloadRequest);
    }
    #endregion
}
