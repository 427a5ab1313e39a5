// Stand-in for the desktop file-picker plug-in (namespace Picker) that PCImagePicker opens.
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

        /// <summary>True from Open until the host answers with Pick.</summary>
        public static bool IsOpen { get; private set; }

        /// <summary>Opens the open-file dialog; the host answers with Pick.</summary>
        public static void Open()
        {
            IsOpen = true;
        }

        /// <summary>
        /// An empty path, or one naming no file, counts as a cancel.
        /// </summary>
        public static void Pick(string path)
        {
            IsOpen = false;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                E_OnCancelled?.Invoke();
            else
                E_OnFilePicked?.Invoke(Path.GetFullPath(path));
        }
    }
}
