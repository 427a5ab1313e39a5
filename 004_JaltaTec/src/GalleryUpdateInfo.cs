/*
 * Extends the update record with the replacement gallery data and a single thumbnail download
 * request.
 */
using Newtonsoft.Json;
using JaltaTec;
using JaltaTec.Helpers;
using JaltaTec.Utilities;
using UnityEngine;
using UnityEngine.Networking;
using JaltaTec.Pano;

public class GalleryUpdateInfo : ContentUpdateInfo
{
    public RemoteGallery NewGalleryData;
    public FileDownloadRequest ThumbnailDownloadRequest;
}
