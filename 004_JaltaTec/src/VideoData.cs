/*
 * Serializable video content record whose constructor passes path, source and optional MIME type
 * to ContentData.
 */
using JaltaTec;
using JaltaTec.Pano;

[System.Serializable]
public class VideoData : ContentData
{
    public VideoData()
    { }

    public VideoData(string contentPath, FileSource fileSource, string mimeType = default) : base(contentPath,
        fileSource, mimeType)
    {
    }
}
