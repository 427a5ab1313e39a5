/*
 * Base MonoBehaviour for a two-eye panorama view. Initialize clones each template material once
 * per eye, so the two renderers hold separate copies, and m_materials holds both for bulk tweens.
 * SetPano writes the new content into each material's secondary texture slot and runs a setup
 * action that the subclass registered for that PanoType. SwapWithDuration then tweens the blend
 * factor. When the tween ends, OnSwapped promotes secondary to primary and fires the swap events.
 * SetPano also rebuilds the overlays and turns the player, either to a landing angle or, for a
 * non-master Photon client, toward the master's avatar. Initialize must run before SetPano or any
 * fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Michsky.UI.Shift;
using Networking;
using Photon.Pun;
using JaltaTec.Settings;
using JaltaTec.Utilities;
using UnityEngine;
using Object = UnityEngine.Object;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace JaltaTec.Pano
{
    public abstract class SubViewer : MonoBehaviour, ISubViewer
    {
        public Transform playerTransform;
        public Transform TrackingSpace;
        public Transform OVRCameraRig;
        public MeshRenderer LeftViewRenderer;
        public MeshRenderer RightViewRenderer;
     
        [SerializeField] protected TestOverlay _leftOverlay;
        [SerializeField] protected TestOverlay _rightOverlay;
        [SerializeField] protected CameraController _cameraController;
        
        /// <summary>
        /// These property IDs are resolved once per instance. The primary slot holds the texture on
        /// screen, and the secondary slot holds the one being blended in.
        /// </summary>
        protected readonly int _shaderPrimaryTexturePropId = Shader.PropertyToID("_MainTex");
        protected readonly int _shaderSecondaryTexturePropId = Shader.PropertyToID("_SecondaryTex");
        protected readonly int _shaderDepthPrimaryTexturePropId = Shader.PropertyToID("_DepthMap");
        protected readonly int _shaderDepthSecondaryTexturePropId = Shader.PropertyToID("_DepthSecondaryTex");
        protected readonly int _blendFactorPropId = Shader.PropertyToID("_BlendFactor");
        protected readonly int _alphaOverridePropId = Shader.PropertyToID("_AlphaOverride");

        /// <summary>
        /// Interleaves both eyes: index 2i is the left copy of template i, and 2i+1 is the right
        /// copy. LeftViewMaterials and RightViewMaterials reference the same objects, so a change
        /// made through either array shows in the other.
        /// </summary>
        protected Material[] m_materials;
        protected Material[] LeftViewMaterials;
        protected Material[] RightViewMaterials;
        
        /// <summary>
        /// SetBlendFactor and SetAlphaOverride act only on the materials in this map, not on
        /// m_materials.
        /// </summary>
        protected Dictionary<ViewType, Material> d_viewMaterialsByType = new Dictionary<ViewType, Material>();
        /// <summary>
        /// Filled by the subclass in InitializeViewerSetupsByPanoType. SetupViewerBasingOnPanoType
        /// looks up the incoming PanoType here, so a type with no entry throws
        /// KeyNotFoundException.
        /// </summary>
        protected Dictionary<PanoType, Action> d_viewerSetupByPanoType = new Dictionary<PanoType, Action>();
        public TestOverlay LeftOverlay
        {
            get { return _leftOverlay; }
        }
        
        public TestOverlay RightOverlay
        {
            get { return _rightOverlay; }
        }

        public virtual event Action E_OnSwapped;
        public virtual event Action E_OneShotOnSwapped;
        public virtual event Action E_OneShotOnFadedOut;
        public virtual event Action E_OneShotOnFadedIn;

        /// <summary>
        /// True from the start of SwapWithDuration until OnSwapped runs.
        /// </summary>
        protected bool _duringSwap;
        /// <summary>
        /// Set by SetPano and cleared by the permanent swap handler, so it is true while new
        /// content waits in the secondary slot. VstripSubViewer refuses pirate-mode changes while
        /// it is set.
        /// </summary>
        protected bool HavePreparedPano;

        private Vector3 _leftInitialAngles;
        private Vector3 _rightInitialAngles;
        protected Transform _centerEye;
        protected Transform _spotsCanvasTf;
        /// <summary>
        /// Stops a seated non-master follower from turning toward the master again on the next pano
        /// that has no landing angle. It is cleared when an explicit angle is applied or when the
        /// player is not following.
        /// </summary>
        private bool wasOrientedOnMasterPrevPano;
        
        public virtual void Initialize(Material[] panoViewerMaterials, Material overlayMaterial)
        {
            // Example: with 6 templates, m_materials gets 12 entries and each eye gets 6.
            m_materials = new Material[panoViewerMaterials.Length * 2];
            
            LeftViewMaterials = new Material[panoViewerMaterials.Length];
            RightViewMaterials = new Material[panoViewerMaterials.Length];

            for (int i = 0; i < panoViewerMaterials.Length; i++)
            {
                Material leftMat = new Material(panoViewerMaterials[i]);
                Material rightMat = new Material(panoViewerMaterials[i]);
                
                m_materials[i * 2] = leftMat;
                m_materials[i * 2 + 1] = rightMat;
                
                LeftViewMaterials[i] = leftMat;
                RightViewMaterials[i] = rightMat;
            }

            // Each renderer gets its own copies, so the two eyes can show different textures.
            LeftViewRenderer.materials = LeftViewMaterials;
            RightViewRenderer.materials = RightViewMaterials;
            
            _leftOverlay.Init(overlayMaterial);
            _rightOverlay.Init(overlayMaterial);
            
            // Permanent swap handler. After a blend finishes, it copies the secondary texture,
            // offset and scale into primary, resets the blend to 0 and empties secondary. The next
            // SetPano therefore starts from an empty pending slot. Clearing HavePreparedPano
            // allows pirate mode again.
            E_OnSwapped += () =>
            {
                for (int i = 0; i < m_materials.Length; i++)
                {
                    m_materials[i].SetTexture(_shaderPrimaryTexturePropId, m_materials[i].GetTexture(_shaderSecondaryTexturePropId));
                    m_materials[i].SetTextureOffset(_shaderPrimaryTexturePropId, m_materials[i].GetTextureOffset(_shaderSecondaryTexturePropId));
                    m_materials[i].SetTextureScale(_shaderPrimaryTexturePropId, m_materials[i].GetTextureScale(_shaderSecondaryTexturePropId));
                    m_materials[i].SetFloat(_blendFactorPropId, 0);
                    m_materials[i].SetTexture(_shaderSecondaryTexturePropId, null);
                }

                HavePreparedPano = false;
            };
            
            _leftInitialAngles = LeftViewRenderer.transform.eulerAngles;
            _rightInitialAngles = RightViewRenderer.transform.eulerAngles;
            // Camera.main must exist when Initialize runs, otherwise this throws
            // NullReferenceException.
            _centerEye = Camera.main.transform;
            
            // Runs last so the subclass's setup actions can capture the material arrays built
            // above.
            InitializeViewerSetupsByPanoType();
        }

        protected abstract void InitializeViewerSetupsByPanoType();

        /// <summary>
        /// Prepares the new content but does not show it. Its textures become visible only after
        /// SwapWithDuration blends them in.
        /// </summary>
        public virtual void SetPano(PanoramicContent pano)
        {   
            HandleOverlays(pano);
            HavePreparedPano = true;
            // A null pano tints every material black and returns once the overlays are reset, so a
            // following swap fades to black.
            var tint = pano == null ? Color.black : Color.white;
            
            for (int i = 0; i < m_materials.Length; i++)
            {
                m_materials[i].color = tint;
            }

            if (pano == null)
                return;

            // Only photo content loads textures here. Other viewable types go straight to the
            // setup action.
            if (pano.ViewableType == ViewableType.Photo)
            {
                Pano photoPano = (Pano)pano;
                int totalTexturesAmount = photoPano.Image.Textures.Length;
                switch (pano.PanoType)
                {
                    case PanoType.Unknown:
                        break;
                    case PanoType.SphericalMonoStandard:
                    case PanoType.VidSphericalMono:
                    case PanoType.CubeStripMonoHorizontal:
                    case PanoType.SphericalMonoDepthmap:
                        // Mono: both eyes get the same texture. The loop stops at the smaller of
                        // the texture count and the material count, so extra textures are ignored
                        // and extra materials keep their previous secondary texture.
                        for (int i = 0; i < totalTexturesAmount && i < LeftViewMaterials.Length ; i++)
                        {
                            LeftViewMaterials[i].SetTexture(_shaderSecondaryTexturePropId,
                                photoPano.Image.Textures[i]);
                            RightViewMaterials[i].SetTexture(_shaderSecondaryTexturePropId,
                                photoPano.Image.Textures[i]);
                        }
                        break;
                    case PanoType.SphericalStereoStandard:
                    case PanoType.VidSphericalStereo:
                    case PanoType.CubeStripStereoHorizontal:
                    case PanoType.SphericalStereoDepthmap:
                        // Stereo: the first half of the textures goes to the left eye and the
                        // second half to the right. The third condition amounts to i < total/2.
                        // Example: 12 textures and 6 materials give the left eye 0–5 and the right
                        // eye 6–11. With 7 textures, i runs 0–2, the right eye gets 3–5, and
                        // texture 6 is unused.
                        for (int i = 0; i < totalTexturesAmount && i < LeftViewMaterials.Length && (totalTexturesAmount / 2) + i < totalTexturesAmount; i++)
                        {
                            LeftViewMaterials[i].SetTexture(_shaderSecondaryTexturePropId,
                                photoPano.Image.Textures[i]);
                            RightViewMaterials[i].SetTexture(_shaderSecondaryTexturePropId,
                                photoPano.Image.Textures[(totalTexturesAmount / 2) + i]);
                        }
                        break;
                    default:
                        // Unknown loads no textures. Any type not listed here throws.
                        throw new ArgumentOutOfRangeException();
                }
            }
            SetupViewerBasingOnPanoType(pano.PanoType);
            SetSubViewerActive(true);
            
            // The canvas is looked up by name only while the cache is empty.
            if (_spotsCanvasTf.IsNull())
                _spotsCanvasTf = GameObject.Find("SceneElementsCanvas").gameObject.transform;

            if (!_spotsCanvasTf.IsNull())
            {
                _spotsCanvasTf.gameObject.GetComponent<TransformSync>().enabled = true;
                _spotsCanvasTf.localScale = new Vector3(1,1,1);
            }
            // The start screen keeps the current orientation.
            if (pano.Id != "StartScreen")
            {
                // Later steps override earlier ones: the pano's own angle, then its one-shot
                // override, which is consumed, then the room override for a non-master client
                // outside free roam.
                float? landingAngle = null;
                if (pano.IsAngleSet)
                {
                    landingAngle = pano.PanoLandingAngle;
                }
                if (pano.OverridePanoLandingAngle) landingAngle = pano.ConsumeLandingAngleOverride();
                if (PhotonNetwork.CurrentRoom != null && !PhotonNetwork.LocalPlayer.IsMasterClient && PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.FreeRoam)
                {
                    if (PhotonNetwork.CurrentRoom.GetLandingAngleOverride() != null)
                    {
                        landingAngle = PhotonNetwork.CurrentRoom.GetLandingAngleOverride();
                    }
                }
       
                SetLandingAngle(landingAngle);
            }
        }

        /// <summary>
        /// Depthmap panoramas return early and leave the overlays as they are. Otherwise both
        /// overlays are stopped and unloaded, and video spots take priority over frame animation.
        /// Only the first spot of either list is used. A null pano, or one with neither kind of
        /// spot, hides both overlays.
        /// </summary>
        private void HandleOverlays(PanoramicContent pano)
        {
            if (pano?.PanoType == PanoType.SphericalMonoDepthmap ||
                pano?.PanoType == PanoType.SphericalStereoDepthmap)
                return;
            
            LeftOverlay.StopAnimation();
            LeftOverlay.UnloadAnimation();
            RightOverlay.StopAnimation();
            RightOverlay.UnloadAnimation();

            if (pano?.AnimationVideoSpots.Count > 0)
            {
                LeftOverlay.FrameAnimation = false;
                RightOverlay.FrameAnimation = false;
                HandleVideoSpots(pano);
                return;
            }
            
            
            if (pano?.AnimationSpots?.Count > 0)
            {
                // Builds one frame array per eye from the first animation spot.
                Texture2D[] leftFrames = pano.AnimationSpots[0].Frames.Select(q => q.LeftEyeTexture.Texture).ToArray();

                Texture2D[] rightFrames = pano.AnimationSpots[0].Frames.Select(q => q.RightEyeTexture.Texture).ToArray();
                
                LeftOverlay.FrameAnimation = true;
                LeftOverlay.SetupAnimation(leftFrames, pano.AnimationSpots[0].Latitude, pano.AnimationSpots[0].Longitude
                );
                RightOverlay.FrameAnimation = true;
                RightOverlay.SetupAnimation(rightFrames, pano.AnimationSpots[0].Latitude, pano.AnimationSpots[0].Longitude
                );

                // Autoplay is deferred to swap completion, so the animation starts only once the
                // new pano is on screen.
                if (pano.AnimationSpots[0].Autoplay)
                {
                    E_OneShotOnSwapped += () =>
                    {
                        LeftOverlay.StartAnimation();
                        RightOverlay.StartAnimation();
                    };
                }

                return;
            }
            
            LeftOverlay.gameObject.SetActive(false);
            RightOverlay.gameObject.SetActive(false);
        }

        /// <summary>
        /// With no angle, a seated non-master follower turns once to face the master's avatar. With
        /// an angle, the tracking space is zeroed, the player yaw is set directly, and the angle is
        /// published as AvatarViewCorrection.
        /// </summary>
        private void SetLandingAngle(float? landingAngle)
        {
            if (landingAngle == null)
            {
                if (PhotonNetwork.CurrentRoom != null && !PhotonNetwork.LocalPlayer.IsMasterClient &&
                    PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.FreeRoam)
                {
                    int seat = MonoSingleton<ContentManager>.Instance.localSeat;
                    if (seat > -1 &&!wasOrientedOnMasterPrevPano)
                    {
                        Vector3 masterAvatarPosition;
                        PhotonNetwork.MasterClient.TryGetPlayersAvatarPosition(out masterAvatarPosition);
                        Vector3 ourSeatPosition = SessionControllerBase_Oculus.GetSeatPosition(seat);

                        // Yaw is the head view correction plus the yaw from our seat toward the
                        // master. Example: a correction of 10 with the master along +x
                        // (LookRotation yaw 90) gives 100.
                        float realPlayerRotationOffset = MonoSingleton<HeadPositioner>.Instance.GetViewCorrection().eulerAngles.y + Quaternion.LookRotation(masterAvatarPosition - ourSeatPosition).eulerAngles.y;
                        PhotonNetwork.LocalPlayer.SetCustomProperties(new ExitGames
                            .Client.Photon.Hashtable
                        {
                            { "AvatarViewCorrection", realPlayerRotationOffset }
                        });
                        playerTransform.rotation = Quaternion.Euler(0, realPlayerRotationOffset, 0);
                        wasOrientedOnMasterPrevPano = true;
                    }
                }
                else
                {
                    wasOrientedOnMasterPrevPano = false;
                }
            }
            else
            {
                HandlePlayerRecenter();
                HandlePlayerRecenter();
                // Sets the yaw relative to the player's parent. Zeroing the tracking space first
                // keeps an earlier recenter from adding to it.
                playerTransform.localEulerAngles = new Vector3(0, landingAngle.Value, 0);
                PhotonNetwork.LocalPlayer.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
                {
                    {"AvatarViewCorrection", landingAngle.Value }
                });
                wasOrientedOnMasterPrevPano = false;
            }
        }

        private void HandlePlayerRecenter()
        {
            TrackingSpace.localEulerAngles = Vector3.zero;
        }
        
        
        
        public virtual void SetBlendFactor(float value)
        {
            foreach (Material mat in d_viewMaterialsByType.Values)
            {
                mat.SetFloat(_blendFactorPropId, value);
            }
        }

        public virtual void SetAlphaOverride(float value)
        {
            foreach (Material mat in d_viewMaterialsByType.Values)
            {
                mat.SetFloat(_alphaOverridePropId, value);
            }
        }

        public virtual void SetSubViewerActive(bool active, bool forceBothEyes = false)
        {
            // The left view always follows active. The right view is shown only in VR mode, under
            // CBDVRController.VRon, or when forced; otherwise it stays hidden even when active is
            // true.
            LeftViewRenderer.gameObject.SetActive(active);

            if ((VrDevice.VrModeEnabled ||forceBothEyes) || CBDVRController.VRon)
            {
                Debug.Log("Setting Right Viewer active");
                RightViewRenderer.gameObject.SetActive(active);
            }
            else
            {
                Debug.Log("Not setting right viewer active.:VrDevice enabled:"+VrDevice.VrModeEnabled+" on: "+CBDVRController.VRon);
                RightViewRenderer.gameObject.SetActive(false);
            }
        }

        public virtual void SwapWithDuration(float fadeTime)
        {
            _duringSwap = true;

            // Tweens the blend factor on all materials of both eyes. OnSwapped runs when the tween
            // completes.
            MaterialFaderV2.FadeInWithDuration(m_materials, _blendFactorPropId, fadeTime, OnSwapped);
        }

        public virtual void FadeInWithDuration(float fadeTime)
        {
            // Fades use the alpha-override property, so a fade leaves the primary and secondary
            // textures untouched.
            MaterialFaderV2.FadeInWithDuration(m_materials, _alphaOverridePropId, fadeTime, OnFadedIn);
        }
        
        public virtual void FadeOutWithDuration(float fadeTime)
        {
            MaterialFaderV2.FadeOutWithDuration(m_materials, _alphaOverridePropId, fadeTime, OnFadedOut);
        }

        /// <summary>
        /// The permanent handler runs before the one-shot handlers, so one-shot subscribers already
        /// see the new content in the primary slot.
        /// </summary>
        protected virtual void OnSwapped()
        {
            _duringSwap = false;
            E_OnSwapped.InvokeIfNotNull();
            E_OneShotOnSwapped.InvokeAndClear(ref E_OneShotOnSwapped);
        }
        
        protected virtual void OnFadedIn()
        {
            E_OneShotOnFadedIn.InvokeAndClear(ref E_OneShotOnFadedIn);
        }
        
        protected virtual void OnFadedOut()
        {
            E_OneShotOnFadedOut.InvokeAndClear(ref E_OneShotOnFadedOut);
        }

        protected virtual void SetupViewerBasingOnPanoType(PanoType panoType)
        {
            d_viewerSetupByPanoType[panoType].Invoke();
        }

        public abstract void SetPirateMode(bool active);
        
         
        /// <summary>
        /// Waits for the swap to finish, then prepares the first video spot. Once it is ready, the
        /// spot plays and both overlays are placed at its latitude and longitude; the last argument
        /// is true only for the left eye.
        /// </summary>
        private void HandleVideoSpots(PanoramicContent panoramicContent)
        {
            E_OneShotOnSwapped += () =>
            {
                AnimationVideoSpotPlayer.Instance.PrepareNewVideoSpot(
                    panoramicContent.AnimationVideoSpots[0],
                    () =>
                    {
                        AnimationVideoSpotPlayer.Instance.PlayPreparedVideoSpot();
                        LeftOverlay.SetupVideoSpot(panoramicContent.AnimationVideoSpots[0].Latitude,
                            panoramicContent.AnimationVideoSpots[0].Longitude, true);
                        RightOverlay.SetupVideoSpot(panoramicContent.AnimationVideoSpots[0].Latitude,
                            panoramicContent.AnimationVideoSpots[0].Longitude, false);
                    }
                );
            };
        }
        
        private bool ShouldOverrideLandingAngle()
        {
            // Returns false only when the client is in a room whose follow mode is Sticky.
            if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.Sticky)
                return true;

            return false;
        }
    }
}
