/*
 * Rebuilds a Gallery purely from files already on disk for a remote gallery description. It asks
 * the remote gallery for its download list and counts listed files that are absent locally; if any
 * are absent it returns a content-less gallery marked as needing download. Otherwise it creates
 * local panos, videos, BGM tracks and an optional minimap pointing into the gallery's download
 * directory, marks them downloaded, and returns a set-up local gallery.
 */
using System.Collections.Generic;
using System.IO;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.Networking;

public static class CachedContentLoader
{
    public static Gallery LoadGallery(RemoteGallery remoteGallery, string galleryParentDir)
    {
        // Plain concatenation, so galleryParentDir must already end with a separator, e.g.
        // "cache/" and id "g1" give "cache/g1/".
        string projDownloadDir = galleryParentDir + remoteGallery.Id + "/";
        GalleryUpdateInfo galleryUpdateInfo = remoteGallery.GetDownloadList(galleryParentDir);

        //Get thumbnail
        Picture thumbnail;
        // The cached thumbnail is used only when a thumbnail request exists and its file is on
        // disk; otherwise a bundled Resources image stands in.
        if (galleryUpdateInfo.ThumbnailDownloadRequest != null && File.Exists(galleryUpdateInfo.ThumbnailDownloadRequest.OutputPath))
            thumbnail = new Picture(galleryUpdateInfo.ThumbnailDownloadRequest.OutputPath,
                FileSource.Local, remoteGallery.ThumbnailContent.Mime, 1, 1);
        else
            thumbnail = new Picture("defaultProjectThumbnail", FileSource.Resources, "image/png", 1, 1);


        //Check if any content is missing
        int contentMissing = 0;
        // Entries are rechecked on disk: an entry whose output file already exists is not counted,
        // so only truly absent files force a download.
        foreach (KeyValuePair<PanoElementPath, FileDownloadRequest> content in galleryUpdateInfo.FilesMissing)
        {
            if (!File.Exists(content.Value.OutputPath))
            {
                contentMissing++;
            }
        }

        foreach (KeyValuePair<PanoElementPath, FileDownloadRequest> content in galleryUpdateInfo.FilesToUpdate)
        {
            if (!File.Exists(content.Value.OutputPath))
            {
                contentMissing++;
            }
        }

        // One absent file is enough, e.g. 0 missing plus 1 to-update file not on disk gives 1 and
        // this branch returns.
        if (contentMissing > 0)
        {
            // Missing content means the gallery needs to download, with or without a thumbnail
            // request.
            Gallery gallery = new Gallery(remoteGallery, null, thumbnail, null)
            {
                DownloadStatus = DownloadStatus.NeedsToDownload,
                Source = ViewableSource.Local
            };
            // Setup runs on both returned galleries, after their properties have been assigned by
            // the initializers.
            gallery.Setup();
            return gallery;
        }

        //Otherwise return gallery with just cached content(which might be none)
        List<PanoramicContent> contentList = new List<PanoramicContent>();
        if (remoteGallery.Panos != null)
        {
            for (int i = 0; i < remoteGallery.Panos.Count; i++)
            {
                // Each pano and video is marked Downloaded and Hidden without checking its own
                // file; the earlier count is what stands for presence.
                var pano = new Pano(remoteGallery.Panos[i], projDownloadDir, true)
                {
                    DownloadStatus = DownloadStatus.Downloaded,
                    Attribute = ContentAttribute.Hidden
                };
                pano.Source = ViewableSource.Local;
                pano.Setup();
                contentList.Add(pano);
            }
        }

        if (remoteGallery.Videos != null)
        {
            for (int i = 0; i < remoteGallery.Videos.Count; i++)
            {
                var video = new VideoPano(remoteGallery.Videos[i], projDownloadDir, false)
                {
                    DownloadStatus = DownloadStatus.Downloaded,
                    Attribute = ContentAttribute.Hidden
                };
                video.Source = ViewableSource.Local;
                video.Setup();
                contentList.Add(video);
            }
        }

        List<Bgm> bgmPlaylist = new List<Bgm>();
        if (remoteGallery.Bgm != null)
        {
            for (int i = 0; i < remoteGallery.Bgm.Count; i++)
            {
                var remoteBgm = remoteGallery.Bgm[i];
                // The content id becomes the file name as is, with no extension added.
                string filePath = Path.Combine(projDownloadDir, remoteBgm.ContentId);
                Bgm bgm = new Bgm(remoteBgm, filePath);
                bgmPlaylist.Add(bgm);
            }
        }

        MiniMap miniMap = null;
        // The minimap stays null when the remote gallery has none.
        if (remoteGallery.MiniMap != null)
            miniMap = new MiniMap(remoteGallery.MiniMap, projDownloadDir);

        Gallery localGallery = new Gallery(remoteGallery, contentList, thumbnail, miniMap)
        {
            BgmPlaylist = bgmPlaylist,
            DownloadStatus = DownloadStatus.Downloaded,
            Source = ViewableSource.Local
        };
        localGallery.Setup();
        return localGallery;
    }
}
