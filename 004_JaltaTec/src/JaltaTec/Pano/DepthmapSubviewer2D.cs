/*
 * Shows depth-displaced panoramas on two renderer pairs, the primary
 * LeftViewRenderer/RightViewRenderer and the secondary pair, and alternates between them.
 * CurrentPanoRendererIsPrimary marks the pair showing the current pano. SetPano loads the next
 * pano straight into the primary texture slots of the other pair and moves that pair to an offset
 * taken from the static Transition3DOffset. SwapWithDuration hands both pairs to
 * MaterialFaderV2.MoveToNextDepthmapPano with OnSwapped as callback. The E_OnSwapped handler
 * installed by Initialize flips the flag, returns the player and renderers to the origin and hides
 * the pair holding the old pano.
 */
using System;
using JaltaTec.Utilities;
using UnityEngine;

namespace JaltaTec.Pano
{
    public class DepthmapSubviewer2D : SubViewer
    {
        private PanoramicContent m_panoramic;
        private int _currentFrame;

        protected readonly int _shaderDepthTexturePropId = Shader.PropertyToID("_DepthMap");
        protected readonly int _displacementPropId = Shader.PropertyToID("_DisplacementAmount");

        /// <summary>
        /// Static, so every instance shares it; SetPano reads x as world X and y as world Z, and
        /// the swap handler resets it to zero.
        /// </summary>
        public static Vector2 Transition3DOffset = Vector2.zero;
        /// <summary>
        /// Written into the displacement property of whichever materials a pano is loaded into, and
        /// also passed to the fader.
        /// </summary>
        public float Displacement = 20f;

        public Transform SceneElementsCanvas;
        public Transform DepthmapSpheres;

        /// <summary>
        /// The secondary pair mirrors LeftViewRenderer and RightViewRenderer and takes every other
        /// pano.
        /// </summary>
        public MeshRenderer SecondaryLeftViewRenderer;
        public MeshRenderer SecondaryRightViewRenderer;

        protected Material[] SecondaryLeftMaterials;
        protected Material[] SecondaryRightMaterials;
        /// <summary>
        /// True when the primary pair shows the current pano, so the next pano goes to the
        /// secondary pair. It starts false, flips on every E_OnSwapped and is reset to false when
        /// the viewer is deactivated.
        /// </summary>
        public bool CurrentPanoRendererIsPrimary = false;

        /// <summary>
        /// World position for the renderers of the incoming pano, built in SetPano, reapplied by
        /// the setup table and passed to the fader.
        /// </summary>
        private Vector3 targetPosition = Vector3.zero;
        public float offsetX = 0;
        public float offsetZ = 0;

        /// <summary>
        /// A null pano only tints the materials in m_materials black and returns. A non-null one
        /// tints them white, then writes textures, alpha override 1 and Displacement into the pair
        /// that is not showing the current pano.
        /// </summary>
        public override void SetPano(PanoramicContent pano)
        {
            m_panoramic = pano;
            HavePreparedPano = true;

            var panoramicColor = pano == null ? Color.black : Color.white;

            for (int i = 0; i < m_materials.Length; i++)
            {
                m_materials[i].color = panoramicColor;
            }

            if (pano == null)
            {
                return;
            }

            var p = pano.ViewableType == ViewableType.Pano ? pano as Pano : null;

            // The offset is read even for content that is not a Pano: Transition3DOffset (2, -3)
            // gives targetPosition (2, 0, -3).
            offsetX = Transition3DOffset.x;
            offsetZ = Transition3DOffset.y;
            targetPosition = new Vector3(offsetX, 0, offsetZ);

            if (p != null)
            {
                var textureCount = p.Image.Textures.Length;

                switch (pano.PanoType)
                {
                    case PanoType.Unknown:
                        // nothing to do
                        break;
                    case PanoType.SphericalMonoStandard:
                    case PanoType.VidSphericalMono:
                    case PanoType.CubeStripMonoHorizontal:
                    case PanoType.SphericalMonoDepthmap:
                        // Runs up to the shorter of the texture and material counts. Material i of
                        // each eye gets image texture i and texture i of the first depth map, and
                        // the loaded pair's renderers move to targetPosition.
                        for (int i = 0; i < textureCount && i < LeftViewMaterials.Length; i++)
                        {
                            // True means the primary pair is on screen, so the secondary pair
                            // receives the pano; false loads the primary pair.
                            if (CurrentPanoRendererIsPrimary)
                            {
                                SecondaryLeftMaterials[i].SetTexture(_shaderPrimaryTexturePropId, p.Image.Textures[i]);
                                SecondaryLeftMaterials[i].SetTexture(_shaderDepthTexturePropId, p.Depthmaps[0].Textures[i]);
                                SecondaryLeftMaterials[i].SetFloat(_alphaOverridePropId, 1f);
                                SecondaryLeftMaterials[i].SetFloat(_displacementPropId, Displacement);
                                SecondaryLeftViewRenderer.transform.position = targetPosition;

                                SecondaryRightMaterials[i].SetTexture(_shaderPrimaryTexturePropId, p.Image.Textures[i]);
                                SecondaryRightMaterials[i].SetTexture(_shaderDepthTexturePropId, p.Depthmaps[0].Textures[i]);
                                SecondaryRightMaterials[i].SetFloat(_alphaOverridePropId, 1f);
                                SecondaryRightMaterials[i].SetFloat(_displacementPropId, Displacement);
                                SecondaryRightViewRenderer.transform.position = targetPosition;
                            }
                            else
                            {
                                LeftViewMaterials[i].SetTexture(_shaderPrimaryTexturePropId, p.Image.Textures[i]);
                                LeftViewMaterials[i].SetTexture(_shaderDepthTexturePropId, p.Depthmaps[0].Textures[i]);
                                LeftViewMaterials[i].SetFloat(_alphaOverridePropId, 1f);
                                // This writes the same displacement property as the secondary
                                // branch.
                                LeftViewMaterials[i].SetFloat(_displacementPropId, Displacement);
                                LeftViewRenderer.transform.position = targetPosition;

                                RightViewMaterials[i].SetTexture(_shaderPrimaryTexturePropId, p.Image.Textures[i]);
                                RightViewMaterials[i].SetTexture(_shaderDepthTexturePropId, p.Depthmaps[0].Textures[i]);
                                RightViewMaterials[i].SetFloat(_alphaOverridePropId, 1f);
                                RightViewMaterials[i].SetFloat(_displacementPropId, Displacement);
                                RightViewRenderer.transform.position = targetPosition;
                            }
                        }
                        break;
                    case PanoType.SphericalStereoStandard:
                    case PanoType.VidSphericalStereo:
                    case PanoType.CubeStripStereoHorizontal:
                    // Both eyes get the same textures here; the top/bottom split for
                    // SphericalStereoDepthmap comes from the scale and offset in the setup table.
                    case PanoType.SphericalStereoDepthmap:
                        for (int i = 0; i < textureCount && i < LeftViewMaterials.Length; i++)
                        {
                            if (CurrentPanoRendererIsPrimary)
                            {
                                // This branch uses the single Image.Texture and
                                // Depthmaps[0].Texture instead of the indexed textures.
                                SecondaryLeftMaterials[i].SetTexture(_shaderPrimaryTexturePropId, p.Image.Texture);
                                SecondaryLeftMaterials[i].SetTexture(_shaderDepthTexturePropId, p.Depthmaps[0].Texture);
                                SecondaryLeftMaterials[i].SetFloat(_alphaOverridePropId, 1f);
                                SecondaryLeftMaterials[i].SetFloat(_displacementPropId, Displacement);
                                SecondaryLeftViewRenderer.transform.position = targetPosition;

                                SecondaryRightMaterials[i].SetTexture(_shaderPrimaryTexturePropId, p.Image.Texture);
                                SecondaryRightMaterials[i].SetTexture(_shaderDepthTexturePropId, p.Depthmaps[0].Texture);
                                SecondaryRightMaterials[i].SetFloat(_alphaOverridePropId, 1f);
                                SecondaryRightMaterials[i].SetFloat(_displacementPropId, Displacement);
                                SecondaryRightViewRenderer.transform.position = targetPosition;
                            }
                            else
                            {
                                LeftViewMaterials[i].SetTexture(_shaderPrimaryTexturePropId, p.Image.Textures[i]);
                                LeftViewMaterials[i].SetTexture(_shaderDepthTexturePropId, p.Depthmaps[0].Textures[i]);
                                LeftViewMaterials[i].SetFloat(_alphaOverridePropId, 1f);
                                LeftViewMaterials[i].SetFloat(_displacementPropId, Displacement);
                                LeftViewRenderer.transform.position = targetPosition;

                                RightViewMaterials[i].SetTexture(_shaderPrimaryTexturePropId, p.Image.Textures[i]);
                                RightViewMaterials[i].SetTexture(_shaderDepthTexturePropId, p.Depthmaps[0].Textures[i]);
                                RightViewMaterials[i].SetFloat(_alphaOverridePropId, 1f);
                                RightViewMaterials[i].SetFloat(_displacementPropId, Displacement);
                                RightViewRenderer.transform.position = targetPosition;
                            }
                        }
                        break;
                    default:
                        // PanoType values outside the listed ones throw before setup and
                        // activation run.
                        throw new ArgumentOutOfRangeException();
                }
            }

            // The setup entries also branch on CurrentPanoRendererIsPrimary, which has not changed
            // since the textures were written, so scale, offset and position reach the same pair.
            SetupViewerBasingOnPanoType(pano.PanoType);

            // Activates both pairs, so the pair showing the old pano stays visible next to the
            // loaded one until the swap handler hides one of them.
            SetSubViewerActive(true); //Always set active to override last pano's activation settings

            // The landing yaw is set only on a gallery change and never for StartScreen. An
            // override set after IsAngleSet wins and is consumed, and clearing GalleryChange keeps
            // later calls from applying it again.
            if (pano.Id != "StartScreen" && ContentManager.Instance.GalleryChange)
            {
                ContentManager.Instance.GalleryChange = false;
                float? landingAngle = null;
                if (pano.IsAngleSet) // already set on PC
                {
                    landingAngle = pano.PanoLandingAngle;
                }
                if (pano.OverridePanoLandingAngle) // just overriden
                {
                    landingAngle = pano.ConsumeLandingAngleOverride();
                }
                SetLandingAngle(landingAngle);
            }
        }

        /// <summary>
        /// The left renderers of both pairs follow active. The right ones follow it only in VR
        /// mode, when CBDVRController.VRon is set or when forceBothEyes is passed; otherwise they
        /// are hidden, so a non-VR view draws one eye per pair.
        /// </summary>
        public override void SetSubViewerActive(bool active, bool forceBothEyes = false)
        {
            LeftViewRenderer.gameObject.SetActive(active);
            SecondaryLeftViewRenderer.gameObject.SetActive(active);

            if (VrDevice.VrModeEnabled || forceBothEyes || CBDVRController.VRon)
            {
                RightViewRenderer.gameObject.SetActive(active);
                SecondaryRightViewRenderer.gameObject.SetActive(active);
            }
            else
            {
                RightViewRenderer.gameObject.SetActive(false);
                SecondaryRightViewRenderer.gameObject.SetActive(false);

            }

            // Deactivation resets the flag, so the next SetPano after reactivation loads the
            // primary pair.
            if (!active) CurrentPanoRendererIsPrimary = false;
        }

        /// <summary>
        /// A null angle keeps the player's rotation; otherwise the local rotation becomes yaw only,
        /// so 45 gives Euler angles (0, 45, 0).
        /// </summary>
        private void SetLandingAngle(float? landingAngle)
        {
            if (landingAngle == null) return;

            HandlePlayerRecenter();

            playerTransform.localEulerAngles = new Vector3(0, (float)landingAngle, 0);
        }

        private void HandlePlayerRecenter()
        {
        }

        /// <summary>
        /// Each source material gets four copies, one per renderer, so the pairs and eyes keep
        /// separate textures, alpha and displacement. With one source material, m_materials holds
        /// left, right, secondary left and secondary right at indices 0 to 3.
        /// </summary>
        public override void Initialize(Material[] panoViewerMaterials, Material overlayMaterial)
        {
            m_materials = new Material[4];
            LeftViewMaterials = new Material[panoViewerMaterials.Length];
            SecondaryLeftMaterials = new Material[panoViewerMaterials.Length];
            RightViewMaterials = new Material[panoViewerMaterials.Length];
            SecondaryRightMaterials = new Material[panoViewerMaterials.Length];


            for (int i = 0; i < panoViewerMaterials.Length; i++)
            {
                var leftMat = new Material(panoViewerMaterials[i]);
                var secondaryLeftMat = new Material(panoViewerMaterials[i]);
                var rightMat = new Material(panoViewerMaterials[i]);
                var secondaryRightMat = new Material(panoViewerMaterials[i]);

                m_materials[i * 2] = leftMat;
                m_materials[i * 2 + 1] = rightMat;
                m_materials[i * 2 + 2] = secondaryLeftMat;
                m_materials[i * 2 + 3] = secondaryRightMat;

                LeftViewMaterials[i] = leftMat;
                SecondaryLeftMaterials[i] = secondaryLeftMat;
                RightViewMaterials[i] = rightMat;
                SecondaryRightMaterials[i] = secondaryRightMat;
            }
            LeftViewRenderer.materials = LeftViewMaterials;
            SecondaryLeftViewRenderer.materials = SecondaryLeftMaterials;
            RightViewRenderer.materials = RightViewMaterials;
            SecondaryRightViewRenderer.materials = SecondaryRightMaterials;

            // Runs when a swap completes. It flips which pair is current, puts the player and all
            // four renderers back at the origin, and zeroes the offsets. That includes the static
            // Transition3DOffset, so a later SetPano without a new offset loads at the origin.
            E_OnSwapped += () => {
                CurrentPanoRendererIsPrimary = !CurrentPanoRendererIsPrimary;
                //resetPositions
                playerTransform.position = Vector3.zero;
                RightViewRenderer.transform.position = Vector3.zero;
                LeftViewRenderer.transform.position = Vector3.zero;
                SecondaryLeftViewRenderer.transform.position = Vector3.zero;
                SecondaryRightViewRenderer.transform.position = Vector3.zero;
                offsetX = 0;
                offsetZ = 0;
                Transition3DOffset = Vector2.zero;
                targetPosition = Vector3.zero;

                // After the flip, true means the primary pair now shows the new pano, so the
                // secondary pair with the old pano is hidden; false hides the primary pair
                // instead.
                if (CurrentPanoRendererIsPrimary)
                {
                    SecondaryLeftViewRenderer.gameObject.SetActive(false);
                    SecondaryRightViewRenderer.gameObject.SetActive(false);
                }
                else
                {
                    LeftViewRenderer.gameObject.SetActive(false);
                    RightViewRenderer.gameObject.SetActive(false);
                }
                HavePreparedPano = false;
            };

            InitializeViewerSetupsByPanoType();
        }
        private void LateUpdate()
        {
            if (m_panoramic != null)
            {
                switch (m_panoramic.ViewableType)
                {
                }
            }
        }

        /// <summary>
        /// Like SetPano, each entry writes to the secondary pair when CurrentPanoRendererIsPrimary
        /// is true and to the primary pair otherwise, and moves those renderers to targetPosition.
        /// Only the two depth map types have entries.
        /// </summary>
        protected override void InitializeViewerSetupsByPanoType()
        {
            d_viewerSetupByPanoType.Add(PanoType.SphericalMonoDepthmap, () =>
            {
                for (int i = 0; i < LeftViewMaterials.Length; i++)
                {
                    if (CurrentPanoRendererIsPrimary)
                    {
                        // Mono uses scale 1 and offset 0 for both color and depth, so each eye
                        // samples the whole texture.
                        SecondaryLeftMaterials[i].SetTextureScale(_shaderPrimaryTexturePropId, Vector2.one);
                        SecondaryLeftMaterials[i].SetTextureScale(_shaderDepthTexturePropId, Vector2.one);
                        SecondaryLeftMaterials[i].SetTextureOffset(_shaderPrimaryTexturePropId, Vector2.zero);
                        SecondaryLeftMaterials[i].SetTextureOffset(_shaderDepthTexturePropId, Vector2.zero);
                        SecondaryLeftViewRenderer.transform.position = targetPosition;

                        SecondaryRightMaterials[i].SetTextureScale(_shaderPrimaryTexturePropId, Vector2.one);
                        SecondaryRightMaterials[i].SetTextureScale(_shaderDepthTexturePropId, Vector2.one);
                        SecondaryRightMaterials[i].SetTextureOffset(_shaderPrimaryTexturePropId, Vector2.zero);
                        SecondaryRightMaterials[i].SetTextureOffset(_shaderDepthTexturePropId, Vector2.zero);
                        SecondaryRightViewRenderer.transform.position = targetPosition;
                    }
                    else
                    {
                        LeftViewMaterials[i].SetTextureScale(_shaderPrimaryTexturePropId, Vector2.one);
                        LeftViewMaterials[i].SetTextureScale(_shaderDepthTexturePropId, Vector2.one);
                        LeftViewMaterials[i].SetTextureOffset(_shaderPrimaryTexturePropId, Vector2.zero);
                        LeftViewMaterials[i].SetTextureOffset(_shaderDepthTexturePropId, Vector2.zero);
                        LeftViewRenderer.transform.position = targetPosition;

                        RightViewMaterials[i].SetTextureScale(_shaderPrimaryTexturePropId, Vector2.one);
                        RightViewMaterials[i].SetTextureScale(_shaderDepthTexturePropId, Vector2.one);
                        RightViewMaterials[i].SetTextureOffset(_shaderPrimaryTexturePropId, Vector2.zero);
                        RightViewMaterials[i].SetTextureOffset(_shaderDepthTexturePropId, Vector2.zero);
                        RightViewRenderer.transform.position = targetPosition;

                    }
                }
            });

            d_viewerSetupByPanoType.Add(PanoType.SphericalStereoDepthmap, () =>
            {
                for (int i = 0; i < LeftViewMaterials.Length; i++)
                {
                    if (CurrentPanoRendererIsPrimary)
                    {
                        SecondaryLeftMaterials[i].SetTextureScale(_shaderDepthTexturePropId, new Vector2(1, 0.5f));
                        SecondaryLeftMaterials[i].SetTextureScale(_shaderPrimaryTexturePropId, new Vector2(1, 0.5f));
                        // Like the primary pair below, the secondary pair uses the upper half for
                        // the left eye and the lower half for the right.
                        SecondaryLeftMaterials[i].SetTextureOffset(_shaderDepthTexturePropId, new Vector2(0, 0.5f));
                        SecondaryLeftMaterials[i].SetTextureOffset(_shaderPrimaryTexturePropId, new Vector2(0, 0.5f));
                        SecondaryLeftViewRenderer.transform.position = targetPosition;

                        SecondaryRightMaterials[i].SetTextureScale(_shaderDepthTexturePropId, new Vector2(1, 0.5f));
                        SecondaryRightMaterials[i].SetTextureScale(_shaderPrimaryTexturePropId, new Vector2(1, 0.5f));
                        SecondaryRightMaterials[i].SetTextureOffset(_shaderDepthTexturePropId, new Vector2(0, 0));
                        SecondaryRightMaterials[i].SetTextureOffset(_shaderPrimaryTexturePropId, new Vector2(0, 0));
                        SecondaryRightViewRenderer.transform.position = targetPosition;
                    }
                    else
                    {
                        // Scale (1, 0.5) samples half the height. Offset (0, 0.5) gives the left
                        // eye the upper half, and offset (0, 0) below gives the right eye the
                        // lower half, for color and depth alike.
                        LeftViewMaterials[i].SetTextureScale(_shaderDepthTexturePropId, new Vector2(1, 0.5f));
                        LeftViewMaterials[i].SetTextureScale(_shaderPrimaryTexturePropId, new Vector2(1, 0.5f));
                        LeftViewMaterials[i].SetTextureOffset(_shaderDepthTexturePropId, new Vector2(0, 0.5f));
                        LeftViewMaterials[i].SetTextureOffset(_shaderPrimaryTexturePropId, new Vector2(0, 0.5f));
                        LeftViewRenderer.transform.position = targetPosition;

                        RightViewMaterials[i].SetTextureScale(_shaderDepthTexturePropId, new Vector2(1, 0.5f));
                        RightViewMaterials[i].SetTextureScale(_shaderPrimaryTexturePropId, new Vector2(1, 0.5f));
                        RightViewMaterials[i].SetTextureOffset(_shaderDepthTexturePropId, new Vector2(0, 0));
                        RightViewMaterials[i].SetTextureOffset(_shaderPrimaryTexturePropId, new Vector2(0, 0));
                        RightViewRenderer.transform.position = targetPosition;
                    }
                }
            });

        }

        private bool _switchingPirateMode = false;
        public override void SetPirateMode(bool active)
        {

        }

        public override void SetBlendFactor(float value)
        {

        }

        public override void SetAlphaOverride(float value)
        {

        }

        /// <summary>
        /// Passes material 0 of the pair showing the current pano first and of the pair holding the
        /// loaded pano second. When CurrentPanoRendererIsPrimary is false, the secondary pair is
        /// current and goes first. The fader also gets the alpha and displacement ids,
        /// Displacement, targetPosition, the player transform and fadeTime.
        /// </summary>
        public override void SwapWithDuration(float fadeTime)
        {
            _duringSwap = true;
            if (CurrentPanoRendererIsPrimary)
            {
                MaterialFaderV2.MoveToNextDepthmapPano(LeftViewMaterials[0], RightViewMaterials[0],
                                                 SecondaryLeftMaterials[0], SecondaryRightMaterials[0],
                                                 _alphaOverridePropId, _displacementPropId, Displacement,
                                                 targetPosition, playerTransform, fadeTime, OnSwapped);
            }
            else
            {
                MaterialFaderV2.MoveToNextDepthmapPano(SecondaryLeftMaterials[0], SecondaryRightMaterials[0],
                                                 LeftViewMaterials[0], RightViewMaterials[0],
                                                _alphaOverridePropId, _displacementPropId, Displacement,
                                                targetPosition, playerTransform, fadeTime, OnSwapped);
            }
        }

        
    }
}
