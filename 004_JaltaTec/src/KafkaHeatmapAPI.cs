/*
 * Collects heatmap records in memory, writes them in batches as JSON cache files, and runs a
 * background loop that posts each cached file to a Kafka REST proxy topic. Initialization loads a
 * schema from resources and starts everything only after analytics consent is granted. LogEvent
 * appends to the shared _message under _messageLock. SerializationLoop is a per-frame coroutine
 * that swaps that message out when it is old enough or large enough and writes it on a worker
 * task. LoopSendMessages scans the cache directory every few seconds, deletes uploaded files,
 * renames files rejected with client errors and switches to a longer delay after network or server
 * failures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JaltaTec;
using UnityEngine;
using UnityEngine.Networking;

public class KafkaHeatmapAPI : PermanentMonoSingleton<KafkaHeatmapAPI>
{
    /// <summary>
    /// Used both when writing cache files and when scanning for them to upload.
    /// </summary>
    private static readonly string CacheFileExtension = "skh";

    private const int LoopDelayMs = 5000;
    private const int LoopRetryDelayMs = 10000;

    private static string schema;
    private static int schemaId;
    private static int _eventId;
    private static int _heatmapEventId;
    private static bool _enabled;

    private static readonly YieldInstruction _loopInterval = new WaitForSeconds(5f);
    private static object _messageLock = new object();
    private static bool _initialized = false;
    private static bool _keepUploadLoopRunning = true;
    private static bool _waitRetryDelay = false;
    private static bool _isUploadLoopRunning = false;
    private static bool _isUploading = false;
    private static DateTime _lastCacheTime = DateTime.Now;
    private static readonly TimeSpan _serializationLoopInterval = TimeSpan.FromSeconds(10d);
    /// <summary>
    /// Soft because it is checked only once per frame, so a batch can grow past 100 records between
    /// checks.
    /// </summary>
    private static readonly int _recordsInMessageSoftLimit = 100;
    private static KafkaMessage _message = new KafkaMessage();

    protected override void InitializeInstance() {
        base.InitializeInstance();
        // If the schema asset is missing, the component disables itself and never enables
        // analytics, so LogEvent stays a no-op.
        var schemaFile = Resources.Load<TextAsset>("heatmapSchemaV1");

        if (schemaFile == null) {
            enabled = false;
            return;
        }

        // removing whitespaces
        schema = Regex.Replace(schemaFile.text, "\\s", "");
        // Every batch embeds this schema string; SaveKafkaMessage copies it into each replacement
        // message.
        _message.value_schema = schema;
        _initialized = true;

        if (AnalyticsConsentController.WasConsentGranted) {
            EnableAnalytics();
            return;
        }

        // A denied consent starts nothing, because the handler reacts only to a granted result.
        AnalyticsConsentController.E_OnConsentResolvedOneShot += b => {
            if (b) {
                EnableAnalytics();
            }
        };
    }

    private static void EnableAnalytics() {
        // Makes sure the upload loop and the serialization coroutine are started only once, even
        // if this is called again.
        if (_enabled) {
            return;
        }

        _enabled = true;
        LoopSendMessages();
        Instance.StartCoroutine(SerializationLoop());
    }

    private class KafkaMessage
    {
        /// <summary>
        /// Locks the list itself, so counting, adding and serializing from different threads never
        /// overlap.
        /// </summary>
        [JsonIgnore] private readonly object listLock = new object();

        [JsonIgnore] public string CacheFilepath;

        [JsonProperty] private List<KafkaEvents.KafkaHeatmapRecord> records = new List<KafkaEvents.KafkaHeatmapRecord>();

        [JsonProperty] public string value_schema;

        [JsonIgnore]
        public int RecordsCount {
            get {
                lock (listLock) {
                    return records.Count;
                }
            }
        }

        public void AddRecord(KafkaEvents.KafkaHeatmapRecord record) {
            lock (listLock) {
                records.Add(record);
            }
        }

        public void AddRecord(KafkaEvents.KafkaHeatmapRecordValue recordValue) {
            lock (listLock) {
                records.Add(new KafkaEvents.KafkaHeatmapRecord { value = recordValue });
            }
        }

        /// <summary>
        /// Writes records and value_schema, the only fields not marked JsonIgnore; this is the
        /// format stored in cache files.
        /// </summary>
        public string SerializeMessage() {
            lock (listLock) {
                return JsonConvert.SerializeObject(this);
            }
        }

        /// <summary>
        /// Builds a different payload that refers to the schema by its id instead of embedding the
        /// schema text.
        /// </summary>
        public string SerializeMessage(int schemaId) {
            lock (listLock) {
                var message = new JObject {
                    { "schema_value_id", schemaId },
                    { "records", JToken.FromObject(records) }
                };

                return message.ToString();
            }
        }
    }

    /// <summary>
    /// Runs until OnApplicationQuit clears _keepUploadLoopRunning. Each pass sends the cached files
    /// and then sleeps 5 s, or 10 s once _waitRetryDelay has been set.
    /// </summary>
    private static async void LoopSendMessages() {
        if (!_initialized) {
            return;
        }

        if (_isUploadLoopRunning) {
            return;
        }

        try {
            _isUploadLoopRunning = true;

            while (_keepUploadLoopRunning) {
                await TrySendMessages();

                if (_waitRetryDelay) {
                    await Task.Delay(LoopRetryDelayMs);
                } else {
                    await Task.Delay(LoopDelayMs);
                }
            }

            _isUploadLoopRunning = false;
        } catch (Exception _) { }
    }

    private static async Task TrySendMessages() {
        // The file list is taken once per pass, so files written during the pass are picked up on
        // the next one.
        string[] messages = GetMessagesToSend();

        try {
            for (int i = 0; i < messages.Length; ++i) {
                try {
                    string filename = messages[i];
                    await TrySendMessage(Encoding.UTF8.GetBytes(File.ReadAllText(messages[i])), filename);
                    // The file is deleted only after a successful send, so a failed upload leaves
                    // it in place for a later pass.
                    File.Delete(filename);
                } catch (HttpResponseException responseException) {
                    // client errors are not retried
                    if (responseException.StatusCode >= 400 && responseException.StatusCode < 500) {
                        // The renamed file no longer ends in .skh, so later scans skip it.
                        SaveMessageAsCorrupted(messages[i]);
                        continue;
                    }

                    // Server errors and other status codes outside 4xx keep the file and switch
                    // the loop to the longer delay.
                    _waitRetryDelay = true;
                } catch (WebException _) {
                    _waitRetryDelay = true;
                } catch (Exception _) {
                    // Any other failure, such as an unreadable file or a success code other than
                    // 200, is treated as permanent.
                    SaveMessageAsCorrupted(messages[i]);
                }
            }
        } catch (Exception _) { }
    }

    private static string[] GetMessagesToSend() {
        // On some platforms a pattern with a three-letter extension also matches longer extensions
        // such as .skh_failed, so EndsWith keeps only exact .skh files.
        return Directory.GetFiles(Directories.KAFKA_CACHE_DIR, "*." + CacheFileExtension,
            SearchOption.TopDirectoryOnly)
            .Where(s => s.EndsWith("." + CacheFileExtension)).ToArray();
    }

    private static async Task TrySendMessage(byte[] payload, string path) {
        // UnityWebRequest also tells us about response code.
        UnityWebRequest req = BuildRequest(payload);
        req.SendWebRequest();

        while (!req.isDone) {
            // for the loop to work in unity we should
            // interrupt it by the await here.
            await Task.Yield();
        }

        // Connection errors become a WebException so the caller retries later. Protocol errors
        // keep the status code, so 4xx responses can be told apart from others.
        if (req.result == UnityWebRequest.Result.ConnectionError) {
            throw new WebException("some network err on msg: [" + path + "]");
        }

        if (req.result == UnityWebRequest.Result.ProtocolError) {
            throw new HttpResponseException(req.responseCode, req.error);
        }

        // A different success code, for example 204, lands in the caller's generic catch, and the
        // file is then marked as corrupted.
        if (req.responseCode != 200) {
            throw new Exception("Response code not OK");
        }
    }

    private static UnityWebRequest BuildRequest(byte[] payload) {
        // Created as a GET and then switched to POST. The body is the raw cached JSON, sent with
        // the Kafka REST v2 Avro content types and a 5-second timeout.
        UnityWebRequest req = UnityWebRequest.Get(AppSettings.KafkaRestProxyUrl + "/topics/" +
                                                  AppSettings.AnalyticsHeatpointsEndpointName);
        req.method = UnityWebRequest.kHttpVerbPOST;
        req.SetRequestHeader("Content-Type", "application/vnd.kafka.avro.v2+json");
        req.SetRequestHeader("Accept", "application/vnd.kafka.v2+json");
        req.timeout = 5;

        req.uploadHandler = new UploadHandlerRaw(payload);

        return req;
    }

    private static void SaveMessageAsCorrupted(string srcFilepath) {
        string dest = srcFilepath + "_failed";

        // renaming the message so it is not sent again
        File.Move(srcFilepath, dest);
    }

    /// <summary>
    /// Records logged before consent is granted are dropped, not queued.
    /// </summary>
    public static void LogEvent(KafkaEvents.KafkaHeatmapRecordValue kafkaEvent) {
        if (!_enabled)
            return;

        lock (_messageLock) {
            _message.AddRecord(kafkaEvent);
        }
    }

    private static void SaveKafkaMessage() {
        KafkaMessage km;

        // Swaps in a fresh message under the lock, so LogEvent can keep appending while the old
        // batch is written on a pool thread.
        lock (_messageLock) {
            km = _message;
            _message = new KafkaMessage { value_schema = _message.value_schema };
            _lastCacheTime = DateTime.Now;
        }

        Task.Run(() => {
            // A new GUID per batch keeps file names unique. KAFKA_CACHE_DIR is joined without a
            // separator, so it has to end with one.
            string path = Directories.KAFKA_CACHE_DIR + Guid.NewGuid() + "." + CacheFileExtension;

            try {
                // Write errors are swallowed, and that batch is not retried.
                File.WriteAllText(path, km.SerializeMessage());
            } catch (Exception _) { }
        });
    }

    private static IEnumerator SerializationLoop() {
        while (true) {
            lock (_messageLock) {
                // Example: 3 records held for 12 s pass the 10 s interval and are saved; 100
                // records are saved right away, whatever their age.
                if ((_message.RecordsCount > 0 && DateTime.Now - _lastCacheTime > _serializationLoopInterval) ||
                    _message.RecordsCount >= _recordsInMessageSoftLimit) {
                    SaveKafkaMessage();
                }
            }

            // Re-checks once per frame.
            yield return null;
        }
    }

    private void OnApplicationQuit() {
        // Takes effect only after the loop finishes its current send and delay.
        _keepUploadLoopRunning = false;
    }
}
