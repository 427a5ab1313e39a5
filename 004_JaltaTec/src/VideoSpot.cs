/*
 * Defines the transfer shape of a video spot and the scene element built from it. The first
 * constructor copies id, position, content id and playback flags; the second also wraps a local
 * file path and the video's MIME type in VideoData, which the view opens for playback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;
using UnityEngine.EventSystems;
using JaltaTec;
using JaltaTec.Pano;
using Debug = UnityEngine.Debug;

[Serializable]
public class VideoSpotDTO : RemoteObject
{
    public string OrigId;
    public float Longitude;
    public float Latitude;

    public ContentInfo? Icon;
    public ContentInfo  Video;

    public bool Autoplay;
    public bool Loop;
    public bool Controls;
}

public class VideoSpot : SceneElement
{
    public VideoData _videoData { get; private set; }
    public MediaPlayer _videoPlayer { get; private set; }
    
    public string ContentId;

    public bool Autoplay;
    public bool Loop;
    public bool Controls;

    public VideoSpot(VideoSpotDTO videoSpotDto)
    {
        Id = videoSpotDto.Id;
        Longitude = videoSpotDto.Longitude;
        Latitude = videoSpotDto.Latitude;
        ContentId = videoSpotDto.Video.Id;
        Autoplay = videoSpotDto.Autoplay;
        Loop = videoSpotDto.Loop;
        Controls = videoSpotDto.Controls;
    }
    
    /// <summary>
    /// Only this constructor sets _videoData; instances from the other leave it unset.
    /// </summary>
    public VideoSpot(VideoSpotDTO videoSpotDto, string filepath) : this (videoSpotDto)
    {
        _videoData = new VideoData(
            contentPath: filepath,
            fileSource: FileSource.Local,
            mimeType: videoSpotDto.Video.Mime);
    }
}
