/*
 * Batches analytics events and uploads them to a Kafka REST proxy by way of files on disk.
 * LogEvent adds records to a shared in-memory message, or holds up to ten in a startup cache until
 * consent enables analytics. SerializationLoop checks every frame and writes the current message
 * to a new .skm file once it holds 100 records or has waited more than ten seconds, swapping in a
 * fresh message under the lock. LoopSendMessages runs separately and posts every .skm file. It
 * deletes a file once it is sent, renames it when it is rejected, and pauses 5 or 10 seconds
 * between passes.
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

public class KafkaAPI : PermanentMonoSingleton<KafkaAPI>
{
    /// <summary>
    /// One batch ready for serialization. Its records and value_schema go into the JSON, and
    /// listLock guards the record list so records cannot be added while it is being serialized.
    /// </summary>
    private class KafkaMessage
    {
        private readonly object listLock = new object();
        [JsonProperty()]
        private List<KafkaEvents.KafkaMessageRecord> records = new List<KafkaEvents.KafkaMessageRecord>();
        [JsonProperty()]
        public string value_schema; // For single set this value to schema 
        
        [JsonIgnore]
        public string CacheFilepath;
        
        [JsonIgnore]
        public int RecordsCount
        {
            get
            {
                lock (listLock)
                {
                    return records.Count;
                }
            }
        }
        
        public void AddRecord(KafkaEvents.KafkaMessageRecord record)
        {
            lock (listLock)
            {
                records.Add(record);
            }
        }
        
        public void AddRecord(KafkaEvents.KafkaMessageRecordValue recordValue)
        {
            lock (listLock)
            {
                records.Add(new KafkaEvents.KafkaMessageRecord
                {
                    value = recordValue
                });
            }
        }
        
        public string SerializeMessage()
        {
            lock (listLock)
            {
                return JsonConvert.SerializeObject(this);
            }
        }
        
        /// <summary>
        /// Alternative form that sends a schema id under schema_value_id instead of the full schema
        /// text.
        /// </summary>
        public string SerializeMessage(int schemaId)
        {
            lock (listLock)
            {
                JObject message = new JObject();
                message["schema_value_id"] = schemaId;
                message["records"] = JToken.FromObject(records);
                return message.ToString();
            }
        }
    }
    
    private static string schema;
    private static int schemaId;

    private static readonly YieldInstruction _loopInterval = new WaitForSeconds(10);

    private static object _messageLock = new object();

    private static int _eventId;
    private static int _heatmapEventId;
    private static bool _initialized = false;
    private static bool _enabled;

    private static bool _keepUploadLoopRunning = true;
    private static bool _waitRetryDelay = false;
    private static bool _isUploadLoopRunning = false;
    private static bool _isUploading = false;
    private static DateTime _lastCacheTime = DateTime.Now;
    private static readonly TimeSpan _serializationLoopInterval = TimeSpan.FromSeconds(10);
    /// <summary>
    /// The limit is soft because records logged between two frame checks can push a batch past 100
    /// before it is saved.
    /// </summary>
    private static readonly int _recordsInMessageSoftLimit = 100;
    private static KafkaMessage _message = new KafkaMessage();
    /// <summary>
    /// Holds events logged before analytics are enabled. LogEvent caps it at ten and drops any
    /// later events.
    /// </summary>
    private static List<KafkaEvents.KafkaMessageRecordValue> startupCache = new List<KafkaEvents.KafkaMessageRecordValue>();


    protected override void InitializeInstance()
    {
        base.InitializeInstance();
        TextAsset schemaFile = Resources.Load<TextAsset>("schemaV2");
        // Without the schema resource the component disables itself, _initialized stays false and
        // analytics are never enabled from here.
        if (schemaFile.IsNull())
        {
            enabled = false;
            return;
        }

        // Removing all whitespace makes the schema compact, so { "type" : "record" } becomes
        // {"type":"record"}.
        schema = Regex.Replace(schemaFile.text, @"\s", ""); // Remove space/tab/newline
        _message.value_schema = schema;
        _initialized = true;

        if (AnalyticsConsentController.WasConsentGranted)
        {
            EnableAnalytics();
        }
        else
        {
            // The one-shot handler enables analytics only when consent is granted. A refusal
            // leaves events going to the capped startup cache.
            AnalyticsConsentController.E_OnConsentResolvedOneShot  += b =>
            {
                if (b)
                    EnableAnalytics();
            };
        }
    }
    
    private void OnControllerStateChange(string log)
    {
        LogEvent(new KafkaEvents.ControllerStateChange(log));
    }
    

    private static void EnableAnalytics()
    {
        // This guard keeps repeated calls from starting a second serialization coroutine.
        if (_enabled)
            return;
        _enabled = true;
        LoopSendMessages();
        Instance.StartCoroutine(SerializationLoop());

        // Cached events are replayed after _enabled is set, so LogEvent adds them to the message
        // instead of putting them back in the cache.
        if (startupCache.Count > 0)
        {
            foreach (var kme in startupCache)
            {
                LogEvent(kme);
            }
        }
        startupCache.Clear();
    }
    

    private static async void LoopSendMessages()
    {
        if (!_initialized) return;
        // Only one upload loop runs at a time.
        if (_isUploadLoopRunning) return;
        try
        {
            _isUploadLoopRunning = true;

            while (_keepUploadLoopRunning)
            {
                await TrySendMessages();
                // A network error, or an HTTP failure outside 400 to 499, sets _waitRetryDelay.
                // That lengthens the pause between passes from 5 to 10 seconds.
                if (_waitRetryDelay)
                {
                    await Task.Delay(10000);
                }
                else
                {
                    await Task.Delay(5000);
                }
            }

            _isUploadLoopRunning = false;
        }
        catch (Exception) { }
    }

    private static async Task TrySendMessages()
    {
        string[] messages = GetMessagesToSend();
        try
        {
            // Files are sent one at a time. A failure affects only that file, and the loop goes on
            // with the next one.
            for (var i = 0; i < messages.Length; i++)
            {
                try
                {
                    string filename = messages[i];
                    byte[] bytePayload = Encoding.UTF8.GetBytes(File.ReadAllText(messages[i]));
                    await TrySendMessage(bytePayload, filename);
                    // The file is deleted only after TrySendMessage returns without throwing, so a
                    // failed upload stays on disk for the next pass.
                    File.Delete(filename);
                }
                catch (HttpResponseException e)
                {
                    // A status from 400 to 499 marks the file failed and renames it so it is never
                    // resent; other statuses keep it for retry.
                    if (e.StatusCode >= 400 && e.StatusCode < 500)
                        SaveMessageAsCorrupted(messages[i]);
                    else
                        _waitRetryDelay = true;
                }
                catch (WebException)
                {
                    _waitRetryDelay = true;
                }
                catch (Exception)
                {
                    // Any other error, such as a non-200 success status or an unreadable file,
                    // marks the file as failed.
                    SaveMessageAsCorrupted(messages[i]);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private static async Task TrySendMessage(byte[] payload, string path)
    {
        UnityWebRequest req = BuildRequest(payload);

        req.SendWebRequest();

        // Yields on each pass until the request finishes. The 5-second timeout set in BuildRequest
        // limits how long this wait can last.
        while (!req.isDone)
        {
            await Task.Yield();
        }

        // Each result maps to an exception that TrySendMessages handles differently: a connection
        // error becomes a WebException, which is retried, and a protocol error becomes an
        // HttpResponseException carrying the status code.
        if (req.result == UnityWebRequest.Result.ConnectionError)
            throw new WebException($"some network err on msg: [{payload}]");

        if (req.result == UnityWebRequest.Result.ProtocolError)
            throw new HttpResponseException(req.responseCode, req.error);

        // Any other status besides 200, for example 204, reaches the generic catch, and the file
        // is marked as failed.
        if (req.responseCode != 200)
            throw new Exception("Response code not OK");
    }

    private static string[] GetMessagesToSend()
    {
        return Directory
            .GetFiles(Directories.KAFKA_CACHE_DIR, "*.skm", SearchOption.TopDirectoryOnly)
            .Where(s => s.EndsWith(".skm")).ToArray();
    }

    /*
     * Builds the POST request that uploads the payload to the analytics events topic.
     */
    private static UnityWebRequest BuildRequest(byte[] payload)
    {
        UnityWebRequest req = UnityWebRequest.Get(AppSettings.KafkaRestProxyUrl + "/topics/"
                                                  + AppSettings.AnalyticsEventsEndpointName);
        req.method = "POST";
        // The headers declare an Avro request in version 2 format for the proxy, which matches the
        // value_schema text carried in each message.
        req.SetRequestHeader("Content-Type", "application/vnd.kafka.avro.v2+json");
        req.SetRequestHeader("Accept", "application/vnd.kafka.v2+json");
        req.timeout = 5; //How long should the client wait for a response before aborting, in seconds.
        req.uploadHandler = new UploadHandlerRaw(payload);

        return req;
    }

    private static void SaveMessageAsCorrupted(string srcFilepath)
    {
        // Appending _failed keeps the file on disk but takes it out of the .skm scan.
        string dstFilename = srcFilepath + "_failed";
        File.Move(srcFilepath, dstFilename);
    }

    public static void LogEvent(KafkaEvents.KafkaMessageRecordValue kafkaEvent)
    {
        if (!_enabled)
        {
            if (startupCache.Count < 10)
            {
                startupCache.Add(kafkaEvent);
            }

            return;
        }

        lock (_messageLock)
        {
            // Holding the lock here means SaveKafkaMessage cannot swap _message in the middle of
            // an add. No record can land in a batch that has already been handed off.
            _message.AddRecord(kafkaEvent);
        }
    }

    private static void SaveKafkaMessage()
    {
        KafkaMessage km;
        lock (_messageLock)
        {
            km = _message;
            // The fresh message keeps the schema, and from here on only the background write uses
            // the old one.
            _message = new KafkaMessage { value_schema = _message.value_schema };
            _lastCacheTime = DateTime.Now;
        }

        // Serialization and the file write run off the main thread. If the write fails, that batch
        // is lost without any report.
        Task.Run(() =>
        {
            // Each batch gets a new GUID name, so files never overwrite each other.
            string cache_filepath = Directories.KAFKA_CACHE_DIR + Guid.NewGuid() + ".skm";
            try
            {
                File.WriteAllText(cache_filepath, km.SerializeMessage());
            }
            catch (Exception) { }
        });
    }

    // Saves the current batch when it is full or when it holds records
    // and the serialization interval has passed since the last save
    private static IEnumerator SerializationLoop()
    {
        while (true)
        {
            lock (_messageLock)
            {
                // C# precedence reads this as (records present and interval passed) or (soft limit
                // reached). For example, 3 records 11 s after the last save trigger a save, and so
                // do 100 records at any time. SaveKafkaMessage takes the same lock again, which
                // Monitor allows on the same thread.
                if (_message.RecordsCount > 0 && DateTime.Now - _lastCacheTime > _serializationLoopInterval ||
                    _message.RecordsCount >= _recordsInMessageSoftLimit)
                {
                    SaveKafkaMessage();
                }
            }

            // Checks once per frame.
            yield return null;
        }
    }

    public static void SaveSpecialCommand(KafkaEvents.SpecialCommand record)
    {
        // Written straight to its own file, without the shared batch or the _enabled check. The
        // upload loop picks it up on its next pass.
        var km = new KafkaMessage { value_schema = schema };

        km.AddRecord(record);
        string cache_filepath = Directories.KAFKA_CACHE_DIR + Guid.NewGuid() + ".skm";
        try
        {
            File.WriteAllText(cache_filepath, km.SerializeMessage());
        }
        catch (Exception) { }
    }

    private void OnApplicationQuit()
    {
        // The upload loop exits after it finishes its current pass.
        _keepUploadLoopRunning = false;
    }
    
    public static void SendTestPackage()
    {
    }
}
