/// <summary>
/// Serializable record pairing an original id and timestamp with content and depth settings.
/// </summary>
[System.Serializable]
public class DepthContentInfo
{
    public string OrigId;
    public string Timestamp;
    public ContentInfo Content;
    public DepthmapContentSettings AppSettings;
}
