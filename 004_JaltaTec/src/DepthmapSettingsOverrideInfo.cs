/// <summary>
/// Pairs a gallery id and a panorama id with the depth-map settings meant for that panorama; the
/// constructor only stores the three values.
/// </summary>
public class DepthmapSettingsOverrideInfo
{
    public string galleryId;
    public string panoId;
    public DepthmapContentSettings settings;

    public DepthmapSettingsOverrideInfo(string galleryId, string panoId, DepthmapContentSettings settings)
    {
        this.galleryId = galleryId;
        this.panoId = panoId;
        this.settings = settings;
    }
}
