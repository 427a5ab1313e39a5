/*
 * Maps a warp from remote JSON to the app's Warp type. The destination type is stored as an enum
 * but travels as a string, and a nullable landing angle is tracked through a separate flag.
 */
using Newtonsoft.Json;
using System;
using JaltaTec;
using UnityEngine;


public class RemoteWarp
{
	public string Id;
	public string Name;

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public float Longitude;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public float Latitude;

	/// <summary>
	/// A null or empty value falls back to GalleryPath; other text is parsed ignoring case, and
	/// text matching no member makes Enum.Parse throw.
	/// </summary>
	[JsonProperty("DestinationType")]
	string DestinationTypeString
	{
		get => WarpDestinationType.ToString();
		set { WarpDestinationType = value.IsNullOrEmpty() ? WarpDestinationType.GalleryPath : (WarpDestinationType)Enum.Parse(typeof(WarpDestinationType), value, true); }
	}

	public string DestinationId;
	public string Style;

	[JsonIgnore]
	public WarpDestinationType WarpDestinationType;

	[JsonIgnore]
	public bool IsAngleSet;
	private double _landingAngle;
	/// <summary>
	/// Reading never returns null: an assigned null reads back as 0, and IsAngleSet is what tells
	/// that apart from a real 0.
	/// </summary>
	public double? LandingAngle
	{
		get { return _landingAngle; }
		set { IsAngleSet = value != null; _landingAngle = value ?? default(double); }
	}

	public override string ToString()
	{
		return string.Format("Name: {0} Long(X): {1} Lat(Y): {2} Radius: {5} Size: {6} DestinatioId: {3} DestinationType: {4}", Name, Longitude, Latitude, DestinationId, WarpDestinationType, 1, 1);
	}

	/// <summary>
	/// The landing angle is narrowed from double to float here.
	/// </summary>
	public static implicit operator Warp(RemoteWarp remoteWarp)
	{
		return new Warp
		{
			Name = remoteWarp.Name,
			DestinationId = remoteWarp.DestinationId,
			Latitude = remoteWarp.Latitude,
			Longitude = remoteWarp.Longitude,
			Id = remoteWarp.Id,
			LandingAngle = (float)remoteWarp._landingAngle,
			IsAngleSet = remoteWarp.IsAngleSet,
			WarpDestinationType = remoteWarp.WarpDestinationType,
			Style = remoteWarp.Style
		};
	}
}
