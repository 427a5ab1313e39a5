/*
 * Turns a deserialized video spot (coordinates plus video content info) into a runtime spot whose
 * video points at a local file inside a content directory.
 */
using System;
using Newtonsoft.Json;
using JaltaTec.Pano;
using UnityEngine;

[Serializable]
public class AnimationVideoSpotDTO : RemoteObject
{
    public float Latitude;
    public float Longitude;
    public ContentInfo Video;

    public override String ToString()
    {
        return "Id: [" + Video.Id + "]\n" +
               $"Lat: [{Latitude}]\n" +
               $"Lon: [{Longitude}]\n" +
               "Mime: [" + Video.Mime + "]";
    }
}

public class AnimationVideoSpot
{
    public AnimationVideoSpot(AnimationVideoSpotDTO spotDto, string contentDir)
    {
        Latitude = spotDto.Latitude;
        Longitude = spotDto.Longitude;
        // Trailing slashes or backslashes are trimmed so one '/' joins directory and id, e.g.
        // "cache\\" with id "abc" gives "cache/abc".
        string path = contentDir.TrimEnd('\\', '/') + "/" + spotDto.Video.Id;
        // Only mp4 gets an extension; any other mime type leaves the bare id as the file name.
        if (spotDto.Video.Mime == "video/mp4")
        {
            path += ".mp4";
        }

        Video = new VideoData(path, FileSource.Local, spotDto.Video.Mime);
    }

    public float Latitude;
    public float Longitude;
    public VideoData Video;
}
