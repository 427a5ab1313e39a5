/*
 * Builds a scene element from a RemoteMediaSpot, copying its latitude, longitude, id and
 * hyperlink. The second constructor also sets Image to a local Picture.
 */
using System;
using UnityEngine;
using JaltaTec;
using JaltaTec.Pano;
using JaltaTec.Helpers;

[Serializable]
public class ImageSpot : SceneElement
{
    public Picture Image;
    public string Hyperlink;

    public ImageSpot(RemoteMediaSpot remoteMediaSpot)
    {
        Latitude = remoteMediaSpot.Latitude;
        Longitude = remoteMediaSpot.Longitude;
        Id = remoteMediaSpot.Id;
        Hyperlink = remoteMediaSpot.Hyperlink;
    }

    public ImageSpot(RemoteMediaSpot remoteMediaSpot, string contentDir) : this(remoteMediaSpot)
    {
        // The file path is contentDir plus the content id joined by plain concatenation, so
        // contentDir must already end with a separator.
        Image = new Picture(contentDir + remoteMediaSpot.Content.Id, FileSource.Local, remoteMediaSpot.Content.Mime,
            1, 1);
    }
}
