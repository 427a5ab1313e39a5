// Stand-in for the SimpleFileBrowser plug-in (namespace SimpleFileBrowser; see README). The files only import
// the namespace and no file dialog is opened by them, so the class holds nothing.
namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
    }
}
