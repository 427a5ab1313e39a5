namespace JaltaTec.Pano
{
    /// <summary>
    /// Home of helpers taken over from other code; the scroll view imports it with using static
    /// and currently calls none of them.
    /// </summary>
    public static class BorrowedUtils
    {
    }
}
