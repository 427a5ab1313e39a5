/*
 * Cycles a UI Image through the frames of a multi-frame picture while the component is enabled;
 * Animate supplies frames and per-frame times and enables it, and Update swaps frames.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace JaltaTec.Pano
{
    public class GifAnimator : MonoBehaviour
    {
        private Image TargetImage = null;
        Sprite[] _sprites;
        float[] _times;
        int spriteIndex;
        float _lastFrameSwapTime;

        public void Animate(PictureData picData, Image targetImage)
        {
            // Fewer than two frames, a frame-time count that differs from the frame count, or a
            // missing target disables the component so Update stops running.
            if (picData == null ||
                picData.Textures.Length < 2 ||
                picData.Textures.Length != picData.FrameTimes.Length ||
                targetImage == null)
            {
                enabled = false;
                return;
            }

            TargetImage = targetImage;
            _sprites = picData.Textures.Select(frame => frame.GetSprite()).ToArray();
            _times = picData.FrameTimes;
            spriteIndex = 0;

            enabled = true;
        }

        void Update()
        {
            float time = Time.time;

            // The wait before showing frame i is _times[i] from the last swap: with times {0.1,
            // 0.2} and frame 0 shown at 1.0, frame 1 appears on the first Update after 1.2.
            if (_lastFrameSwapTime + _times[spriteIndex] < time)
            {
                TargetImage.sprite = _sprites[spriteIndex];

                spriteIndex++;
                // Wraps back to frame 0 after the last one.
                spriteIndex %= _sprites.Length;
                _lastFrameSwapTime = time;
            }
        }
    }

}
