/*
 * Records where a viewer looks in a panorama and sends each gaze sample as an analytics event.
 * HeatmapRecorder.StartRecording builds a Heatmap that holds session, content and platform data,
 * plus geolocation when it is available, then starts a coroutine. Every 0.2 s the coroutine turns
 * the center eye's forward vector into two angles and passes them to Heatmap.AddCoordinate.
 * AddCoordinate tests the point against the panorama's bounding boxes and logs one event for each
 * matching box, or a single event without a box when none match. Stopping clears IsRecording and
 * stops the coroutines, and starting always stops any running recording first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
#pragma warning disable 618

/// <summary>
/// Per-session heatmap state. With JsonProperty() and no name, the lowercase geolocation members
/// are serialized under their own field names.
/// </summary>
public class Heatmap
{
    public string Id;
    public string HeatmapId;
    public string ContentId;
    public string UserId;
    public string Timestamp;
    public string GalleryId;
    public string Platform;
    public string AppBundleId;
    public string SessionId;
    
    
    [JsonProperty()]
    public StringWrap continent;
    [JsonProperty()]
    public StringWrap country_code;
    [JsonProperty()]
    public StringWrap continent_name;
    [JsonProperty()]
    public StringWrap country_name;
    [JsonProperty()]
    public StringWrap city;
    [JsonProperty()]
    public StringWrap postal_code;
    [JsonProperty()]
    public StringWrap region_code;
    [JsonProperty()]
    public StringWrap region_name;
    [JsonProperty()]
    public StringWrap time_zone;
    [JsonProperty()]
    public FloatWrap lat;
    [JsonProperty()]
    public FloatWrap lon;

    private PanoramicContent _pano;
    [JsonIgnore]
    public PanoramicContent Pano
    {
        get { return _pano; }
        set
        {
            _pano = value;
            // Setting Pano also creates the reusable match list, sized to the box list's capacity
            // or to 1 when there are no boxes. _boxes stays null until Pano is set, so Pano must
            // be assigned before AddCoordinate is called.
            _boxes = new List<BoundingBox>(_pano.BoundingBoxes?.Capacity ?? 1);
        }
    }
    /// <summary>
    /// Scratch list that MatchBoundingBoxes clears and refills on every call, so it holds only the
    /// boxes that matched the latest point.
    /// </summary>
    private List<BoundingBox> _boxes;
    public void AddCoordinate(float lon, float lat)
    {
        HeatmapCoordinate c = new HeatmapCoordinate
        {
            Latitude = lat,
            Longitude = lon,
            Timestamp = DateTime.Now.ToString("ddMMyyHHmmssfff")
        };
        // A point inside several overlapping boxes produces several events, one per box, and all
        // of them carry the same coordinates.
        int matchCount = MatchBoundingBoxes(lon, lat);
        if (matchCount > 0)
        {
            for (int b = 0; b < _boxes.Count; b++)
                KafkaHeatmapAPI.LogEvent(new KafkaEvents.KafkaHeatmapRecordValue(lon, lat, HeatmapId, ContentId, GalleryId, Pano.Owner?.PublicId).SetBoundingBox(_boxes[b]));
            return;
        }
        // No box matched, or the panorama has no boxes, so a single event is sent without box
        // data.
        KafkaHeatmapAPI.LogEvent(new KafkaEvents.KafkaHeatmapRecordValue(lon, lat, HeatmapId, ContentId, GalleryId, Pano.Owner?.PublicId));
    }

    private void ReportHeatpoint()
    {
    }
    
    private int MatchBoundingBoxes(float lon, float lat)
    {
        _boxes.Clear();
        // A null or empty box list counts as no match.
        if ((Pano.BoundingBoxes?.Count ?? 0) == 0)
            return 0;
        
        int matchCount = 0;
        List<BoundingBox> boxes = Pano.BoundingBoxes;
        for (int i = 0; i < boxes.Count; i++)
        {
            // Bounds are inclusive on all four sides, so a point on an edge matches. For example,
            // lon 10 falls inside a box with LonMin 0 and LonMax 10.
            if (lon >= boxes[i].LonMin && lon <= boxes[i].LonMax && 
                lat >= boxes[i].LatMin && lat <= boxes[i].LatMax)
            {
                _boxes.Add(boxes[i]);
                matchCount++;
            }
        }
        return matchCount;
    }
}

public class BoundingBox
{
    public string Label;
    public float LonMin;
    public float LonMax;
    public float LatMin;
    public float LatMax;
}

/// <summary>
/// With DefaultValueHandling.Ignore, the box fields are left out of the JSON while they are null,
/// so a coordinate without box info serializes only latitude, longitude and timestamp.
/// </summary>
public class HeatmapCoordinate
{
    public float Latitude;
    public float Longitude;
    public string Timestamp;
    
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string BBLabel;
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public float? BBLonMin;
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public float? BBLonMax;
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public float? BBLatMin;
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public float? BBLatMax;

    /// <summary>
    /// Copies the point and its timestamp but none of the box fields, so the copy can be given a
    /// different box.
    /// </summary>
    public HeatmapCoordinate BasicClone()
    {
        return new HeatmapCoordinate
        {
            Latitude = Latitude,
            Longitude = Longitude,
            Timestamp = Timestamp
        };
    }

    /// <summary>
    /// Fills every box field from box and returns this same instance so the call can be chained.
    /// </summary>
    public HeatmapCoordinate SetBoundingBoxInfo(BoundingBox box)
    {
        BBLatMin = box.LatMin;
        BBLonMin = box.LonMin;
        BBLatMax = box.LatMax;
        BBLonMax = box.LonMax;
        BBLabel = box.Label;
        return this;
    }
}


public class HeatmapRecorder : MonoSingleton<HeatmapRecorder>
{
    /// <summary>
    /// this public for mediaplayer eyes
    /// </summary>
    public Transform centerEye;

    private Heatmap _heatmap;
    private readonly float FlushInterval = 10f;
    private float _lastFlushTime;
    /// <summary>
    /// A single WaitForSeconds is reused on every loop pass, which gives about five samples per
    /// second.
    /// </summary>
    private YieldInstruction _updateTimespan = new WaitForSeconds(0.2f);
    private static HeatmapRecorder _instance;
    public static bool IsRecording { get; private set; }
    private static bool _isIdleState;

    public static void StartRecording(PanoramicContent panoramicContent, string sessionId)
    {
        // When sessionId counts as null or empty, the call returns before it touches the current
        // recording.
        if (sessionId.IsNullOrEmpty())
            return;
        // Ends any running recording first, so only one Record loop and one Heatmap are active at
        // a time.
        Instance.StopRecordingAndSave_Internal();
        Instance.StartRecording_Internal(panoramicContent, sessionId);
    }

    public static void StopRecordingAndSave()
    {
        Instance.StopRecordingAndSave_Internal();
    }

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            // A second instance removes this component and skips the setup below.
            DestroyImmediate(this);
            return;
        }

        if (centerEye == null)
        {
            // Falls back to the main camera when no eye transform was assigned in the inspector.
            centerEye = Camera.main.transform;
        }

        if (Directory.Exists(Directories.HEATMAPS))
        {
            // Removes any heatmap directory left on disk, together with its contents.
            Directory.Delete(Directories.HEATMAPS, true);
        }
    }

    /// <summary>
    /// The loop is stopped with the recording (StopRecordingAndSave_Internal). Points are skipped while an
    /// image is still loading.
    /// </summary>
    private IEnumerator Record()
    {
        while (IsRecording)
        {
            if (!ImageFillProgressor.IsLoading)
            {
                Vector2 gazeAngles = Vector3Extensions.CartesianToCylindrical(centerEye.forward,false);
                // The x angle is passed as longitude and the y angle as latitude.
                _heatmap.AddCoordinate(gazeAngles.x,gazeAngles.y);
            }
            yield return _updateTimespan;
        }

    }

    private void StartRecording_Internal(PanoramicContent panoramicContent, string sessionId)
    {
        // Timestamp with millisecond precision. It is also appended to Id, so two recordings of
        // the same content and session get distinct ids.
        string date = DateTime.Now.ToString("ddMMyyHHmmssfff");
        GeolocationResponse geo = JaltaTec.PortalAPI.geolocation.IsNull()
            ? null
            : JaltaTec.PortalAPI.geolocation;
        // Without geolocation the wrapped location fields stay null. Otherwise each geolocation
        // value is copied into its own wrapper.
        if (geo.IsNull())
        {
            _heatmap = new Heatmap
            {
                Id = panoramicContent.Id + "_" + sessionId + "_" + date,
                HeatmapId = sessionId,
                ContentId = panoramicContent.Id,
                Timestamp = date,
                UserId = GlobalInitializer.AppInstanceId,
                GalleryId = panoramicContent.ParentId,
                Platform = BuildInfo.OperatingSystem +"_"+ BuildInfo.PlatformPostfix,
                AppBundleId = Application.identifier,
                Pano = panoramicContent,
                SessionId = sessionId,
            };
        }
        else
        {
            _heatmap = new Heatmap
            {
                Id = panoramicContent.Id + "_" + sessionId + "_" + date,
                HeatmapId = sessionId,
                ContentId = panoramicContent.Id,
                Timestamp = date,
                UserId = GlobalInitializer.AppInstanceId,
                GalleryId = panoramicContent.ParentId,
                Platform = BuildInfo.OperatingSystem + "_" + BuildInfo.PlatformPostfix,
                AppBundleId = Application.identifier,
                Pano = panoramicContent,
                SessionId = sessionId,
                continent = new StringWrap(geo.Continent),
                continent_name = new StringWrap(geo.ContinentName),
                country_code = new StringWrap(geo.CountryCode),
                country_name = new StringWrap(geo.CountryName),
                region_code = new StringWrap(geo.RegionCode),
                region_name = new StringWrap(geo.RegionName),
                postal_code = new StringWrap(geo.PostalCode),
                time_zone = new StringWrap(geo.TimeZone),
                lat = new FloatWrap(geo.Lat),
                lon = new FloatWrap(geo.Lon),   
            };
        }

        // The flag must be set before the coroutine starts. Otherwise Record's while test would
        // fail on its first check and the loop would end at once.
        IsRecording = true;
        StartCoroutine(Record());
    }

    private void StopRecordingAndSave_Internal()
    {
        if (!IsRecording)
            return;
        // The Record loop is stopped here: StartRecording sets the flag again in the same call, so a
        // loop left to notice the cleared flag on its next tick would go on beside the new one.
        IsRecording = false;
        StopAllCoroutines();
    }
}
