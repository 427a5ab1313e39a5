using System;
using System.IO;

namespace Picker
{
    /// <summary>
    /// The desktop file picker plug-in: reports the file the user chose, or that they cancelled.
    /// The open-file dialog is the host's (Player's); it hands the chosen path to Pick.
    /// </summary>
    public static class FilePicker
    {
        public static event Action<string> E_OnFilePicked;
        public static event Action E_OnCancelled;

        /// <summary>
        /// An empty path, or one naming no file, counts as a cancel.
        /// </summary>
        public static void Pick(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                E_OnCancelled?.Invoke();
            else
                E_OnFilePicked?.Invoke(Path.GetFullPath(path));
        }
    }
}
