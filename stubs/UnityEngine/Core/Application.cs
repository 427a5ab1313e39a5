// Stand-in for Unity's Application, SystemInfo, Screen and Debug (engine host; see README).
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11,
    }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum StackTraceLogType { None = 0, ScriptOnly = 1 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static readonly StackTraceLogType[] s_StackTypes = { StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly,
            StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly };
        private static bool s_QuitPending, s_QuitSent;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        private static string Dir(string name)
        {
            var d = Path.Combine(EngineHost.Engine.DataFolder, name);
            Directory.CreateDirectory(d);
            return d;
        }
        public static string persistentDataPath => Dir("persistent");
        public static string temporaryCachePath => Dir("cache");
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, productName + "_Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        /// <summary>
        /// Always WindowsPlayer here, whatever OS the host runs on; Unity reports the platform
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused { get; internal set; } = true;
        public static string version => EngineHost.Engine.Version;
        public static string identifier => EngineHost.Engine.Identifier;
        public static string productName => EngineHost.Engine.ProductName;
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            // Nothing is opened: the URL is only logged and added to the host's OpenedUrls, where
            // Unity hands it to the system's default handler.
            Debug.Log("OpenURL: " + url);
            lock (EngineHost.Engine.OpenedUrls) EngineHost.Engine.OpenedUrls.Add(url);
        }

        // Quit is asked at once (QuitRequested); OnApplicationQuit goes out at the end of the frame, once.
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            // exitCode is ignored here; Unity's player exits the process with it.
            EngineHost.Engine.QuitRequested = true;
            if (PlayerLoop.s_InFrame) s_QuitPending = true; else SendQuit();
        }
        internal static void ProcessQuit() { if (s_QuitPending) SendQuit(); }
        private static void SendQuit()
        {
            s_QuitPending = false;
            if (s_QuitSent) return;
            s_QuitSent = true;
            Runtime.Broadcast("OnApplicationQuit");
            try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            PlayerPrefs.Save();
        }

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) => s_StackTypes[(int)logType] = stackTraceType;

        internal static void Reset()
        {
            s_QuitPending = s_QuitSent = false;
            isFocused = true;
            targetFrameRate = -1;
            for (int i = 0; i < s_StackTypes.Length; i++) s_StackTypes[i] = StackTraceLogType.ScriptOnly;
        }

        [ThreadStatic] private static int s_Depth;
        internal static void RaiseLog(string condition, string stack, LogType type)
        {
            if (s_Depth > 2) return;
            s_Depth++;
            try
            {
                var threaded = logMessageReceivedThreaded;
                var main = Thread.CurrentThread == PlayerLoop.s_MainThread || PlayerLoop.s_MainThread == null ? logMessageReceived : null;
                if (threaded == null && main == null) return;
                if (stack == null) stack = s_StackTypes[(int)type] == StackTraceLogType.None ? "" : new StackTrace(3, false).ToString();
                threaded?.Invoke(condition, stack, type);
                main?.Invoke(condition, stack, type);
            }
            catch (Exception e) { Console.Error.WriteLine("Exception in a log handler: " + e); }
            finally { s_Depth--; }
        }
    }

    public static class SystemInfo
    {
        private static string s_Id, s_IdFolder;

        // A stable id kept in the data folder (40 hex digits, like Unity's on Windows).
        public static string deviceUniqueIdentifier
        {
            get
            {
                var folder = EngineHost.Engine.DataFolder;
                if (s_Id != null && s_IdFolder == folder) return s_Id;
                var file = Path.Combine(folder, "device-id");
                string id = File.Exists(file) ? File.ReadAllText(file).Trim() : null;
                if (string.IsNullOrEmpty(id))
                {
                    // This is random and kept per data folder, so it changes when the folder is
                    // cleared; Unity on Windows derives it from the hardware.
                    id = Convert.ToHexString(SHA1.HashData(Guid.NewGuid().ToByteArray())).ToLowerInvariant();
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(file, id);
                }
                s_IdFolder = folder;
                return s_Id = id;
            }
        }
        public static string deviceModel => "PC";
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription + " 64bit";
        public static int maxTextureSize => 16384;
        /// <summary>
        /// Memory available to the .NET garbage collector, in MB, which can be less than the system
        /// RAM Unity reports.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, Windowed = 3 }
    public enum DeviceOrientation { Unknown = 0, Portrait = 1 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        private static int s_Width = 1920, s_Height = 1080;

        public static int width => s_Width;
        public static int height => s_Height;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Rect safeArea => new Rect(0f, 0f, s_Width, s_Height);
        /// <summary>
        /// Fixed at 1920 x 1080 at 60 Hz even after SetResolution; Unity reports the display's
        /// current mode.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        public static void SetResolution(int width, int height, FullScreenMode mode, int preferredRefreshRate = 0)
        {
            // The new size applies at once here; Unity applies a resolution change only when the
            // current frame ends.
            s_Width = Math.Max(1, width);
            s_Height = Math.Max(1, height);
            fullScreenMode = mode;
        }

        internal static void Reset()
        {
            s_Width = 1920; s_Height = 1080;
            fullScreenMode = FullScreenMode.FullScreenWindow;
            orientation = ScreenOrientation.LandscapeLeft;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public static class Debug
    {
        internal static void Write(LogType type, object message, string stack = null)
        {
            string text = message == null ? "Null" : message.ToString();
            if (EngineHost.Engine.LogToConsole)
            {
                string prefix = type == LogType.Log ? "Log" : type.ToString();
                lock (Console.Error) Console.Error.WriteLine(prefix + ": " + text);
            }
            Application.RaiseLog(text, stack, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogAssertion(object message) => Write(LogType.Assert, message);
        public static void LogAssertion(object message, Object context) => Write(LogType.Assert, message);
        public static void LogAssertionFormat(string format, params object[] args) => Write(LogType.Assert, string.Format(format, args));
        public static void LogAssertionFormat(Object context, string format, params object[] args) => Write(LogType.Assert, string.Format(format, args));
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            if (EngineHost.Engine.LogToConsole) lock (Console.Error) Console.Error.WriteLine("Exception: " + exception);
            Application.RaiseLog(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
    }
}
