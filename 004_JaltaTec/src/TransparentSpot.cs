/*
 * Serializable data for a clickable region of a panorama: a label, a hyperlink or destination, a
 * longitude/latitude bounding box and the polygon points that outline it. Longitude and Latitude
 * give the box's center, computed lazily by CalculateCenter on first read unless set directly.
 * Crosses180Deg must be set before the center is computed, since it decides whether negative
 * longitudes are shifted into the 180–360 range. Members marked JsonIgnore, such as the resolved
 * destination pano and the cached center, are left out of JSON serialization.
 */
using System.Collections.Generic;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;
using Newtonsoft.Json;

public class TransparentSpot : SceneElement
{
    [SerializeField] private string _label;
    [SerializeField] private string _hyperlink;
    [SerializeField] private string _destinationId;
    [SerializeField] private WarpDestinationType _destination = WarpDestinationType.Other;

    [SerializeField] private float _lonMin;
    [SerializeField] private float _lonMax;
    [SerializeField] private float _latMin;
    [SerializeField] private float _latMax;

    [SerializeField] private List<TransparentSpotPoint> _points;
    public bool Crosses180Deg;

    [JsonIgnore] private float? _centerLongitude;
    [JsonIgnore] private float? _centerLatitude;
    protected bool _isDepthmapSpot;
    
    [JsonIgnoreAttribute] public PanoramicContent DestinationPano;
    
    
    /// <summary>
    /// Both checks compare the exact runtime type, so an instance of a further subclass reports
    /// false.
    /// </summary>
    [JsonIgnoreAttribute] public bool IsDepthmapSpot { get { return GetType() == typeof(DepthmapTransparentSpot); } }
    [JsonIgnoreAttribute] public bool IsPublicSpot { get { return GetType() == typeof(TransparentPublicSpot); } }
    
    [JsonIgnoreAttribute] public float Longitude {
        get
        {
            // Null means not yet computed; CalculateCenter fills both cached coordinates at once.
            if (_centerLongitude == null)
                CalculateCenter();

            return (float)_centerLongitude;
        }
        set
        {
            _centerLongitude = value;
        }
    }
    [JsonIgnoreAttribute] public float Latitude
    {
        get
        {
            if (_centerLatitude == null)
                CalculateCenter();

            return (float)_centerLatitude;
        }
        set
        {
            _centerLatitude = value;
        }
    }
    public string Label
    {
        get
        {
            return _label;
        }
        
        set
        {
            _label = value;
        }
    }
    
    public string Hyperlink
    {
        get
        {
            return _hyperlink;
        }
        
        set
        {
            _hyperlink = value;
        }
    }

    public string DestinationId
    {
        get { return _destinationId; }
        set { _destinationId = value; }
    }
    
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public WarpDestinationType DestinationType
    {
        get { return _destination; }
        set { _destination = value; }
    }

    public float LonMax
    {
        get { return _lonMax; }
        set { _lonMax = value; }
    }

    public float LonMin
    {
        get { return _lonMin; }
        set { _lonMin = value; }
    }

    public float LatMax
    {
        get { return _latMax; }
        set { _latMax = value; }
    }

    public float LatMin
    {
        get { return _latMin; }
        set { _latMin = value; }
    }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public List<TransparentSpotPoint> Points
    {
        set
        {
            _points = value;
        }
        get
        {
            return _points;
        }
    }

    public void CalculateCenter()
    {
        // For a polygon spanning the antimeridian, e.g. LonMin 170 and LonMax -170, LonMax becomes
        // 190 and the center comes out at 180 instead of 0. The bounds themselves are overwritten,
        // so later reads of LonMax/LonMin see the shifted values; a second call changes nothing
        // since they are no longer negative.
        if (Crosses180Deg)
        {
            if (LonMax < 0) LonMax += 360;
            if (LonMin < 0) LonMin += 360;
        }
        
        Longitude = (LonMax + LonMin) / 2;
        Latitude = (LatMax + LatMin) / 2;
    }
    
}
