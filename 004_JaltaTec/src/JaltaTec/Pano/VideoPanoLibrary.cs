/*
 * Looks up a video pano in the library content by exact match of its data's file path.
 */
namespace JaltaTec.Pano
{
    public class VideoPanoLibrary : PanoramicLibrary<VideoPano>
    {
        public bool TryGetPano(string imagePath, out VideoPano pano)
        {
            pano = null;
            for (var i = 0; i < content.Count; i++)
            {
                // When nothing matches, pano keeps the last item checked, or stays null if the
                // content is empty.
                pano = content[i];
                if (pano.Data != null && pano.Data.FilePath == imagePath)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
