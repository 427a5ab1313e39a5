/*
 * Holds profile data parsed from the server's user JSON: an id, a content URL, optional content
 * entries for each branded asset, and a heatmap flag. ToString builds a multi-line dump. It
 * indents each present entry by one tab and prints "null" for an absent one. ContentInfoToString
 * formats a single entry with aligned labels. Clone gives a shallow copy.
 */
using Newtonsoft.Json;
using System;
using System.Text;


// this class holds the ProfileInto object of contained in the UserInfo JSon from the server.
[Serializable]
public class ProfileInfo
{
	public string Id;
	public string ContentUrl;
	public ContentInfo? Logo;
	public ContentInfo? SplashScreen;
	public ContentInfo? LandingPano;
	public ContentInfo? Warp;
	public ContentInfo? Warp2;
	public ContentInfo? InfoSpot;
	public ContentInfo? Watermark;
	public ContentInfo? ImageSpot;
	public ContentInfo? VideoSpot;
	public ContentInfo? FloorplanSpot;

	/// <summary>
	/// With DefaultValueHandling.Ignore, a false flag is left out when serialized, and a missing
	/// key leaves the field at its default of false.
	/// </summary>
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
	public bool HeatmapActivated;

	public override string ToString()
	{
		StringBuilder profileString = new StringBuilder();

		profileString.AppendFormat("Profile Info: \n\n");
		profileString.AppendFormat("Id:\t\t{0}\n", Id);
		profileString.AppendFormat("HeatmapActivated:        {0}\n", HeatmapActivated);
		profileString.AppendFormat("ContentUrl:{0}\n", ContentUrl);

		// A present entry starts on a new line so its indented block sits under the label, while
		// an absent one prints inline as "Logo: null".
		string contentString = Logo != null ? "\n" + ContentInfoToString((ContentInfo)Logo, 1) : "null";
		profileString.AppendFormat("Logo: {0}\n", contentString);

		contentString = SplashScreen != null ? "\n" + ContentInfoToString((ContentInfo)SplashScreen, 1) : "null";
		profileString.AppendFormat("SplashScreen: {0}\n", contentString);

		contentString = LandingPano != null ? "\n" + ContentInfoToString((ContentInfo)LandingPano, 1) : "null";
		profileString.AppendFormat("LandingPano: {0}\n", contentString);

		contentString = Warp != null ? "\n" + ContentInfoToString((ContentInfo)Warp, 1) : "null";
		profileString.AppendFormat("Warp: {0}\n", contentString);

		contentString = Warp2 != null ? "\n" + ContentInfoToString((ContentInfo)Warp2, 1) : "null";
		profileString.AppendFormat("Warp2: {0}\n", contentString);

		contentString = InfoSpot != null ? "\n" + ContentInfoToString((ContentInfo)InfoSpot, 1) : "null";
		profileString.AppendFormat("InfoSpot: {0}\n", contentString);

		contentString = Watermark != null ? "\n" + ContentInfoToString((ContentInfo)Watermark, 1) : "null";
		profileString.AppendFormat("Watermark: {0}\n", contentString);

		contentString = ImageSpot != null ? "\n" + ContentInfoToString((ContentInfo)ImageSpot, 1) : "null";
		profileString.AppendFormat("ImageSpot: {0}\n", contentString);

		contentString = VideoSpot != null ? "\n" + ContentInfoToString((ContentInfo)VideoSpot, 1) : "null";
		profileString.AppendFormat("VideoSpot: {0}\n", contentString);

		contentString = FloorplanSpot != null ? "\n" + ContentInfoToString((ContentInfo)FloorplanSpot, 1) : "null";
		profileString.AppendFormat("FloorplanSpot: {0}\n", contentString);

		return profileString.ToString();
	}

	/// <summary>
	/// The indent is indentLevel tabs, so 1 gives one tab. {1,-15} left-aligns each label in 15
	/// characters so the values line up. "OriginalName:" (13 characters) gets two spaces, but
	/// "LastUpdateDate:" fills all 15, so its value follows with no gap.
	/// </summary>
	private static string ContentInfoToString(ContentInfo contentInfo, int indentLevel = 0)
	{
		string indent = "";
		for (int i = 0; i < indentLevel; i++)
		{
			indent += "\t";
		}

		StringBuilder contentInfoString = new StringBuilder();

		contentInfoString.AppendFormat("{0}{1,-15}{2}\n", indent, "Id:", contentInfo.Id);
		contentInfoString.AppendFormat("{0}{1,-15}{2}\n", indent, "Name:", contentInfo.Name);
		contentInfoString.AppendFormat("{0}{1,-15}{2}\n", indent, "Type:", contentInfo.Type);
		contentInfoString.AppendFormat("{0}{1,-15}{2}\n", indent, "MIME:", contentInfo.Mime);
		contentInfoString.AppendFormat("{0}{1,-15}{2}\n", indent, "OrigId:", contentInfo.OrigId);
		contentInfoString.AppendFormat("{0}{1,-15}{2}\n", indent, "OriginalName:", contentInfo.OriginalName);
		contentInfoString.AppendFormat("{0}{1,-15}{2}\n", indent, "Size:", contentInfo.Size);
		contentInfoString.AppendFormat("{0}{1,-15}{2}\n", indent, "CreationDate:", contentInfo.CreationDate);
		contentInfoString.AppendFormat("{0}{1,-15}{2}\n", indent, "LastUpdateDate:", contentInfo.LastUpdateDate);
		contentInfoString.AppendFormat("{0}{1,-15}{2}\n", indent, "Timestamp:", contentInfo.Timestamp);
		contentInfoString.AppendFormat("{0}{1,-15}{2}\n", indent, "VersionId:", contentInfo.VersionId);

		return contentInfoString.ToString();
	}


    /// <summary>
    /// MemberwiseClone copies field values, so reference-type members are shared with the original
    /// rather than duplicated.
    /// </summary>
    public ProfileInfo Clone()
    {
        return (ProfileInfo)this.MemberwiseClone();
    }

    string _contentUrl;
}
