// Stand-in for the engine's runtime services (Application, Time, Screen, SystemInfo, PlayerPrefs,
// Debug, Resources, Random). Values come from the host; PlayerPrefs is a JSON file written by Save().
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        internal static string dataFolder;
        public static string persistentDataPath { get; private set; }
        public static string temporaryCachePath { get; private set; }
        public static string version { get; private set; }
        public static bool runInBackground { get; set; }

        /// <summary>Set by the host: offline makes every remote request fail as the device would.</summary>
        public static bool offline { get; set; }

        public static NetworkReachability internetReachability =>
            offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;

        internal static void Configure(string folder, string appVersion)
        {
            dataFolder = folder;
            persistentDataPath = Directory.CreateDirectory(Path.Combine(folder, "persistent")).FullName;
            temporaryCachePath = Directory.CreateDirectory(Path.Combine(folder, "cache")).FullName;
            version = appVersion;
            offline = false;
        }

        public static void Quit() => Engine.QuitRequested = true;

        /// <summary>
        /// This only prints the URL to standard output and opens nothing, unlike Unity, which hands
        /// the URL to the system.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("Opening URL: " + url);
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        internal static void Reset() => time = deltaTime = 0;

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            time += delta;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080, while Unity reports the real screen or window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; internal set; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values = new Dictionary<string, object>();
        static string FilePath => Path.Combine(Application.dataFolder, "playerprefs.json");

        internal static void Load() =>
            values = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                : new Dictionary<string, object>();

        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);
        public static void SetString(string key, string value) => values[key] = value;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => values[key] = (long)value;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is long l ? (int)l : defaultValue;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_IsDone;
        public bool isDone { get => m_IsDone; internal set => m_IsDone = value; }

        public TaskAwaiter GetAwaiter()
        {
            var source = new TaskCompletionSource<bool>();
            if (isDone) source.SetResult(true);
            else Task.Run(async () => { while (!isDone) await Task.Delay(5); source.SetResult(true); });
            return ((Task)source.Task).GetAwaiter();
        }
    }

    public static class Resources
    {
        /// <summary>Nothing is cached, so there is nothing to unload: the operation is done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
        public static float value => (float)random.NextDouble();
    }
}
