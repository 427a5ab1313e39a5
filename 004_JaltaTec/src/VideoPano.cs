/*
 * Video panorama content plus its playback settings. Each constructor picks stereo or mono from
 * the name and sets up the settings, and the one given a content folder also points Data at the
 * local video file. VideoPanoSettings fills in defaults for loop, destination and delay, and later
 * resolves the destination id to a panoramic from the gallery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using RenderHeads.Media.AVProVideo;
using JaltaTec.Pano;


[Serializable]
public class VideoPano : PanoramicContent
{
    [JsonIgnore]
    public override ViewableType ViewableType => ViewableType.VideoPano;

    public VideoData Data;
    public VideoPanoSettings Settings;

    public MediaPlayer Player { get; set; }

    public VideoPano()
    {
        // The pano type is chosen by name: "_stereo_" in any case gives a stereo spherical video,
        // anything else a mono one. Name must be non-null before this constructor runs.
        PanoType = Name.ToUpper().Contains("_STEREO_") ? PanoType.VidSphericalStereo : PanoType.VidSphericalMono;
        Settings = new VideoPanoSettings();
    }
    
    public VideoPano(RemotePanoramic p, bool isPredefined) : base(p, isPredefined)
    {
        // For example, beach_stereo_01 is stereo, while stereo_beach is mono because the word must
        // have an underscore on both sides.
        PanoType = p.Name.ToUpper().Contains("_STEREO_") ? PanoType.VidSphericalStereo : PanoType.VidSphericalMono;
        Settings = new VideoPanoSettings(p.Settings);
    }

    
    public VideoPano(RemotePanoramic p, string contentDir, bool isPredefined) : base(p, contentDir, isPredefined)
    {
        PanoType = p.Name.ToUpper().Contains("_STEREO_") ? PanoType.VidSphericalStereo : PanoType.VidSphericalMono;
        // Only the exact mime type video/mp4 gets the .mp4 extension; any other type uses the bare
        // content id as the file name.
        var extension = p.Content.Mime == "video/mp4" ? ".mp4" : "";
        Data = new VideoData(contentDir + p.Content.Id + extension, FileSource.Local, p.Content.Mime);
        Settings = new VideoPanoSettings(p.Settings);
    }
}


public class VideoPanoSettings
{

    public bool? Loop;
    
    [CanBeNull] public string Destination;
    public int? Delay;
    public PanoramicContent DestinationPanoramic;

    public VideoPanoSettings()
    {
	    Loop = true;
	    Destination = "";
	    Delay = 0;
    }

    /// <summary>
    /// Copies the settings, replacing a null source or any null field with the defaults: looping
    /// on, no destination and no delay.
    /// </summary>
    public VideoPanoSettings(VideoPanoSettings settings)
    {
	    if (settings == null)
	    {
		    Loop = true;
		    Destination = "";
		    Delay = 0;
	    }
	    else
	    {
		    Loop = (settings.Loop == null) ? true : settings.Loop;
		    Destination = (settings.Destination == null) ? "" : settings.Destination;
		    Delay = (settings.Delay == null) ? 0 : settings.Delay;
	    }
    }

    /// <summary>
    /// Resolves Destination only when looping is off, and a null Loop counts as off. The first
    /// panoramic with a matching Id wins. With no match, Destination is cleared, so an unknown id
    /// such as xyz ends with an empty Destination and a null DestinationPanoramic.
    /// </summary>
    public void SetUpDestination(List<PanoramicContent> galleryPanoramics)
    {
	    DestinationPanoramic = null;
	    
	    if (Destination.IsNullOrEmpty() || Loop == true) return;

	    for (var p = 0; p < galleryPanoramics.Count; p++)
	    {
		    if (Destination.Equals(galleryPanoramics[p].Id))
		    {
			    DestinationPanoramic = galleryPanoramics[p];
			    break;
		    }
	    }

	    if (DestinationPanoramic == null)
	    {
		    Destination = "";
	    }
    }
}
