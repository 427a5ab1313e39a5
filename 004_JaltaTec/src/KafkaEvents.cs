/*
 * Builds analytics event records for JSON serialization with Newtonsoft.Json, with most fields
 * held in small wrapper objects so each value comes out as a one-key {"type": value} object. Every
 * record first runs the base constructor, which snapshots device, app, session, user, time,
 * headset and geolocation context from global singletons at the moment of construction.
 * KafkaMessageRecordValue then takes a sequence number from one shared counter, and each concrete
 * event class sets event_name and fills only the fields it uses, leaving the rest as null
 * wrappers. Heatmap samples derive from the base directly, draw ids from a second counter, and
 * carry their own position and bounding-box fields. KafkaMessageRecord and KafkaHeatmapRecord
 * place a value under a "value" key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using Newtonsoft.Json;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine.XR;

/// <summary>
/// Static container for every event type and the two id counters; the counters start at 0 when the
/// type is first loaded and nothing here resets them.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
public static class KafkaEvents {
    /// <summary>
    /// Next id for KafkaMessageRecordValue events, shared by every subclass, so ids are unique
    /// across event kinds rather than per kind: if AppStart is the first event built it gets 0, and
    /// a following ChangePano gets 1.
    /// </summary>
    static int _eventId;
    /// <summary>
    /// Separate sequence for heatmap samples, so a heatmap sample and a regular event can carry the
    /// same id number.
    /// </summary>
    static int _heatmapEventId;
    /// <summary>
    /// One lock guards both counters; ++ on a static int is not atomic, so without it two threads
    /// building events at once could read the same value and emit duplicate ids.
    /// </summary>
    static readonly object idLock = new object();

    /// <summary>
    /// Returns the current value and then increments it, so the first call yields 0. Past
    /// int.MaxValue the default unchecked arithmetic wraps to int.MinValue.
    /// </summary>
    static int PopEventId() {
        lock (idLock) {
            return _eventId++;
        }
    }
    
    /// <summary>
    /// Same pattern as PopEventId for the heatmap counter; the KafkaHeatmapRecordValue constructor
    /// is its only caller.
    /// </summary>
    static int PopHeatmapEventId() {
        lock (idLock) {
            return _heatmapEventId++;
        }
    }

    /// <summary>
    /// Context shared by every record: device, app launch and session identity, user, time, VR
    /// state and location. The fields are protected but serialized because of [JsonProperty], so
    /// subclasses set them while callers cannot. Values are captured once in the constructor, so a
    /// record built now and serialized later still reports the state at construction.
    /// </summary>
    [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Local")]
    public abstract class KafkaMessageRecordValueBase {
        /// <summary> Unique ID of this event for this device </summary>
        [JsonProperty] protected int event_id;
        /// <summary>
        /// Event type name written into the payload; each subclass sets it, and it does not always
        /// match the class name (DrawingToggle sends "DrawingPointerToggled").
        /// </summary>
        [JsonProperty] protected string event_name;
        [JsonProperty] protected string device_guid;
        /// <summary> Application instance id, unique for one launch of the app on specific device </summary>
        [JsonProperty] protected StringWrap app_instance_id;
        /// <summary> ID of the owner of the gallery (or KM account) the user was in during the event </summary>
        [JsonProperty] protected StringWrap public_id;
        [JsonProperty] protected StringWrap user_type;
        [JsonProperty] protected BoolWrap during_pano_load;
        [JsonProperty] protected BoolWrap during_idle_state;
        [JsonProperty] protected string session_guid;
        [JsonProperty] protected string device_model;
        [JsonProperty] protected string os;
        [JsonProperty] protected string bundle_id;
        [JsonProperty] protected string app_version;
        /// <summary>
        /// timestamp is UTC and local_time is device-local; both use the same format with no
        /// offset, so the gap between them is the only hint of the device's time zone.
        /// </summary>
        [JsonProperty] protected string timestamp;
        [JsonProperty] protected string local_time;
        /// <summary>
        /// Unlike the wrapped fields, vr_mode is a plain bool, so it is always written as true or
        /// false and never null.
        /// </summary>
        [JsonProperty] protected bool vr_mode;
        /// <summary>
        /// Geolocation fields stay null unless the geolocation check in the constructor passes.
        /// </summary>
        [JsonProperty] protected StringWrap continent;
        [JsonProperty] protected StringWrap country_code;
        [JsonProperty] protected StringWrap continent_name;
        [JsonProperty] protected StringWrap country_name;
        [JsonProperty] protected StringWrap city;
        [JsonProperty] protected StringWrap postal_code;
        [JsonProperty] protected StringWrap region_code;
        [JsonProperty] protected StringWrap region_name;
        [JsonProperty] protected StringWrap time_zone;
        [JsonProperty] protected FloatWrap lat;
        [JsonProperty] protected FloatWrap lon;
        [JsonProperty] protected StringWrap additional_info;

        protected KafkaMessageRecordValueBase() {
            // In a custom format string "/" and ":" stand for the culture's separators, so they
            // are set explicitly to keep the literal characters; the result is day-first, 24-hour
            // and zero-padded, e.g. 7:05:03 pm on day 4 of month 11 prints as 04/11/yyyy 19:05:03.
            var formatInfo = new DateTimeFormatInfo {DateSeparator = "/", TimeSeparator = ":"};
            
            // Identity values are copied from GlobalInitializer as they stand when the event is
            // built.
            device_guid = GlobalInitializer.DeviceGuid;
            app_instance_id = new StringWrap(GlobalInitializer.AppInstanceId);
            session_guid = GlobalInitializer.AppSessionId;
            device_model = UnityEngine.SystemInfo.deviceModel;
            os = UnityEngine.SystemInfo.operatingSystem;
            bundle_id = BuildInfo.BundleIdentifier;
            app_version = UnityEngine.Application.version;
            // The format drops milliseconds, so two events in the same second share a timestamp;
            // within one counter, event_id still gives their order.
            timestamp = DateTime.UtcNow.ToString("dd/MM/yyyy HH:mm:ss", formatInfo);
            local_time = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", formatInfo);
            // Reads whether XR is currently enabled in Unity's settings at construction time.
            vr_mode = UnityEngine.XR.XRSettings.enabled;

            // Resolution order: the selected gallery's owner, then the signed-in user's PublicId,
            // then the literal "jaltaTec". A missing ContentManager or UserInfo instance falls
            // through instead of throwing.
            public_id = ContentManager.HasInstance && ContentManager.Instance.SelectedGallery?.Owner != null
                ? new StringWrap(ContentManager.Instance.SelectedGallery.Owner.PublicId)
                : UserInfo.HasInstance && !UserInfo.Instance.PublicId.IsNullOrEmpty()
                    ? new StringWrap(UserInfo.Instance.PublicId)
                    : new StringWrap("jaltaTec");
            // user_type is the text of UserInfo.Instance.Source, or the literal "skip" when no
            // UserInfo instance exists.
            user_type = UserInfo.HasInstance ? new StringWrap(UserInfo.Instance.Source.ToString()) : new StringWrap("skip");
            // Inverted: true means the headset watcher reports the headset as not active when the
            // event is built.
            during_idle_state = new BoolWrap(!HeadsetIdleStateWatcher.IsHeadsetActive);
            // True while a ContentManager exists and is not ready; without a ContentManager this
            // is a wrapped false rather than null.
            during_pano_load = ContentManager.HasInstance ? new BoolWrap(!ContentManager.Instance.isReady) : new BoolWrap(false);

            // Geolocation is optional; when the check fails, all eleven location fields stay null
            // instead of being sent empty.
            if (!PortalAPI.geolocation.IsNull()) {
                var geo = PortalAPI.geolocation;
                continent = new StringWrap(geo.Continent);
                continent_name = new StringWrap(geo.ContinentName);
                country_code = new StringWrap(geo.CountryCode);
                country_name = new StringWrap(geo.CountryName);
                region_code = new StringWrap(geo.RegionCode);
                region_name = new StringWrap(geo.RegionName);
                city = new StringWrap(geo.City);
                postal_code = new StringWrap(geo.PostalCode);
                time_zone = new StringWrap(geo.TimeZone);
                lat = new FloatWrap(geo.Lat);
                lon = new FloatWrap(geo.Lon);
            }
        }
    }

    /// <summary>
    /// Base for the regular event stream: adds the optional per-event fields, each null until a
    /// subclass constructor sets it, and assigns event_id. The id is taken after the base
    /// constructor has gathered context, because base constructors run first.
    /// </summary>
    [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Local")]
    public abstract class KafkaMessageRecordValue : KafkaMessageRecordValueBase {
        // Performance fields
        [JsonProperty] protected FloatWrap device_temp;
        /// <summary>
        /// fps_count, fps_max and fps_avg are filled by PerformanceReport; FooEvent fills only
        /// fps_count.
        /// </summary>
        [JsonProperty] protected FloatWrap fps_count;
        [JsonProperty] protected FloatWrap fps_max;
        [JsonProperty] protected FloatWrap fps_avg;
        // Shared session fields
        [JsonProperty] protected IntWrap max_users;
        /// <summary>
        /// max_users and session_time are set only by SharedSessionEnded.
        /// </summary>
        [JsonProperty] protected FloatWrap session_time;
        // Pano related fields
        [JsonProperty] protected StringWrap pano_id;
        [JsonProperty] protected StringWrap pano_type;
        /// <summary>
        /// prev_pano_id and time_on_prev_pano describe the pano left by a ChangePano.
        /// </summary>
        [JsonProperty] protected StringWrap prev_pano_id;
        [JsonProperty] protected FloatWrap time_on_prev_pano;
        // Gallery & project related fields
        [JsonProperty] protected StringWrap gallery_id;
        [JsonProperty] protected StringWrap project_id;
        // BGM related fields
        [JsonProperty] protected StringWrap bgm_id;
        // Toggles
        [JsonProperty] protected BoolWrap enabled;
        // Magic link related fields
        [JsonProperty] protected StringWrap deeplink_url;
        [JsonProperty] protected StringWrap magic_code;

        protected KafkaMessageRecordValue() {
            // The id is drawn when the object is built, not when it is sent, so ids reflect
            // creation order.
            event_id = PopEventId();
        }
    }

    /// <summary>
    /// Envelope that puts an event under a "value" key; the field has no [JsonProperty] but is
    /// public, which Newtonsoft serializes by default. The declared type is abstract, and
    /// Newtonsoft writes the members of the runtime subclass.
    /// </summary>
    public class KafkaMessageRecord {
        public KafkaMessageRecordValue value;
    }

    /// <summary>
    /// Envelope for heatmap samples, parallel to KafkaMessageRecord.
    /// </summary>
    public class KafkaHeatmapRecord {
        [JsonProperty] public KafkaHeatmapRecordValue value;
    }

    /// <summary>
    /// Carries only the base context and an id; no optional field is set.
    /// </summary>
    public class AppStart : KafkaMessageRecordValue {
        public AppStart() {
            event_name = "AppStart";
        }
    }

    /// <summary>
    /// Sent as "foo_spam_test"; the int frame count is converted to float for fps_count, so 72 is
    /// written as {"float": 72.0}.
    /// </summary>
    public class FooEvent : KafkaMessageRecordValue {
        public FooEvent(int fps) {
            event_name = "foo_spam_test";
            fps_count = new FloatWrap(fps);
        }
    }

    /// <summary>
    /// The code is wrapped as given; a null code still yields a StringWrap, which its converter
    /// writes as null.
    /// </summary>
    public class MagicCodeEntered : KafkaMessageRecordValue {
        public MagicCodeEntered(string code) {
            event_name = "MagicCodeEntered";
            magic_code = new StringWrap(code);
        }
    }

    /// <summary>
    /// Records both the entered code and the URL it resolved to; MagicCodeResolutionFailed below
    /// keeps only the code.
    /// </summary>
    public class MagicCodeResolved : KafkaMessageRecordValue {
        public MagicCodeResolved(string code, string resolvedUrl) {
            event_name = "MagicCodeResolved";
            magic_code = new StringWrap(code);
            deeplink_url = new StringWrap(resolvedUrl);
        }
    }
    
    public class MagicCodeResolutionFailed : KafkaMessageRecordValue {
        public MagicCodeResolutionFailed(string code) {
            event_name = "MagicCodeResolutionFailed";
            magic_code = new StringWrap(code);
        }
    }

    /// <summary>
    /// Optional ids are tested only against null, so an empty galleryId still becomes {"string":
    /// ""}, whereas DrawingToggle drops empty ones. time_on_prev_pano is always set, even when
    /// there is no previous pano.
    /// </summary>
    public class ChangePano : KafkaMessageRecordValue {
        public ChangePano(
            [NotNull] string panoId,
            [NotNull] string panoType, 
            [CanBeNull] string prevPanoId, 
            float timeOnPrevPano, 
            [CanBeNull] string galleryId,
            [CanBeNull] string projectId) {
            event_name = "ChangePano";
            pano_id = new StringWrap(panoId);
            pano_type = new StringWrap(panoType);
            if (prevPanoId != null) prev_pano_id = new StringWrap(prevPanoId);
            time_on_prev_pano = new FloatWrap(timeOnPrevPano);
            if (galleryId != null) gallery_id = new StringWrap(galleryId);
            if (projectId != null) project_id = new StringWrap(projectId);
        }
    }

    /// <summary>
    /// Sent as "DrawingPointerToggled". A null or empty galleryId leaves gallery_id null, while
    /// panoId is wrapped even when null and then serializes as null.
    /// </summary>
    public class DrawingToggle : KafkaMessageRecordValue {
        public DrawingToggle(bool enabled, string panoId, string galleryId) {
            event_name = "DrawingPointerToggled";
            this.enabled = new BoolWrap(enabled);
            pano_id = new StringWrap(panoId);
            if (!galleryId.IsNullOrEmpty()) gallery_id = new StringWrap(galleryId);
        }
    }

    public class SEMark : KafkaMessageRecordValue {
        public SEMark(string panoId, string galleryId) {
            event_name = "SEMarkLeft";
            pano_id = new StringWrap(panoId);
            if (!galleryId.IsNullOrEmpty()) gallery_id = new StringWrap(galleryId);
        }
    }

    public class ScreenshotTaken : KafkaMessageRecordValue {
        public ScreenshotTaken(string panoId, string galleryId) {
            event_name = "ScreenshotTaken";
            pano_id = new StringWrap(panoId);
            if (!galleryId.IsNullOrEmpty()) gallery_id = new StringWrap(galleryId);
        }
    }
    
    /// <summary>
    /// elements is stored unchanged in additional_info.
    /// </summary>
    public class UserCustomContentDownloaded : KafkaMessageRecordValue {
        public UserCustomContentDownloaded(string elements) {
            event_name = "UserCustomContentDownloaded";
            additional_info = new StringWrap(elements);
        }
    }

    /// <summary>
    /// The floorplan id travels as text in additional_info: id "f1" gives "floorplanId: f1", and a
    /// null id gives "floorplanId: " because interpolating null inserts nothing.
    /// </summary>
    public class FloorplanToggle : KafkaMessageRecordValue {
        public FloorplanToggle(bool enabled, string panoId, string galleryId, string floorplanId) {
            event_name = "FloorplanToggled";
            this.enabled = new BoolWrap(enabled);
            pano_id = new StringWrap(panoId);
            if (!galleryId.IsNullOrEmpty()) gallery_id = new StringWrap(galleryId);
            additional_info = new StringWrap($"floorplanId: {floorplanId}");
        }
    }

    /// <summary>
    /// A bool interpolates as True or False, so ("open menu", true) yields "recognized: True,
    /// command: open menu".
    /// </summary>
    public class VoiceCommand : KafkaMessageRecordValue {
        public VoiceCommand(string text, bool recognized) {
            event_name = "VoiceCommand";
            additional_info = new StringWrap($"recognized: {recognized}, command: {text}");
        }
    }

    /// <summary>
    /// Sent as "MicrophoneToggled".
    /// </summary>
    public class VoipToggle : KafkaMessageRecordValue {
        public VoipToggle(bool enabled) {
            event_name = "MicrophoneToggled";
            this.enabled = new BoolWrap(enabled);
        }
    }

    /// <summary>
    /// Sent as "LocalPanoPickerStart" with no extra fields.
    /// </summary>
    public class LocalPanoPick : KafkaMessageRecordValue {
        public LocalPanoPick() {
            event_name = "LocalPanoPickerStart";
        }
    }

    /// <summary>
    /// Sent as "SpecialMagicCode", with the code in additional_info as "specialCommand:
    /// &lt;code&gt;".
    /// </summary>
    public class SpecialCommand : KafkaMessageRecordValue {
        public SpecialCommand(string code) {
            event_name = "SpecialMagicCode";
            additional_info = new StringWrap($"specialCommand: {code}");
        }
    }

    public class SpotLinkUsed : KafkaMessageRecordValue {
        public SpotLinkUsed(string link, string panoId, string galleryId) {
            event_name = "SpotLinkUsed";
            additional_info = new StringWrap($"usedLink: {link}");
            pano_id = new StringWrap(panoId);
            if (!galleryId.IsNullOrEmpty()) gallery_id = new StringWrap(galleryId);
        }
    }

    /// <summary>
    /// Both parts are inserted as they are, e.g. ("Network", "timeout") gives "errorType: Network,
    /// errorMsg: timeout".
    /// </summary>
    public class ErrorReport : KafkaMessageRecordValue {
        public ErrorReport(string errorType, string errorMsg) {
            event_name = "ErrorReport";
            additional_info = new StringWrap($"errorType: {errorType}, errorMsg: {errorMsg}");
        }
    }

    /// <summary>
    /// MagicLinkActivated and CachedDeeplinkLoaded carry the same fields and differ only in
    /// event_name; null or empty ids are dropped.
    /// </summary>
    public class MagicLinkActivated : KafkaMessageRecordValue {
        public MagicLinkActivated(string deeplinkUrl, string galleryId, string projectId) {
            event_name = "MagicLinkActivated";
            deeplink_url = new StringWrap(deeplinkUrl);
            if (!galleryId.IsNullOrEmpty()) gallery_id = new StringWrap(galleryId);
            if (!projectId.IsNullOrEmpty()) project_id = new StringWrap(projectId);
        }
    }

    public class CachedDeeplinkLoaded : KafkaMessageRecordValue {
        public CachedDeeplinkLoaded(string deeplinkUrl, string galleryId, string projectId) {
            event_name = "CachedDeeplinkLoaded";
            deeplink_url = new StringWrap(deeplinkUrl);
            if (!galleryId.IsNullOrEmpty()) gallery_id = new StringWrap(galleryId);
            if (!projectId.IsNullOrEmpty()) project_id = new StringWrap(projectId);
        }
    }

    public class DevModeChangedValues : KafkaMessageRecordValue {
        public DevModeChangedValues() {
            event_name = "DevModeChangedValues";
        }
    }

    public class DevModeActivation : KafkaMessageRecordValue {
        public DevModeActivation() {
            event_name = "DevModeActivation";
        }
    }

    /// <summary>
    /// galleryId is always wrapped; projectId is dropped only when null, not when empty.
    /// </summary>
    public class VRTourEntered : KafkaMessageRecordValue {
        public VRTourEntered([NotNull] string galleryId, [CanBeNull] string projectId) {
            event_name = "VRTourEntered";
            gallery_id = new StringWrap(galleryId);
            if (projectId != null) project_id = new StringWrap(projectId);
        }
    }

    public class VRTourSelected : KafkaMessageRecordValue {
        public VRTourSelected([NotNull] string galleryId, [CanBeNull] string projectId) {
            event_name = "VRTourSelected";
            gallery_id = new StringWrap(galleryId);
            if (projectId != null) project_id = new StringWrap(projectId);
        }
    }

    public class ProjectSelected : KafkaMessageRecordValue {
        public ProjectSelected([NotNull] string projectId) {
            event_name = "ProjectSelected";
            project_id = new StringWrap(projectId);
        }
    }

    public class PanoEntered : KafkaMessageRecordValue {
        public PanoEntered([NotNull] string panoId, [CanBeNull] string galleryId, [CanBeNull] string projectId) {
            event_name = "PanoEntered";
            pano_id = new StringWrap(panoId);
            if (galleryId != null) gallery_id = new StringWrap(galleryId);
            if (projectId != null) project_id = new StringWrap(projectId);
        }
    }
    
    /// <summary>
    /// bgmId and panoId are always wrapped; galleryId only when non-null.
    /// </summary>
    public class BGMAudioMuted : KafkaMessageRecordValue {
        public BGMAudioMuted([NotNull] string bgmId, [NotNull] string panoId, [CanBeNull] string galleryId) {
            event_name = "BGMAudioMuted";
            bgm_id = new StringWrap(bgmId);
            pano_id = new StringWrap(panoId);
            if (galleryId != null) gallery_id = new StringWrap(galleryId);
        }
    }
    
    public class BGMAudioUnmuted : KafkaMessageRecordValue {
        public BGMAudioUnmuted([NotNull] string bgmId, [NotNull] string panoId, [CanBeNull] string galleryId) {
            event_name = "BGMAudioUnmuted";
            bgm_id = new StringWrap(bgmId);
            pano_id = new StringWrap(panoId);
            if (galleryId != null) gallery_id = new StringWrap(galleryId);
        }
    }

    /// <summary>
    /// Unlike most events here, galleryId is wrapped without any check, so an empty one is sent as
    /// "".
    /// </summary>
    public class SharedExperienceStart : KafkaMessageRecordValue {
        public SharedExperienceStart(string panoId, string galleryId) {
            event_name = "SharedExperienceStart";
            pano_id = new StringWrap(panoId);
            gallery_id = new StringWrap(galleryId);
        }
    }
    
    public class PresenterModeEnabled : KafkaMessageRecordValue {
        public PresenterModeEnabled(string galleryId, string panoId) {
            event_name = "PresenterModeEnabled";
            gallery_id = new StringWrap(galleryId);
            pano_id = new StringWrap(panoId);
        }
    }

    /// <summary>
    /// Flags are reported as text, e.g. a renewed online session gives "isSessionRenew: True,
    /// isOffline: False".
    /// </summary>
    public class UserLoggedIn : KafkaMessageRecordValue {
        public UserLoggedIn(bool renew, bool offline) {
            event_name = "UserLoggedIn";
            additional_info = new StringWrap($"isSessionRenew: {renew}, isOffline: {offline}");
        }
    }

    public class UserLoggedOut : KafkaMessageRecordValue {
        public UserLoggedOut() {
            event_name = "UserLoggedOut";
        }
    }

    /// <summary>
    /// Sent as "UserLoginFailure".
    /// </summary>
    public class UserLoginFaliure : KafkaMessageRecordValue {
        public UserLoginFaliure() {
            event_name = "UserLoginFailure";
        }
    }

    public class VRModeSelected : KafkaMessageRecordValue {
        public VRModeSelected(bool enabled) {
            event_name = "VRModeSelected";
            this.enabled = new BoolWrap(enabled);
        }
    }

    /// <summary>
    /// temperature defaults to null, which leaves device_temp unset instead of reporting 0; the
    /// three FPS values are always written.
    /// </summary>
    public class PerformanceReport : KafkaMessageRecordValue {
        public PerformanceReport(float fps, float fpsMax, float fpsAvg, float? temperature = null) {
            event_name = "PerformanceReport";
            if (temperature != null) device_temp = new FloatWrap(temperature.Value);
            fps_count = new FloatWrap(fps);
            fps_max = new FloatWrap(fpsMax);
            fps_avg = new FloatWrap(fpsAvg);
        }
    }

    /// <summary>
    /// Same temperature rule as PerformanceReport; galleryId is dropped only when null.
    /// </summary>
    public class ThermalWarningDisplayed : KafkaMessageRecordValue {
        public ThermalWarningDisplayed(string panoId, string galleryId, float? temperature = null) {
            event_name = "ThermalWarningDisplayed";
            if (temperature != null) device_temp = new FloatWrap(temperature.Value);
            pano_id = new StringWrap(panoId);
            if (galleryId != null) gallery_id = new StringWrap(galleryId);
        }
    }

    public class ControllerStateChange : KafkaMessageRecordValue {
        public ControllerStateChange(string log) {
            event_name = "ControllerStateChange";
            additional_info = new StringWrap(log);
        }
    }

    /// <summary>
    /// maxUsers and sessionDuration are stored as given, with no bounds check.
    /// </summary>
    public class SharedSessionEnded : KafkaMessageRecordValue {
        public SharedSessionEnded(int maxUsers, float sessionDuration) {
            event_name = "SharedSessionEnded";
            max_users = new IntWrap(maxUsers);
            session_time = new FloatWrap(sessionDuration);
        }
    }

    public class VoiceAssistantToggled : KafkaMessageRecordValue {
        public VoiceAssistantToggled(bool enabled) {
            event_name = "VoiceAssistantToggled";
            this.enabled = new BoolWrap(enabled);
        }
    }

    public class DevModeSettingsSaved : KafkaMessageRecordValue {
        public DevModeSettingsSaved() {
            event_name = "DevModeSettingsSaved";
        }
    }

    /// <summary>
    /// Heatmap sample: a longitude/latitude point in a pano plus an optional bounding box. It
    /// derives from the base directly, so it skips the regular-event counter and the optional
    /// per-event fields, and its own fields are public, so they serialize without [JsonProperty].
    /// </summary>
    public class KafkaHeatmapRecordValue : KafkaMessageRecordValueBase {
        /// <summary>
        /// Unlike the wrapped fields, these five are written as bare values: a null heatmap_id is a
        /// plain null, not a wrapped one.
        /// </summary>
        public float longitude;
        public float latitude;
        public string heatmap_id;
        public string pano_id;
        public string gallery_id;
        /// <summary>
        /// The bb_ fields stay null until SetBoundingBox is called.
        /// </summary>
        public StringWrap bb_label;
        public FloatWrap bb_lon_min;
        public FloatWrap bb_lon_max;
        public FloatWrap bb_lat_min;
        public FloatWrap bb_lat_max;

        public KafkaHeatmapRecordValue(float longitude, float latitude, string heatmapId, string panoId, string galleryId, string publicId) {
            // The base constructor never sets event_id, so without this line every sample would
            // send 0.
            event_id = PopHeatmapEventId();
            event_name = "HeatmapRecord";
            this.longitude = longitude;
            this.latitude = latitude;
            heatmap_id = heatmapId;
            pano_id = panoId;
            gallery_id = galleryId;
            // Overrides the base constructor's choice. The caller's publicId comes first, then the
            // signed-in user, then "jaltaTec". The selected-gallery owner is not consulted here.
            public_id = !publicId.IsNullOrEmpty()
                ? new StringWrap(publicId)
                : UserInfo.HasInstance && !UserInfo.Instance.PublicId.IsNullOrEmpty()
                    ? new StringWrap(UserInfo.Instance.PublicId)
                    : new StringWrap("jaltaTec");
            during_idle_state = new BoolWrap(!HeadsetIdleStateWatcher.IsHeadsetActive);
            // during_pano_load is overwritten using ContentManager.IsReadyToLoadContent() rather
            // than the isReady field the base read; it is still false when no ContentManager
            // exists.
            during_pano_load = ContentManager.HasInstance ? new BoolWrap(!ContentManager.Instance.IsReadyToLoadContent()) : new BoolWrap(false);
        }

        /// <summary>
        /// Copies the box's label and lon/lat bounds into wrappers and returns this, so it can be
        /// chained onto the constructor; calling it again replaces the previous box. Bounds are
        /// copied as given, with no check that min is below max.
        /// </summary>
        public KafkaHeatmapRecordValue SetBoundingBox(BoundingBox bb) {
            bb_label = new StringWrap(bb.Label);
            bb_lon_min = new FloatWrap(bb.LonMin);
            bb_lon_max = new FloatWrap(bb.LonMax);
            bb_lat_min = new FloatWrap(bb.LatMin);
            bb_lat_max = new FloatWrap(bb.LatMax);
                
            return this;
        }
    }
}

/// <summary>
/// Each wrapper serializes as a one-key object named after the type, e.g. {"string": "abc"},
/// {"int": 3}, {"float": 1.5}, {"boolean": true}. An unset field is a null wrapper, not a wrapped
/// default value; a StringWrap holding null is written as null too (Avro refuses {"string": null}).
/// </summary>
[JsonConverter(typeof(NullAsAvroNull))]
public class StringWrap {
    /// <summary>
    /// The "string" key applies only to default serialization; the converter attached to the class
    /// writes the object itself.
    /// </summary>
    [JsonProperty("string")] public string value;

    public StringWrap(string value) {
        this.value = value;
    }

    /// <summary>
    /// Write-only converter: CanRead is false, so Newtonsoft does not use ReadJson when
    /// deserializing.
    /// </summary>
    private class NullAsAvroNull : JsonConverter<StringWrap> {
        public override bool CanRead => false;
        public override StringWrap ReadJson(JsonReader reader, Type type, StringWrap existing, bool hasExisting, JsonSerializer serializer) => throw new NotSupportedException();
        /// <summary>
        /// Serializing a Dictionary produces the same {"string": ...} shape without passing the
        /// StringWrap back to the serializer, which would pick this converter again and recurse
        /// without end.
        /// </summary>
        public override void WriteJson(JsonWriter writer, StringWrap wrap, JsonSerializer serializer) {
            if (wrap.value == null) writer.WriteNull();
            else serializer.Serialize(writer, new System.Collections.Generic.Dictionary<string, string> { { "string", wrap.value } });
        }
    }
}

/// <summary>
/// No converter: an IntWrap is always written as {"int": n}, 0 included; only a null IntWrap
/// reference becomes null.
/// </summary>
public class IntWrap {
    [JsonProperty("int")] public int value;

    public IntWrap(int value) {
        this.value = value;
    }
}

/// <summary>
/// Same shape as IntWrap under the "float" key; values are single precision.
/// </summary>
public class FloatWrap {
    [JsonProperty("float")] public float value;

    public FloatWrap(float value) {
        this.value = value;
    }
}

/// <summary>
/// Same shape under the "boolean" key; false is written as {"boolean": false}, not omitted.
/// </summary>
public class BoolWrap {
    [JsonProperty("boolean")] public bool value;

    public BoolWrap(bool value) {
        this.value = value;
    }
}
