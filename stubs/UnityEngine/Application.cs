// Stand-in for the game engine (not the engine itself): the device, the log, saved preferences,
// JSON, time and maths helpers that the scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

    public enum LogType { Error, Log }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>The device's network; the example and the tests set it.</summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string version = "1.0.0";
        private static string s_persistentDataPath = Path.Combine(Path.GetTempPath(), "game-data");

        /// <summary>The device's data folder, which always exists; the example and the tests choose it.</summary>
        public static string persistentDataPath
        {
            // Each read creates the folder if it is missing, and the path can be set here; in
            // Unity this property is read-only and set by the engine.
            get { return Directory.CreateDirectory(s_persistentDataPath).FullName; }
            set { s_persistentDataPath = value; }
        }

        /// <summary>No browser here: prints the link.</summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

        internal static void Report(string message, LogType type)
        {
            Console.WriteLine(message);
            logMessageReceived?.Invoke(message, string.Empty, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Application.Report(message?.ToString(), LogType.Log); }
        public static void LogError(object message) { Application.Report("ERROR " + message, LogType.Error); }
    }

    /// <summary>Strings kept in a file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private static string s_file;
        private static Dictionary<string, string> s_values;

        private static Dictionary<string, string> Values()
        {
            string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
            if (file != s_file)
            {
                s_file = file;
                s_values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
            }
            return s_values;
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values().TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values()[key] = value;
            // Every set rewrites the whole file at once, while Unity keeps changes in memory until
            // PlayerPrefs.Save or quitting.
            File.WriteAllText(s_file, JsonConvert.SerializeObject(s_values));
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Uses Newtonsoft, which also handles public properties, while Unity's JsonUtility
        /// serializes only public or [SerializeField] fields.
        /// </summary>
        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj); }
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }
        public static void FromJsonOverwrite(string json, object obj) { JsonConvert.PopulateObject(json, obj); }
    }

    public static class WWW
    {
        /// <summary>Form encoding: a space becomes '+'.</summary>
        public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
    }

    public static class Random
    {
        private static readonly System.Random s_random = new System.Random();

        /// <summary>The max is excluded.</summary>
        public static int Range(int min, int max) { return max <= min ? min : s_random.Next(min, max); }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) { return Math.Max(min, Math.Min(max, value)); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1;
    }
}
