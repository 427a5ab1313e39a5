/*
 * Sub-viewer for horizontal cube-strip panoramas, mono or stereo. Its setup actions set each face
 * material's texture scale, offset and render queue. When the texture plugin reports tiled-texture
 * support, each material shows its whole texture; otherwise each material samples one sixth of a
 * single strip. It also implements pirate mode, which blends the left eye over to the right eye's
 * image and back.
 */
using JaltaTec.Settings;
using JaltaTec.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JaltaTec.Pano
{
    public class VstripSubViewer : SubViewer
    {
        private bool _switchingPirateMode = false;
        
        protected override void InitializeViewerSetupsByPanoType()
        {
            if (MonoSingleton<TexturePluginsController>.Instance.SupportTilledTextures)
            {
                
                // Tiled: SetPano gives face i its own texture i, so full scale and zero offset
                // show it whole.
                d_viewerSetupByPanoType.Add(PanoType.CubeStripMonoHorizontal, () =>
                {
                    for (int i = 0; i < LeftViewMaterials.Length; i++)
                    {
                        LeftViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, Vector2.one);
                        RightViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, Vector2.one);
                        
                        LeftViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, Vector2.zero);
                        RightViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, Vector2.zero);

                        // 2000 is Unity's Geometry render queue.
                        LeftViewMaterials[i].renderQueue = 2000;
                        RightViewMaterials[i].renderQueue = 2000;

                    }
                });
                
                d_viewerSetupByPanoType.Add(PanoType.CubeStripStereoHorizontal, () =>
                {
                    for (int i = 0; i < LeftViewMaterials.Length; i++)
                    {
                        LeftViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, Vector2.one);
                        RightViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, Vector2.one);
                        
                        LeftViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, Vector2.zero);
                        RightViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, Vector2.zero);

                        LeftViewMaterials[i].renderQueue = 2000;
                        RightViewMaterials[i].renderQueue = 2000;

                    }
                });

                // Returning here avoids adding the same keys twice, which Dictionary.Add would
                // reject with an exception.
                return;
            }
            
            d_viewerSetupByPanoType.Add(PanoType.CubeStripMonoHorizontal, () =>
            {
                for (int i = 0; i < LeftViewMaterials.Length; i++)
                {
                    // Example: face 2 gets scale (1/6, 1) and offset (1/3, 0), covering u from
                    // 0.333 to 0.5 of the strip.
                    LeftViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, new Vector2(1f/6,1));
                    RightViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, new Vector2(1f/6,1));
                    
                    LeftViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, new Vector2(1f/6 * i,0));
                    RightViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, new Vector2(1f/6 * i,0));

                    LeftViewMaterials[i].renderQueue = 2000;
                    RightViewMaterials[i].renderQueue = 2000;

                }
            });
            
            d_viewerSetupByPanoType.Add(PanoType.CubeStripStereoHorizontal, () =>
            {
                for (int i = 0; i < LeftViewMaterials.Length; i++)
                {
                    LeftViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, new Vector2(1f/6,1));
                    RightViewMaterials[i].SetTextureScale(_shaderSecondaryTexturePropId, new Vector2(1f/6,1));
                    
                    // Each material samples the sixth of its eye's strip that matches its face index.
                    LeftViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, new Vector2(1f/6 * i,0));
                    RightViewMaterials[i].SetTextureOffset(_shaderSecondaryTexturePropId, new Vector2(1f/6 * i,0));

                    LeftViewMaterials[i].renderQueue = 2000;
                    RightViewMaterials[i].renderQueue = 2000;

                }
            });
        }
        
        
        /// <summary>
        /// Ignored while new content waits in the secondary slot, while the dev setting is off, or
        /// while a previous switch is still blending.
        /// </summary>
        public override void SetPirateMode(bool active)
        {
            if (HavePreparedPano || !SettingsManager.CurrentDevSettings.PirateMode || _switchingPirateMode)
                return;

            _switchingPirateMode = true;
            
            // Loaded animation overlays are hidden while pirate mode is on and shown again when it
            // turns off.
            if (_leftOverlay.AnimationLoaded)
            {
                _leftOverlay.gameObject.SetActive(!active);
            }

            if (_rightOverlay.AnimationLoaded)
            {
                _rightOverlay.gameObject.SetActive(!active);
            }
                

            // When turning on, caches the left eye's current primary textures so turning off can
            // bring them back.
            if (active)
                texturesCache = new Texture[LeftViewMaterials.Length];
            
            for (int i = 0; i < LeftViewMaterials.Length; i++)
            {
                Material leftMat = LeftViewMaterials[i];
                Material rightMat = RightViewMaterials[i];
                if (active)
                    texturesCache[i] = leftMat.GetTexture(_shaderPrimaryTexturePropId);
                // Turning on puts the right eye's image into the left secondary slot. Turning off
                // puts back the cached texture, or falls back to the left's current primary when
                // no entry exists.
                leftMat.SetTexture(_shaderSecondaryTexturePropId, active
                    ? rightMat.GetTexture(_shaderPrimaryTexturePropId)
                    : (texturesCache != null && i < texturesCache.Length ? texturesCache[i] : leftMat.GetTexture(_shaderPrimaryTexturePropId)));
            }
            
            
            // Blends only the left-eye materials over 0.5 s. On completion it promotes secondary
            // to primary, as the swap handler does, but for the left eye only. The promotion is
            // skipped if new content was prepared meanwhile, since that content now occupies the
            // secondary slots.
            MaterialFaderV2.FadeInWithDuration(LeftViewMaterials, _blendFactorPropId, 0.5f, () =>
            {
                _switchingPirateMode = false;
                
                if (HavePreparedPano)
                    return;
                
                for (int i = 0; i < LeftViewMaterials.Length; i++)
                    {
                        Material leftMat = LeftViewMaterials[i];
                        leftMat.SetTexture(_shaderPrimaryTexturePropId, leftMat.GetTexture(_shaderSecondaryTexturePropId));
                        leftMat.SetFloat(_blendFactorPropId, 0);
                        leftMat.SetTexture(_shaderSecondaryTexturePropId, null);
                    }
            });
        }

        /// <summary>
        /// Left-eye primary textures taken when pirate mode last turned on, indexed like
        /// LeftViewMaterials. The cache is kept after turning off.
        /// </summary>
        private Texture[] texturesCache;
    }
}
