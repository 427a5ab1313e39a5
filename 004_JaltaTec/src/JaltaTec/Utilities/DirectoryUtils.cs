/*
 * Static System.IO helpers for making sure folders exist, finding files, shortening paths so they
 * start at Assets, and copying folder trees. They keep no state, and System.IO exceptions pass
 * straight to the caller.
 */
using System.Collections.Generic;
using System.IO;

namespace JaltaTec.Utilities
{
    public static class DirectoryUtils
    {
        public static void EnsureDirectoryExistance(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static bool TryGetFile(string directory, string fileName, out string filePath)
        {
            // The pattern matches by prefix, so "model" finds "model.obj" or "model_v2.obj", and
            // the first entry of the returned array is used.
            string[] files = Directory.GetFiles(directory, fileName + "*", SearchOption.TopDirectoryOnly);

            if (files != null && files.Length > 0)
            {
                filePath = files[0];
                return true;
            }

            filePath = null;
            return false;
        }

        /// <summary>
        /// Depth-first: a folder's own files are listed before the files of its subfolders.
        /// </summary>
        public static List<string> FindFilesRecursively(string path, string pattern)
        {
            List<string> fileList = new List<string>();

            foreach (var filePath in Directory.GetFiles(path, pattern))
            {
                fileList.Add(filePath);
            }

            foreach (var directory in Directory.GetDirectories(path))
            {
                fileList.AddRange(FindFilesRecursively(directory, pattern));
            }

            return fileList;
        }

        /// used for paths with project root at Assets
        public static void TrimPathsToRelative(List<string> paths)
        {
            // The index is taken from the first path only and applied to all of them, so every
            // path must share the same prefix length. For example, "C:/proj/Assets/a.png" gives 8
            // and becomes "Assets/a.png". An empty list, or a first path without "Assets" (IndexOf
            // gives -1), makes this throw.
            int trimIndex = paths[0].IndexOf("Assets");

            for (int i = 0; i < paths.Count; i++)
            {
                paths[i] = paths[i].Remove(0, trimIndex);
            }
        }

        /// <summary>
        /// Existing files in the destination make File.Copy throw; subfolders are copied only when
        /// recursive is set.
        /// </summary>
        public static void CopyDirectory(string sourceDirectory, string destinationDirectory, bool recursive)
        {
            // Check if the source directory exists 
            if (!Directory.Exists(sourceDirectory))
                throw new DirectoryNotFoundException(sourceDirectory);

            // Create the destination directory 
            if (!Directory.Exists(destinationDirectory))
                Directory.CreateDirectory(destinationDirectory);

            // Copy the files in the source directory to the destination directory 
            foreach (string file in Directory.GetFiles(sourceDirectory))
            {
                string targetFilePath = Path.Combine(destinationDirectory, Path.GetFileName(file));
                File.Copy(file, targetFilePath);
            }

            // copy subdirectories
            if (recursive)
            {
                foreach (string subDir in Directory.GetDirectories(sourceDirectory))
                {
                    // Path.GetFileName on a folder path gives its last segment, so each subfolder
                    // is recreated under the destination with the same name.
                    string newDestinationDir = Path.Combine(destinationDirectory, Path.GetFileName(subDir));
                    CopyDirectory(subDir, newDestinationDir, recursive);
                }
            }
        }

    }
}
