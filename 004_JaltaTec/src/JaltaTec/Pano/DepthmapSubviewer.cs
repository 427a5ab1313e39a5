/*
 * Shows a depth-displaced panorama on a left-eye and a right-eye renderer, each with its own
 * copies of the viewer materials. SetPano tints the materials and writes the incoming pano's color
 * and depth textures into the secondary texture slots. It then applies the per-type scale and
 * offset from the table filled by InitializeViewerSetupsByPanoType, activates the viewer and may
 * set the player's landing yaw. The E_OnSwapped handler installed by Initialize copies each
 * secondary slot into its primary slot and clears the secondary ones, so Initialize must run
 * before SetPano or a swap.
 */
using System;
using UnityEngine;

namespace JaltaTec.Pano
{
    public class DepthmapSubviewer : SubViewer
    {
        private PanoramicContent m_panoramic;

        private int _currentFrame;
        protected readonly int _shaderDepthTexturePropId = Shader.PropertyToID("_DepthMap");
        protected readonly int _displacementPropId = Shader.PropertyToID("_DisplacementAmount");

        /// <summary>
        /// Its transform is cached into _spotsCanvasTf on the first SetPano, and the component
        /// itself is disabled each time a pano is set.
        /// </summary>
        public TransformSync SceneElementsCanvas;

        public Transform DepthmapSpheres;

        /// <summary>
        /// Loads the next pano into the secondary slots and leaves what is shown alone. A null pano
        /// tints every material black and returns before textures, setup, activation or landing
        /// angle; a non-null one tints them white. HavePreparedPano is raised in both cases and
        /// lowered again by the swap handler.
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

            // Only content whose ViewableType is Pano and which is a Pano instance gets textures;
            // other content skips the switch but still goes through setup, activation and the
            // landing angle.
            var p = pano.ViewableType == ViewableType.Pano ? pano as Pano : null;

            if (p != null)
            {
                var textureCount = p.Image.Textures.Length;

                switch (pano.PanoType)
                {
                    case PanoType.Unknown:
                        // nothing to do
                        break;
                    // Mono types give both eyes the same index: image texture i and texture i of
                    // the first depth map go to material i, up to the shorter of the texture and
                    // material counts.
                    case PanoType.SphericalMonoStandard:
                    case PanoType.VidSphericalMono:
                    case PanoType.CubeStripMonoHorizontal:
                    case PanoType.SphericalMonoDepthmap:
                        for (int i = 0; i < textureCount && i < LeftViewMaterials.Length; i++)
                        {
                            LeftViewMaterials[i].SetTexture(_shaderSecondaryTexturePropId, p.Image.Textures[i]);
                            LeftViewMaterials[i].SetTexture(_shaderDepthSecondaryTexturePropId, p.Depthmaps[0].Textures[i]);
                            RightViewMaterials[i].SetTexture(_shaderSecondaryTexturePropId, p.Image.Textures[i]);
                            RightViewMaterials[i].SetTexture(_shaderDepthSecondaryTexturePropId, p.Depthmaps[0].Textures[i]);
                        }
                        break;
                    case PanoType.SphericalStereoStandard:
                    case PanoType.VidSphericalStereo:
                    case PanoType.CubeStripStereoHorizontal:
                        // Stereo textures are split in half: with 4 textures the left materials
                        // get 0 and 1 and the right ones 2 and 3, and the loop stops at i = 2
                        // because 4/2 + 2 is not below 4. No depth texture is written here.
                        for (int i = 0; i < textureCount && i < LeftViewMaterials.Length && textureCount / 2 + i < textureCount; i++)
                        {
                            LeftViewMaterials[i].SetTexture(_shaderSecondaryTexturePropId, p.Image.Textures[i]);
                            RightViewMaterials[i].SetTexture(_shaderSecondaryTexturePropId, p.Image.Textures[textureCount / 2 + i]);
                        }
                        break;
                    // Every material on both eyes gets the single Image.Texture and
                    // Depthmaps[0].Texture; the eye split comes from the half-height scale and
                    // offset in the setup table.
                    case PanoType.SphericalStereoDepthmap:
                        for (int i = 0; i < textureCount && i < LeftViewMaterials.Length; i++)
                        {
                            LeftViewMaterials[i].SetTexture(_shaderSecondaryTexturePropId, p.Image.Texture);
                            LeftViewMaterials[i].SetTexture(_shaderDepthSecondaryTexturePropId, p.Depthmaps[0].Texture);
                            RightViewMaterials[i].SetTexture(_shaderSecondaryTexturePropId, p.Image.Texture);
                            RightViewMaterials[i].SetTexture(_shaderDepthSecondaryTexturePropId, p.Depthmaps[0].Texture);
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Sets the scale and offset of the secondary slots; the swap handler copies these into
            // the primary slots together with the textures.
            SetupViewerBasingOnPanoType(pano.PanoType);

            SetSubViewerActive(true); //Always set active to override last pano's activation settings

            // The transform is cached only while the field is unset, so later calls keep the first
            // one.
            if (_spotsCanvasTf.IsNull())
            {
                _spotsCanvasTf = SceneElementsCanvas.transform;
            }
            if (!_spotsCanvasTf.IsNull())
            {
                SceneElementsCanvas.enabled = false;
            }

            // The landing angle is applied once per gallery change and never for the pano with Id
            // StartScreen; clearing GalleryChange first stops later SetPano calls from applying it
            // again.
            if (pano.Id != "StartScreen" && ContentManager.Instance.GalleryChange)
            {
                ContentManager.Instance.GalleryChange = false;
                float? landingAngle = null;
                if (pano.IsAngleSet) // already set on PC
                {
                    landingAngle = pano.PanoLandingAngle;
                }
                // Checked after IsAngleSet, so an override wins: with PanoLandingAngle 30 and an
                // override of 90 the player faces 90, and the override is consumed.
                if (pano.OverridePanoLandingAngle) // just overriden
                {
                    landingAngle = pano.ConsumeLandingAngleOverride();
                }
                SetLandingAngle(landingAngle);
            }
        }

        /// <summary>
        /// A null angle keeps the player's rotation; otherwise the local rotation becomes yaw only,
        /// so 90 gives Euler angles (0, 90, 0) and drops any pitch or roll.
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
        /// Each source material is copied twice so the eyes can take different scales and offsets;
        /// m_materials interleaves the copies, so 3 sources give [L0, R0, L1, R1, L2, R2]. Every
        /// copy starts with a displacement of 2.5.
        /// </summary>
        public override void Initialize(Material[] panoViewerMaterials, Material overlayMaterial)
        {
            m_materials = new Material[panoViewerMaterials.Length * 2];
            LeftViewMaterials = new Material[panoViewerMaterials.Length];
            RightViewMaterials = new Material[panoViewerMaterials.Length];

            for (int i = 0;i < panoViewerMaterials.Length;i++)
            {
                var leftMat = new Material(panoViewerMaterials[i]);
                var rightMat = new Material(panoViewerMaterials[i]);

                m_materials[i * 2] = leftMat;
                m_materials[i * 2 + 1] = rightMat;
                LeftViewMaterials[i] = leftMat;
                RightViewMaterials[i] = rightMat;
                leftMat.SetFloat(_displacementPropId, 2.5f);
                rightMat.SetFloat(_displacementPropId, 2.5f);
            }
            LeftViewRenderer.materials = LeftViewMaterials;
            RightViewRenderer.materials = RightViewMaterials;

            // Promotes the prepared pano. For every material, the secondary color and depth
            // textures move into the primary slots with their offsets and scales, the blend factor
            // returns to 0, and the secondary slots are emptied for the next SetPano. Each
            // Initialize call subscribes one more handler.
            E_OnSwapped += () => {
                for (int i = 0; i < m_materials.Length; i++)
                {
                    m_materials[i].SetTexture(_shaderPrimaryTexturePropId, m_materials[i].GetTexture(_shaderSecondaryTexturePropId));
                    m_materials[i].SetTextureOffset(_shaderPrimaryTexturePropId, m_materials[i].GetTextureOffset(_shaderSecondaryTexturePropId));
                    m_materials[i].SetTextureScale(_shaderPrimaryTexturePropId, m_materials[i].GetTextureScale(_shaderSecondaryTexturePropId));
                    m_materials[i].SetTexture(_shaderDepthTexturePropId, m_materials[i].GetTexture(_shaderDepthSecondaryTexturePropId));
                    m_materials[i].SetTextureOffset(_shaderDepthTexturePropId, m_materials[i].GetTextureOffset(_shaderDepthSecondaryTexturePropId));
                    m_materials[i].SetTextureScale(_shaderDepthTexturePropId, m_materials[i].GetTextureScale(_shaderDepthSecondaryTexturePropId));
                    m_materials[i].SetFloat(_blendFactorPropId, 0);
                    m_materials[i].SetTexture(_shaderSecondaryTexturePropId, null);
                    m_materials[i].SetTexture(_shaderDepthSecondaryTexturePropId, null);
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
        /// Only the two depth map types get entries: the mono one uses the whole texture with zero
        /// offset, the stereo one samples half its height.
        /// </summary>
        protected override void InitializeViewerSetupsByPanoType()
        {
            d_viewerSetupByPanoType.Add(PanoType.SphericalMonoDepthmap, () =>
            {
                for (int i = 0; i < LeftViewMaterials.Length; i++)
                {
                    LeftViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, Vector2.one);
                    RightViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, Vector2.one);
                    LeftViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, Vector2.zero);

                    // Depthmap stuff
                    LeftViewMaterials[i].SetTextureScale(_shaderDepthSecondaryTexturePropId, Vector2.one);
                    RightViewMaterials[i].SetTextureScale(_shaderDepthSecondaryTexturePropId, Vector2.one);
                    LeftViewMaterials[i].SetTextureOffset(_shaderDepthSecondaryTexturePropId, Vector2.zero);
                }
            });

            d_viewerSetupByPanoType.Add(PanoType.SphericalStereoDepthmap, () =>
            {
                for (int i = 0; i < LeftViewMaterials.Length; i++)
                {
                    // Scale (1, 0.5) samples half the height. The left eye's offset is (0, 0.5),
                    // the upper half, when PirateMode is on in the developer settings, and zero,
                    // the lower half, otherwise.
                    LeftViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, new Vector2(1, 0.5f));
                    RightViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, new Vector2(1, 0.5f));
                    LeftViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, JaltaTec.Settings.SettingsManager.CurrentDevSettings.PirateMode ? new Vector2(0, 0.5f) : Vector2.zero);

                    // Depthmap stuff
                    LeftViewMaterials[i].SetTextureScale(_shaderDepthSecondaryTexturePropId, new Vector2(1, 0.5f));
                    RightViewMaterials[i].SetTextureScale(_shaderDepthSecondaryTexturePropId, new Vector2(1, 0.5f));
                    LeftViewMaterials[i].SetTextureOffset(_shaderDepthSecondaryTexturePropId, JaltaTec.Settings.SettingsManager.CurrentDevSettings.PirateMode ? new Vector2(0, 0.5f) : Vector2.zero);
                }
            });

        }

        private bool _switchingPirateMode = false;
        public override void SetPirateMode(bool active)
        {
        }

        /// <summary>
        /// _duringSwap is raised before the base swap starts.
        /// </summary>
        public override void SwapWithDuration(float fadeTime)
        {
            _duringSwap = true;
            base.SwapWithDuration(fadeTime);
        }
        
    }
}
