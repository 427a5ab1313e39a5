/*
 * Records whether the user agreed to analytics, asks through a yes/no dialog, and on a yes stores
 * and uploads a proof-of-consent event. The choice is kept as a one-byte file and mirrored in
 * static fields shared by all callers, so WasConsentGranted works before any instance exists by
 * loading the file lazily. AskForConsent opens the dialog once and waits until
 * OnConsentDialogResult clears the pending flag. A granted answer builds a JSON payload that
 * SaveConsentGrantedEvent writes to a second file. EventUpload posts that file to a Kafka REST
 * proxy topic and renames it, and a payload left over from an earlier run is sent again when the
 * instance initializes.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AnalyticsConsentController : MonoSingleton<AnalyticsConsentController>
{
    /// <summary>
    /// Its OnAnyButtonClicked is wired to OnConsentDialogResult in InitializeInstance, so it must
    /// be assigned before the instance initializes.
    /// </summary>
    [SerializeField] private JaltaTec.UI.YesNoDialogBox consentDialog;

    /// <summary>
    /// Starts with an empty handler so it can be invoked without a null check; it is raised once
    /// per dialog answer with the chosen value.
    /// </summary>
    public static event Action<bool> E_OnConsentResolvedOneShot = _ => { };

    private static bool _wasConsentGranted;
    /// <summary>
    /// True from the moment the dialog is shown until an answer arrives; every running
    /// AskForConsent loop waits on it.
    /// </summary>
    private static bool _consentQuestionPending;
    /// <summary>
    /// Set once Reload has run, so the consent file is read at most once unless Reload is called
    /// again.
    /// </summary>
    private static bool _initialized;

    /// <summary>
    /// Field names are lowercase with underscores because Json.NET writes them as they stand, so
    /// they become the keys of the uploaded record.
    /// </summary>
    public class ConsentObject
    {
        public string event_name;
        public string device_guid;
        public string timestamp;
        public string consent_action;
        public string consent_form;
        public string terms_of_service_version;
        public string privacy_policy_version;
        public StringWrap continent;
        public StringWrap continent_name;
        public StringWrap country_code;
        public StringWrap country_name;
        public StringWrap region_code;
        public StringWrap region_name;
        public StringWrap city;
        public StringWrap postal_code;
        public StringWrap time_zone;
        public FloatWrap lat;
        public FloatWrap lon;
    }

    public class ConsentRecord
    {
        public ConsentObject value;
    }

    public class ConsentMessage
    {
        [JsonProperty] public string value_schema;
        [JsonProperty] public System.Collections.Generic.List<ConsentRecord> records = new System.Collections.Generic.List<ConsentRecord>();
    }
    /// <summary>
    /// Holds one byte: 1 for granted and 0 for refused.
    /// </summary>
    private static string ConsentFilepath
    {
        get => Application.persistentDataPath + "/analyticsConsent";
    }

    /// <summary>
    /// Holds the serialized ConsentMessage until EventUpload renames it with a ".sent" or ".failed"
    /// suffix.
    /// </summary>
    private static string ConsentEventFilepath
    {
        get => Application.persistentDataPath + "/analyticsConsentPayload";
    }

    public static bool WasConsentGranted
    {
        get
        {
            if (!_initialized)
            {
                Reload();
            }

            return _wasConsentGranted;
        }
    }

    /// <summary>
    /// Only checks that the file exists, whatever byte it holds, so a refusal also counts as having
    /// been asked.
    /// </summary>
    public static bool WasAskedForConsent => File.Exists(ConsentFilepath);


    protected override void InitializeInstance()
    {
        base.InitializeInstance();
        if (!_initialized)
        {
            Reload();
        }

        // A payload still under its plain name was not yet accepted, so it is posted again at
        // startup.
        if (File.Exists(ConsentEventFilepath))
        {
            try
            {
                StartCoroutine(EventUpload());
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        consentDialog.OnAnyButtonClicked += OnConsentDialogResult;
    }

    /// <summary>
    /// Any byte other than 1 reads as refused. An empty or unreadable file throws, the exception is
    /// swallowed and _wasConsentGranted keeps its current value, which is false unless it was set
    /// earlier.
    /// </summary>
    private static void Reload()
    {
        if (File.Exists(ConsentFilepath))
        {
            try
            {
                _wasConsentGranted = File.ReadAllBytes(ConsentFilepath)[0] == 1;
            }
            catch (System.Exception)
            {
            }
        }

        _initialized = true;
    }

    public static IEnumerator AskForConsent()
    {
        // A second caller while the dialog is open does not open it again; it just joins the wait
        // below.
        if (!_consentQuestionPending)
        {
            _consentQuestionPending = true;
            ShowConsentDialog();
        }

        // Keeps the pointer shown for the whole time the dialog waits, and releases it only after
        // the answer.
        Pointer.ForceVisible = true;
        while (_consentQuestionPending)
        {
            yield return null;
        }

        Pointer.ForceVisible = false;
        yield return null;
    }

    /// <summary>
    /// Only the file is deleted, so WasAskedForConsent turns false while the in-memory
    /// _wasConsentGranted keeps its value.
    /// </summary>
    public static void WipeConsent()
    {
        if (File.Exists(ConsentFilepath))
        {
            try
            {
                File.Delete(ConsentFilepath);
            }
            catch (System.Exception)
            {
            }
        }
    }

    private static void ShowConsentDialog()
    {
        Instance.consentDialog.ShowWindow();
    }

    private void OnConsentDialogResult(bool value)
    {
        try
        {
            _wasConsentGranted = value;
            // Writes 1 for yes and 0 for no, the byte layout Reload reads back.
            File.WriteAllBytes(ConsentFilepath, new byte[] {(byte) (value ? 1 : 0)});

            if (_wasConsentGranted)
            {
                SaveConsentGrantedEvent();
                StartCoroutine(EventUpload());
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        // Runs after the try block, so waiting coroutines are released and listeners are told even
        // if writing the file or the upload start threw.
        _consentQuestionPending = false;
        E_OnConsentResolvedOneShot.InvokeAndClear(ref E_OnConsentResolvedOneShot, value);
    }

    /// <summary>
    /// Leaves no payload file when the form or the schema cannot be loaded, and EventUpload then
    /// stops at its File.Exists check.
    /// </summary>
    private void SaveConsentGrantedEvent()
    {
        TextAsset consentForm = Resources.Load<TextAsset>("legal-documents/ConsentForm");
        if (consentForm == null)
        {
            return;
        }

        TextAsset consentSchema = Resources.Load<TextAsset>("consentSchema");
        if (consentSchema == null)
        {
            return;
        }

        // Removes every whitespace character, so a schema spread over many lines becomes one
        // compact string inside the JSON.
        string schemaString = Regex.Replace(consentSchema.text, @"\s", "");

        TextAsset legalDictionary = Resources.Load<TextAsset>("legal-documents/LegalDictionary");
        JObject dictionaryObj = JObject.Parse(legalDictionary.text);

        // The location fields are filled only when a geolocation response exists; otherwise they
        // stay null in the record.
        GeolocationResponse response = PortalAPI.geolocation.IsNull() ? null : PortalAPI.geolocation;
        ConsentObject consentObj = new ConsentObject
        {
            event_name = "AnalyticsConsentGranted",
            device_guid = SystemInfo.deviceUniqueIdentifier,
            timestamp = DateTime.UtcNow.ToString("dd/MM/yyyy HH:mm:ss"),
            consent_action = "User granted consent inside application.",
            consent_form = consentForm.text,
            terms_of_service_version = dictionaryObj["TermsOfService"].ToString(),
            privacy_policy_version = dictionaryObj["PrivacyPolicy"].ToString()
        };

        if (!response.IsNull())
        {
            consentObj.continent = new StringWrap(response.Continent);
            consentObj.continent_name = new StringWrap(response.ContinentName);
            consentObj.country_code = new StringWrap(response.CountryCode);
            consentObj.country_name = new StringWrap(response.CountryName);
            consentObj.region_code = new StringWrap(response.RegionCode);
            consentObj.region_name = new StringWrap(response.RegionName);
            consentObj.city = new StringWrap(response.City);
            consentObj.postal_code = new StringWrap(response.PostalCode);
            consentObj.time_zone = new StringWrap(response.TimeZone);
            consentObj.lat = new FloatWrap(response.Lat);
            consentObj.lon = new FloatWrap(response.Lon);
        }

        // Serializes as {"value_schema": schema, "records": [{"value": record}]}, a single record
        // wrapped in the list.
        ConsentMessage finalPayload = new ConsentMessage
        {
            value_schema = schemaString,
            records = { new ConsentRecord {value = consentObj}}
        };

        string eventPayload = JsonConvert.SerializeObject(finalPayload);
        File.WriteAllText(ConsentEventFilepath, eventPayload);
    }

    /// <summary>
    /// In the editor this does nothing. A 400–499 status moves the payload to ".failed". Other
    /// failures retry every 10 seconds with no limit.
    /// </summary>
    public static IEnumerator EventUpload()
    {
        if (Application.isEditor)
        {
            yield break;
        }

        if (!File.Exists(ConsentEventFilepath))
        {
            yield break;
        }

        // The payload is read once, so every retry posts the same bytes even if the file changes
        // in between.
        string avroFileBuff = File.ReadAllText(ConsentEventFilepath);
        byte[] payloadBuff = Encoding.UTF8.GetBytes(avroFileBuff);

        // For example, a proxy URL plus "/topics/" plus the endpoint name gives the topic address
        // the record is posted to.
        string url = AppSettings.KafkaRestProxyUrl + "/topics/" + AppSettings.AnalyticsAuditEndpointName;
        UnityWebRequest request;
        bool shouldRetry = false;

        do
        {
            if (shouldRetry)
            {
                yield return new WaitForSeconds(10f);
                shouldRetry = false;
            }

            request = new UnityWebRequest(url);
            request.method = "POST";
            request.SetRequestHeader("Content-Type", "application/vnd.kafka.avro.v2+json");
            request.SetRequestHeader("Accept", "application/vnd.kafka.v2+json");
            // Timeout is in seconds, so a request with no answer after 5 seconds fails and takes
            // the retry path below.
            request.timeout = 5;
            request.uploadHandler = new UploadHandlerRaw(payloadBuff);

            try
            {
                request.SendWebRequest();
            }
            catch (System.Net.WebException)
            {
                if (request.responseCode >= 400 && request.responseCode < 500)
                {
                    try
                    {
                        File.Move(ConsentEventFilepath, ConsentEventFilepath + ".failed");
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    shouldRetry = true;
                }
            }
            catch (Exception)
            {
            }

            // Yields one frame at a time until the request finishes, whether it succeeded or
            // failed.
            while (!request.isDone)
            {
                yield return null;
            }

            long statusCode = request.responseCode;

            // Success means no error text and at least one response header; anything else is
            // judged by its status code.
            if (request.error.IsNullOrEmpty() && request.GetResponseHeaders().Count != 0)
            {
                // got response
            }
            else
            {
                // Only 400–499 stops the loop. Other codes, including 0 when no response arrived,
                // set shouldRetry, and the next pass waits 10 seconds first.
                if (statusCode >= 400 && statusCode < 500)
                {
                    try
                    {
                        File.Move(ConsentEventFilepath, ConsentEventFilepath + ".failed");
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    shouldRetry = true;
                }
            }
        } while (shouldRetry);

        try
        {
            // If a 400–499 failure already moved the file, this condition is false and no ".sent"
            // file is created.
            if (File.Exists(ConsentEventFilepath) || !File.Exists(ConsentEventFilepath + ".failed"))
            {
                File.Move(ConsentEventFilepath, ConsentEventFilepath + ".sent");
            }
        }
        catch (Exception)
        {
        }

        yield return null;
    }
}
