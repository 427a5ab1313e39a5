/*
 * Three enum values, IFD0, EXIF and GPS, numbered 0, 1 and 2 in order.
 */
namespace ExifLib
{
    public enum IFD
    {
        IFD0,
        EXIF,
        GPS
    }
}
