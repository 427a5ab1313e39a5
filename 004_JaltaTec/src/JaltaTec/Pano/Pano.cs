/*
 * Describes one still panorama: its image or images, optional depthmaps and their settings, on top
 * of the panoramic data of its base class. It can be built empty, from remote data with or without
 * a content directory, or from explicit values, and FromRemotePano builds a hidden, predefined
 * placeholder loaded from Resources. The directory constructor derives the image count and whether
 * depthmaps exist from the pano type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JaltaTec.Pano
{
    /// <summary>
    /// A standard pano with the given Settings
    /// </summary>
    [System.Serializable]
    public class Pano : PanoramicContent
    {
        /// <summary>
        /// One slot by default so Image can be read or set without first assigning Images.
        /// </summary>
        [UnityEngine.SerializeField] private Picture[] _images = new Picture[1];
        [UnityEngine.SerializeField] private Picture[] _depthmaps = new Picture[1];
        
        /// <summary>
        /// Image is slot 0 of Images and is skipped by JSON so the picture is serialized once,
        /// through Images; both accessors fail when Images is null or empty.
        /// </summary>
        [JsonIgnore]
        public Picture Image
        {
            get => Images[0];
            set => Images[0] = value;
        }

        public Picture[] Images
        {
            get => _images;
            set => _images = value;
        }

        public Picture[] Depthmaps
        {
            get => _depthmaps;
            set => _depthmaps = value;
        }

        private DepthmapContentSettings _depthmapContentSettings;

        public DepthmapContentSettings DepthmapContentSettings
        {
            get => _depthmapContentSettings;
            set => _depthmapContentSettings = value;
        }

        public override ViewableType ViewableType => ViewableType.Pano;

        public bool PluginFailedLoad = false;

        public Pano() { }

        public Pano(RemotePanoramic p, bool isPredefined) : base(p, isPredefined) { }

        public Pano(string id, string name = null, PanoType panoType = PanoType.SphericalMonoStandard, Picture image = null, Picture thumbnail = null, List<Warp> warps = null, List<InfoSpot> contextualInfo = null, bool isPredefined = false, ContentAttribute contentAttribute = ContentAttribute.None, Picture[] depthmaps = null, DepthmapContentSettings depthmapContentSettings = null)
        {
            Id = id;
            // A null name falls back to the id.
            Name = name ?? id;
            PanoType = panoType;
            Thumbnail = thumbnail;

            Image = image;
            Warps = warps;
            InfoSpots = contextualInfo;
            IsPredefined = isPredefined;
            Attribute = contentAttribute;
            // A null depthmaps argument replaces the default one-slot array with null.
            Depthmaps = depthmaps;
            DepthmapContentSettings = depthmapContentSettings;
        }

        public Pano(RemotePanoramic p, string contentDir, bool isPredefined) : base(p, contentDir, isPredefined)
        {
            // Horizontal cube strips hold 6 images, 12 in stereo; every other type holds 1, and
            // that count is passed to the Picture.
            var noOfImages = p.PanoType == PanoType.CubeStripStereoHorizontal
                ? 12
                : p.PanoType == PanoType.CubeStripMonoHorizontal
                    ? 6
                    : 1;
            Image = new Picture(contentDir + p.Content.Id, FileSource.Local, p.Content.Mime, noOfImages);

            // Only the depthmap types read p.Depthmap here, so for them it must be present; all
            // other types end with no depthmaps.
            if (p.PanoType == PanoType.SphericalMonoDepthmap ||
                p.PanoType == PanoType.SphericalStereoDepthmap)
            {
                Depthmaps = new Picture[1];
                Depthmaps[0] = new Picture(contentDir + p.Depthmap.Content.Id, FileSource.Local, p.Depthmap.Content.Mime, 1);
            }
            else
            {
                Depthmaps = null;
            }

            // Null when the remote pano has no depthmap.
            DepthmapContentSettings = p.Depthmap?.AppSettings;
        }

        /// <summary>
        /// Returns all Pano data as text
        /// </summary>
        public override string ToString()
        {
            return $"{base.ToString()}\nPanoType: {PanoType}\nImage: {Image}\n";
        }

        /// <summary>
        /// Creates a hidden placeholder pano from data provided in a remotePano.
        /// </summary>
        /// <param name="remotePano">The remote pano the placeholder is created for.</param>
        public static Pano FromRemotePano(RemotePanoramic remotePano)
        {
            // Uses the constructor without a content directory and marks the placeholder
            // predefined; together with the Hidden attribute set below, this keeps it through the
            // RemoveAll methods of ContentLibrary and MainLibrary.
            Pano placeholder = new Pano(remotePano, true);
            // The image path is Panos/ followed by the content id, loaded from Resources.
            Picture mockImage = new Picture($"Panos/{remotePano.ContentId}", FileSource.Resources, remotePano.Content.Mime);
            Picture mockThumbnail = new Picture("", FileSource.Resources, remotePano.Content.Mime);
            placeholder.PanoType = remotePano.PanoType;
            placeholder.Image = mockImage;
            placeholder.Thumbnail = mockThumbnail;
            placeholder.Attribute = ContentAttribute.Hidden;
            
            List<Bgm> bgmList = new List<Bgm>();
            // A missing Bgm list yields an empty playlist, not null; each track's path is Music/
            // followed by its content id.
            if (remotePano.Bgm != null)
            {
                for (int i = 0; i < remotePano.Bgm.Count; i++)
                {
                    RemoteBgm remoteBgm = remotePano.Bgm[i];
                    Bgm newBgm = new Bgm(remoteBgm, $"Music/{remoteBgm.ContentId}");
                    bgmList.Add(newBgm);
                }
            }
            placeholder.BgmPlaylist = bgmList;
            
            return placeholder;
        }
    }
}
