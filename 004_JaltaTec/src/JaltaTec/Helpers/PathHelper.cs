using System.Collections.Generic;
using System.Linq;
namespace JaltaTec.Helpers
{
    public static class PathHelper
    {
        /// <summary>
        /// Converts a any complete path ( I am using this to convert the FileBrowser.OpenSingleFile() method to a relative path )
        ///
        /// ex C:/somePath/someFolder/someFile
        /// to
        /// somePath/someFolder/someFile
        /// </summary>
        public static void ConvertToRelativePath(ref string path)
        {
            // Paths shorter than four characters are left untouched, so a bare drive root like
            // "C:/" is never stripped.
            if (path == null || path.Length < 4)
                return;

            //starting with someDrive:\ -> remove it
            if (path[1] == ':')
                path = path.Remove(0, 3);
        }

        /// <summary>
        /// Each path must start with Config.StoragePath; the prefix is cut by length only, so a
        /// path shorter than it throws.
        /// </summary>
        public static List<string> GetRelativeStoragePathsFromFullPath(List<string> fullPaths)
        {
            return fullPaths.Select(
                path =>
                {
                    return path.Remove(0, Config.StoragePath.Length);
                }
            ).ToList();
        }

    }
}
