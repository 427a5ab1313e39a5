/*
 * Loads a spherical pano and its dependent textures into memory as one chain of callbacks: first
 * the pano image, then each image spot, then every frame of every animation spot, left eye before
 * right eye. Each step posts a LoadPictureDataRequest to the shared RequestProcessor and continues
 * from that request's resolution, so this process has one texture request outstanding at a time.
 * The pano texture gets up to three attempts. The final response reports success only when the
 * pano image itself loaded, whatever happened to spots and frames. Run sets the request and pano
 * fields, and every later step reads them.
 */
using System.Collections;
using System.Collections.Generic;
using JaltaTec.Settings;
using UnityEngine;

namespace JaltaTec.Pano
{
    public class LoadSphericalPanoIntoMemoryProcess : LoadPanoIntoMemoryProcess
    {
        protected Pano pano;
        /// <summary>
        /// Re-types the base request field as the spherical request. The getter yields null if the
        /// base holds a different request type.
        /// </summary>
        protected new LoadSphericalPanoIntoMemoryRequest request
        {
            get => base.request as LoadSphericalPanoIntoMemoryRequest;
            set => base.request = value;
        }

        /// <summary>
        /// Forwards to the typed overload below.
        /// </summary>
        public override void Run(LoadPanoIntoMemoryRequest request)
        {
            Run(request as LoadSphericalPanoIntoMemoryRequest);
        }

        private Queue<ImageSpot> _imageSpotsQueue = new Queue<ImageSpot>();
        private Queue<AnimationSpot> _variantsQueue = new Queue<AnimationSpot>();

        private bool _allImageSpotsLoaded = true;

        private bool _isPanoTextureLoaded = false;
        private Queue<AnimationFrame> _framesQueue;

        /// <summary>
        /// Counts failed pano-texture attempts in the current Run. Run resets it, so each run gets
        /// its own three attempts.
        /// </summary>
        private int retry = 0;

        public void Run(LoadSphericalPanoIntoMemoryRequest request)
        {
            retry = 0;


            this.request = request;
            this.pano = request.Pano;

            // Stays IsLoading until OnPanoTextureLoaded writes Loaded or NotLoaded.
            pano.LoadingState = LoadingState.IsLoading;

            LoadPanoTexture();
        }



        /// <summary>
        /// Cleared before each pano-texture request and set when its response arrives.
        /// </summary>
        private bool PluginSentResponse = false;
        private void LoadPanoTexture()
        {
            PluginSentResponse = false;


            // The pano uses its first image. With MipMaps on, filtering is trilinear, otherwise
            // bilinear. Aniso on requests level 16, and off requests 0.
            LoadPictureDataRequest loadPanoTextureRequest = new LoadPictureDataRequest(
                pano.Images[0],
                request.IsOperationAsync,
                SettingsManager.CurrentDevSettings.MipMaps,
                true,
                SettingsManager.CurrentDevSettings.MipMaps ? FilterMode.Trilinear : FilterMode.Bilinear,
                SettingsManager.CurrentDevSettings.Aniso ? 16 : 0);
            loadPanoTextureRequest.E_OnRequestResolved += OnPanoTextureLoaded;

            //Post requests:
            RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(loadPanoTextureRequest);
        }


        private IEnumerator LoadPanoIntoMemoryTimeout()
        {
            bool progressIsComplete = false;
            float progressCompleted = 0f;

            while (!PluginSentResponse)
            {
                float progress = pano.Image.Mime.Contains("png") ? MonoSingleton<TexturePluginsController>.Instance.GetProgressPNG() : MonoSingleton<TexturePluginsController>.Instance.GetProgressJPG();
                bool textureLoaded = pano.Image.Mime.Contains("png") ? MonoSingleton<TexturePluginsController>.Instance.GetIsTextureLoadedPNG() : MonoSingleton<TexturePluginsController>.Instance.GetIsTextureLoadedJPG();
                bool readFinished = pano.Image.Mime.Contains("png") ? MonoSingleton<TexturePluginsController>.Instance.GetIsPluginReadyPNG() : MonoSingleton<TexturePluginsController>.Instance.GetIsPluginReadyJPG();

                if (progress == 1 && !textureLoaded)
                {

                    if (!progressIsComplete)
                    {
                        progressIsComplete = true;
                        progressCompleted = Time.time;
                    }
                    else
                    {
                        if (Time.time - progressCompleted > 1.1f)
                        {
                            pano.PluginFailedLoad = true;
                            SendResponse(false);
                            yield break;
                        }
                    }

                }

                yield return null;
            }


        }

        private void OnPanoTextureLoaded(LoadPictureDataResponse panoTextureLoadResponse)
        {
            PluginSentResponse = true;
            
            bool successfulOperation = panoTextureLoadResponse.IsOperationSuccessful;

            

            // The state is written on every response, so a failed attempt leaves the pano
            // NotLoaded while a retry is pending.
            pano.LoadingState = successfulOperation ? LoadingState.Loaded : LoadingState.NotLoaded;
            if (!successfulOperation)
            {
                retry++;
                // Example: the first and second failures raise retry to 1 and 2 and reload. The
                // third failure makes it 3, so loading moves on to image spots with the pano
                // NotLoaded, and the run later reports failure.
                if (retry < 3)
                {
                    LoadPanoTexture();
                    return;
                }
            }

            LoadImageSpots();
        }

        private void OnPanoTextureLoadTimeout()
        {
            pano.LoadingState = LoadingState.NotLoaded;
            LoadImageSpots();
        }

        private void LoadImageSpots()
        {
            // A null ImageSpots list is treated as empty, which goes straight on to the animation
            // spots.
            _imageSpotsQueue = new Queue<ImageSpot>(pano.ImageSpots ?? new List<ImageSpot>());

            LoadNextImageSpot();
        }

        private void LoadNextImageSpot()
        {
            if (_imageSpotsQueue.Count > 0)
                LoadImageSpotTexture(_imageSpotsQueue.Dequeue());
            else
                OnAllImageSpotsLoaded();
        }

        private void LoadImageSpotTexture(ImageSpot imageSpot)
        {
            LoadPictureDataRequest loadImageSpotTextureRequest;

            // Case-insensitive MIME match, e.g. image/png. PNG spots are always requested
            // synchronously, bilinear at level 1, ignoring the dev settings. Other images follow
            // the request's async flag and the dev settings, like the pano texture.
            if (imageSpot.Image.Mime.ToLower().Contains("/png"))
            {
                loadImageSpotTextureRequest = new LoadPictureDataRequest(
                    imageSpot.Image,
                    false,
                    true,
                    false,
                    FilterMode.Bilinear,
                    1);
            }
            else
            {
                loadImageSpotTextureRequest = new LoadPictureDataRequest(
                    imageSpot.Image,
                    request.IsOperationAsync,
                    SettingsManager.CurrentDevSettings.MipMaps,
                    true,
                    SettingsManager.CurrentDevSettings.MipMaps ? FilterMode.Trilinear : FilterMode.Bilinear,
                    SettingsManager.CurrentDevSettings.Aniso ? 16 : 0);
            }

            loadImageSpotTextureRequest.E_OnRequestResolved += (response) =>
            {
                bool successfulOperation = response.IsOperationSuccessful;
                if (!successfulOperation)
                    _allImageSpotsLoaded = false;

                // A failed spot keeps its previous state. Either way the chain continues with the
                // next spot, so one failure does not stop the load.
                imageSpot.Image.LoadingState = successfulOperation ? LoadingState.Loaded : imageSpot.Image.LoadingState;

                LoadNextImageSpot();
            };
            RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(loadImageSpotTextureRequest);
        }

        private void OnAllImageSpotsLoaded()
        {
            LoadVariants();
        }

        /// <summary>
        /// Resolves the request with a new response, then calls OnProcessFinished. Both use the
        /// request set by Run.
        /// </summary>
        private void SendResponse(bool isOperationSuccessful)
        {
            LoadSphericalPanoIntoMemoryResponse response = new LoadSphericalPanoIntoMemoryResponse(request, isOperationSuccessful);
            request.Resolve(response);

            OnProcessFinished();
        }


        //--- Animation spots

        private void LoadVariants()
        {
            // Animation spots are called variants here. Each one is loaded frame by frame before
            // the next begins.
            _variantsQueue = new Queue<AnimationSpot>(pano.AnimationSpots);

            LoadNextVariant();
        }

        private void LoadNextVariant()
        {
            if (_variantsQueue.Count > 0)
            {
                LoadVariant(_variantsQueue.Dequeue());
            }
            else OnAllVariantsLoaded();
        }

        private void OnAllVariantsLoaded()
        {
            // Success depends only on the pano texture state written in OnPanoTextureLoaded.
            SendResponse(pano.LoadingState == LoadingState.Loaded);
        }

        private void LoadVariant(AnimationSpot variant)
        {
            // _framesQueue is one shared field, refilled for each variant. LoadNextVariant runs
            // only after the queue empties.
            _framesQueue = new Queue<AnimationFrame>(variant.Frames);

            LoadNextFrame();
        }

        private void LoadNextFrame()
        {
            if (_framesQueue.Count > 0)
            {
                LoadFrame(_framesQueue.Dequeue());
            }
            else OnAllFramesLoaded();
        }

        private void OnAllFramesLoaded()
        {
            LoadNextVariant();
        }

        private void LoadFrame(AnimationFrame frame)
        {
            // The right-eye request is created inside the left-eye callback, so the two eyes load
            // one after the other. Neither response's success is checked, and the chain always
            // moves on to the next frame.
            LoadPictureDataRequest loadLeftEyeTextureRequest = new LoadPictureDataRequest(
                frame.LeftEyeTexture,
                request.IsOperationAsync,
                SettingsManager.CurrentDevSettings.MipMaps,
                true,
                SettingsManager.CurrentDevSettings.MipMaps ? FilterMode.Trilinear : FilterMode.Bilinear,
                SettingsManager.CurrentDevSettings.Aniso ? 16 : 0);
            loadLeftEyeTextureRequest.E_OnRequestResolved += (leftTexLoadResponse) =>
            {
                LoadPictureDataRequest loadRightEyeTextureRequest = new LoadPictureDataRequest(
                    frame.RightEyeTexture,
                    request.IsOperationAsync,
                    SettingsManager.CurrentDevSettings.MipMaps,
                    true,
                    SettingsManager.CurrentDevSettings.MipMaps ? FilterMode.Trilinear : FilterMode.Bilinear,
                    SettingsManager.CurrentDevSettings.Aniso ? 16 : 0);
                loadRightEyeTextureRequest.E_OnRequestResolved += (rightTexLoadResponse) =>
                {
                    LoadNextFrame();
                };
                RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(loadRightEyeTextureRequest);
            };
            RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(loadLeftEyeTextureRequest);
        }

        private void LoadVideoSpot(AnimationVideoSpot spot)
        {
            spot.Video.LoadState = LoadState.Loading;

            AnimationVideoSpotPlayer.Instance.PrepareNewVideoSpot(spot, () =>
            {
                spot.Video.LoadState = LoadState.Loaded;

                SendResponse(pano.LoadingState == LoadingState.Loaded);
            });
        }
    }
}
