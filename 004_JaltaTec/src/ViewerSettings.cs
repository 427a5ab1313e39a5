/*
 * Two boolean viewer flags serialized with Json.NET; bools are never null, so both are always
 * written.
 */
using Newtonsoft.Json;

public class ViewerSettings
{
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public bool HeatmapActivated;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public bool AnalyticsNativeActivated;
}
