/*
 * Keeps static texture-animation state: a native-sized handle, a frame list, an animating flag and
 * a current frame index, with no methods.
 */
using System.Collections.Generic;
using JaltaTec.Pano;
using UnityEngine;

namespace JaltaTec
{
    public static class TextureAnimationController
    {
        private static nint _baseTexHandle;
        private static List<AnimationFrame> _frames = new List<AnimationFrame>();
        private static bool _animating;
        private static int _currFrame;
    }
}
