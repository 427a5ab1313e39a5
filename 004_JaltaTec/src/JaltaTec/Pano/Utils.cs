/*
 * Guesses a pano's PanoType from its texture's width-to-height ratio.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JaltaTec.Pano
{
    public class Utils
    {
        private static Dictionary<int, PanoType> d_panoTypeByWidthToHeightRatio = new Dictionary<int, PanoType>()
        {
            [1] = PanoType.SphericalStereoStandard,
            [2] = PanoType.SphericalMonoStandard,
        };

        public static PanoType GetPanoType(Texture2D panoTexture)
        {
            // Integer division truncates the ratio: 4096x2048 gives 2, which maps to mono;
            // 2048x2048 gives 1 and 3000x2000 also gives 1, both mapping to stereo. A height of 0
            // throws DivideByZeroException.
            int fileRatio = panoTexture.width / panoTexture.height;
            PanoType panoType = PanoType.SphericalMonoStandard;

            d_panoTypeByWidthToHeightRatio.TryGetValue(fileRatio, out panoType);

            return panoType;
        }
    } 
}
