/*
 * Spherical sub-viewer that maps panorama textures onto the left- and right-eye materials. SetPano
 * records the content so LateUpdate can copy the current video frame into every material while
 * that video is the viewed pano and playing. The per-type setups fill the base class's dictionary
 * with actions that set the secondary texture's scale and offset, where a half-height scale
 * selects one half of a stereo image and a negative y scale flips video frames. SetPirateMode
 * crossfades the left-eye materials to a different half of the image and then writes the result
 * back into the primary slot.
 */
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using JaltaTec.Settings;
using JaltaTec.Utilities;
using Random = System.Random;

namespace JaltaTec.Pano
{
    public class SphericalSubViewer : SubViewer
    {
        /// <summary>
        /// Set before the base call in SetPano, so LateUpdate sees the same content the base class
        /// was given.
        /// </summary>
        private PanoramicContent m_panoramic;

        private int _currentFrame;

        /// <summary>
        /// True from the start of a pirate-mode crossfade until its completion callback; calls
        /// arriving meanwhile return without effect.
        /// </summary>
        private bool _switchingPirateMode;
        
        public override void SetPano(PanoramicContent pano)
        {
            m_panoramic = pano;
            base.SetPano(pano);
        }

        private void LateUpdate()
        {
            // Only the pano currently viewed in ContentManager is updated, matched by Id; the cast
            // below relies on ViewableType VideoPano meaning the object is a VideoPano.
            if (m_panoramic != null && m_panoramic.ViewableType == ViewableType.VideoPano &&
                m_panoramic.Id == MonoSingleton<ContentManager>.Instance.ViewedPano.Id)
            {
                var pano = (VideoPano) m_panoramic;

                if (pano.Player == null)
                {
                    return;
                }
                
                MediaPlayer mediaPlayer = pano.Player;

                if (pano.Player.Control.IsPlaying())
                {
                    Texture texture = mediaPlayer.TextureProducer.GetTexture();

                    for (int i = 0; i < m_materials.Length; i++)
                    {
                        // While a swap is running the frame goes into the secondary slot,
                        // otherwise into the primary one.
                        m_materials[i].SetTexture(_duringSwap ? _shaderSecondaryTexturePropId : _shaderPrimaryTexturePropId, texture);
                    }
                }
            }
        }

        /// <summary>
        /// Uses Dictionary.Add, so a second call for the same pano type throws; each loop indexes
        /// RightViewMaterials with the left array's index, so it must hold at least as many
        /// entries.
        /// </summary>
        protected override void InitializeViewerSetupsByPanoType()
        {
            d_viewerSetupByPanoType.Add(PanoType.SphericalMonoStandard, () =>
            {
                for (int i = 0; i < LeftViewMaterials.Length; i++)
                {
                    LeftViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, Vector2.one);
                    RightViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, Vector2.one);
                    LeftViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, Vector2.zero);
                }
            });
            
            d_viewerSetupByPanoType.Add(PanoType.SphericalMonoDepthmap, () =>
            {
                for (int i = 0; i < LeftViewMaterials.Length; i++)
                {
                    LeftViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, Vector2.one);
                    RightViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, Vector2.one);
                    LeftViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, Vector2.zero);
                }
            });
            
            d_viewerSetupByPanoType.Add(PanoType.SphericalStereoStandard, () =>
            {
                for (int i = 0; i < LeftViewMaterials.Length; i++)
                {
                    // A 0.5 y scale samples half the image height; the left offset of 0.5 in
                    // pirate mode moves that window to v 0.5–1, otherwise it covers v 0–0.5.
                    LeftViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, new Vector2(1, 0.5f));
                    RightViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, new Vector2(1, 0.5f));
                    LeftViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, SettingsManager.CurrentDevSettings.PirateMode ? new Vector2(0, 0.5f) : Vector2.zero);
                }
            });
            
            d_viewerSetupByPanoType.Add(PanoType.SphericalStereoDepthmap, () =>
            {
                for (int i = 0; i < LeftViewMaterials.Length; i++)
                {
                    LeftViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, new Vector2(1, 0.5f));
                    RightViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, new Vector2(1, 0.5f));
                    LeftViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, SettingsManager.CurrentDevSettings.PirateMode ? new Vector2(0, 0.5f) : Vector2.zero);
                }
            });
            
            d_viewerSetupByPanoType.Add(PanoType.VidSphericalMono, () =>
            {
                for (int i = 0; i < LeftViewMaterials.Length; i++)
                {
                    // A y scale of -1 flips the frame vertically; the stereo video setup below
                    // uses -0.5 to flip and halve it at once.
                    LeftViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, new Vector2(1, -1));
                    RightViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, new Vector2(1, -1));
                    LeftViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, Vector2.zero);
                }
            });
            
            d_viewerSetupByPanoType.Add(PanoType.VidSphericalStereo, () =>
            {
                for (int i = 0; i < LeftViewMaterials.Length; i++)
                {
                    LeftViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, new Vector2(1, -0.5f));
                    RightViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, new Vector2(1, -0.5f));
                    LeftViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, SettingsManager.CurrentDevSettings.PirateMode ? new Vector2(0, 0.5f) : Vector2.zero);
                }
            });
        }

        public override void SetPirateMode(bool active)
        {
            // Skipped when a pano is already prepared, when the dev setting is off, or while a
            // previous switch is still fading.
            if (HavePreparedPano || !SettingsManager.CurrentDevSettings.PirateMode || _switchingPirateMode)
            {
                return;
            }

            _switchingPirateMode = true;
            
            // Overlays are toggled only if their animation has loaded; otherwise their active
            // state is left unchanged.
            if (_leftOverlay.AnimationLoaded)
            {
                _leftOverlay.gameObject.SetActive(!active);
            }

            if (_rightOverlay.AnimationLoaded)
            {
                _rightOverlay.gameObject.SetActive(!active);
            }

            for (int i = 0; i < LeftViewMaterials.Length; i++)
            {
                Material material = LeftViewMaterials[i];
                // The secondary slot gets the same texture as the primary, so only the offset
                // differs and the blend shows the shift between image halves.
                material.SetTexture(_shaderSecondaryTexturePropId, material.GetTexture(_shaderPrimaryTexturePropId));
                // Active gives offset 0, inactive gives 0.5, the reverse of the offsets the stereo
                // setups pick for the same setting.
                material.SetTextureOffset(_shaderSecondaryTexturePropId, active ? Vector2.zero : new Vector2(0, 0.5f));
            }
            
            MaterialFaderV2.FadeInWithDuration(LeftViewMaterials, _blendFactorPropId, 0.5f, () =>
            {
                _switchingPirateMode = false;

                // If a pano was prepared during the fade, the slots are left as they are and the
                // copy-back is skipped.
                if (HavePreparedPano)
                {
                    return;
                }
                
                for (int i = 0; i < LeftViewMaterials.Length; i++)
                {
                    Material material = LeftViewMaterials[i];
                    // The faded-in secondary state is copied into the primary slot and the blend
                    // reset to 0, so the image stays the same while the secondary slot is freed
                    // for the next swap.
                    material.SetTexture(_shaderPrimaryTexturePropId, material.GetTexture(_shaderSecondaryTexturePropId));
                    material.SetTextureOffset(_shaderPrimaryTexturePropId, material.GetTextureOffset(_shaderSecondaryTexturePropId));
                    material.SetTextureScale(_shaderPrimaryTexturePropId, material.GetTextureScale(_shaderSecondaryTexturePropId));
                    material.SetFloat(_blendFactorPropId, 0f);
                    material.SetTexture(_shaderSecondaryTexturePropId, null);
                }
            });
        }
    }
}
