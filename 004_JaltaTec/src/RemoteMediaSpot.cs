/*
 * Describes a media spot's position, content and hyperlink, inheriting Id and Name; its type
 * travels in JSON as a "Type" string mapped to the enum.
 */
using System;
using JaltaTec;
using Newtonsoft.Json;
using UnityEngine.Assertions;

[Serializable]
public class RemoteMediaSpot : RemoteObject
{
    public float Longitude;
    public float Latitude;

    public ContentInfo Content;

    [JsonIgnore] public MediaSpotType SpotType;

    [JsonProperty("Type")]
    private string TypeString
    {
        get => SpotType.ToString();
        // Text that IsNullOrEmpty accepts becomes UNKNOWN; otherwise Enum.Parse throws on a string
        // that is neither a MediaSpotType name nor a number.
        set => SpotType = value.IsNullOrEmpty() ? MediaSpotType.UNKNOWN : (MediaSpotType)Enum.Parse(typeof(MediaSpotType), value);
    }

    public string Hyperlink;
    
}
