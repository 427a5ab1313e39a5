// Stand-in for Unity's UnityEngine.Windows.File (see README): HtmlParser names it in a using alias and calls none of it.
namespace UnityEngine.Windows
{
    public static class File
    {
    }
}
