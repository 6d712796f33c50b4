// Stand-in for Unity's runtime services: Time, Debug, PlayerPrefs (kept in one file), and the device
// (Application, Screen, Input, location, Android permissions) whose state the host sets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        /// <summary>
        /// The host may silence the log.
        /// </summary>
        public static bool logEnabled = true;

        public static void Log(object message) => Write(message);

        public static void LogError(object message) => Write("Error: " + message);

        public static void LogException(Exception exception) => Write("Exception: " + exception);

        private static void Write(object message)
        {
            if (logEnabled)
                Console.Error.WriteLine(message);
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values = new Dictionary<string, string>();
        private static string path;

        /// <summary>
        /// The host names the file that keeps the values between runs.
        /// </summary>
        public static void Open(string file)
        {
            path = file;
            values = (File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : null)
                ?? new Dictionary<string, string>();
        }

        public static bool HasKey(string key) => values.ContainsKey(key);

        public static void SetString(string key, string value) => values[key] = "s" + value;

        public static void SetInt(string key, int value) => values[key] = "i" + value.ToString(CultureInfo.InvariantCulture);

        public static void SetFloat(string key, float value) => values[key] = "f" + value.ToString("R", CultureInfo.InvariantCulture);

        public static string GetString(string key) => Get(key, 's') ?? "";

        public static int GetInt(string key) => int.Parse(Get(key, 'i') ?? "0", CultureInfo.InvariantCulture);

        public static float GetFloat(string key) => float.Parse(Get(key, 'f') ?? "0", CultureInfo.InvariantCulture);

        public static void DeleteKey(string key) => values.Remove(key);

        public static void DeleteAll() => values.Clear();

        public static void Save()
        {
            if (path != null)
                File.WriteAllText(path, JsonConvert.SerializeObject(values));
        }

        private static string Get(string key, char kind) =>
            values.TryGetValue(key, out string value) && value[0] == kind ? value.Substring(1) : null;
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at a 1080 by 1920 portrait screen until the host sets it, where Unity reports the
        /// real display.
        /// </summary>
        public static int width { get; set; } = 1080;

        public static int height { get; set; } = 1920;

        public static Rect safeArea { get; set; } = new Rect(0, 0, 1080, 1920);

        public static Resolution currentResolution { get; set; } = new Resolution { width = 1080, height = 1920 };
    }

    public static class Input
    {
        private static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static DeviceOrientation deviceOrientation { get; set; }

        public static LocationService location { get; private set; } = new LocationService();

        /// <summary>
        /// The host presses a key; GetKeyDown is true for the next frame.
        /// </summary>
        public static void Press(KeyCode key) => pressed.Add(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        internal static void NextFrame()
        {
            down = pressed;
            pressed = new HashSet<KeyCode>();
        }

        internal static void Reset()
        {
            pressed.Clear();
            down.Clear();
            deviceOrientation = DeviceOrientation.Portrait;
            location = new LocationService();
        }
    }

    public struct LocationInfo
    {
        public float latitude;
        public float longitude;
    }

    public class LocationService
    {
        private LocationServiceStatus current = LocationServiceStatus.Stopped;
        private int startFrame;
        private LocationInfo? position;

        /// <summary>
        /// The phone's location services switch, set by the host.
        /// </summary>
        public bool isEnabledByUser { get; set; } = true;

        public LocationInfo lastData => position ?? default;

        /// <summary>
        /// Initializing until a later frame; then Running when services are on, permission is granted
        /// and the device has a position (without one it never starts), else Failed.
        /// </summary>
        public LocationServiceStatus status
        {
            get
            {
                if (current == LocationServiceStatus.Initializing && Time.frameCount > startFrame)
                {
                    if (!isEnabledByUser || !Android.Permission.HasUserAuthorizedPermission(Android.Permission.FineLocation))
                        current = LocationServiceStatus.Failed;
                    else if (position != null)
                        current = LocationServiceStatus.Running;
                }
                return current;
            }
        }

        /// <summary>
        /// The host moves the device.
        /// </summary>
        public void SetPosition(float latitude, float longitude) =>
            position = new LocationInfo { latitude = latitude, longitude = longitude };

        public void Start(float desiredAccuracyInMeters)
        {
            current = LocationServiceStatus.Initializing;
            startFrame = Time.frameCount;
        }

        public void Stop() => current = LocationServiceStatus.Stopped;
    }

    /// <summary>
    /// Empty in this stub; Unity's Random has members such as Range and value.
    /// </summary>
    public static class Random
    {
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>
    /// Empty in this stub; Unity's Assert has checks such as IsTrue and AreEqual.
    /// </summary>
    public static class Assert
    {
    }
}

namespace UnityEngine.Android
{
    public static class Permission
    {
        public const string FineLocation = "android.permission.ACCESS_FINE_LOCATION";

        public static readonly List<string> requested = new List<string>();
        public static readonly HashSet<string> authorized = new HashSet<string>();

        public static bool HasUserAuthorizedPermission(string permission) => authorized.Contains(permission);

        /// <summary>
        /// Only records the request and grants nothing; on Android, Unity shows the system
        /// permission dialog and the user's answer decides the grant.
        /// </summary>
        public static void RequestUserPermission(string permission) => requested.Add(permission);
    }
}
