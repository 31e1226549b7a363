// Stands in for Unity's small services: Debug, Application, Screen/Display (one plain monitor), PlayerPrefs (a file), JsonUtility, Camera, Physics, Gizmos, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Messages go to standard output, with a text prefix for warnings and errors. Unity sends
        /// them to its Console and player log instead.
        /// </summary>
        public static void Log(object message) => Console.Out.WriteLine(message ?? "Null");
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + (message ?? "Null"));
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + (message ?? "Null"));
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(Host.PersistentDataPath); return Host.PersistentDataPath; }
        }

        /// <summary>
        /// Only a flag is set here and nothing exits. Unity's Quit closes the player.
        /// </summary>
        public static void Quit() => Host.QuitRequested = true;
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, Windowed = 3 }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public struct DisplayInfo
    {
        public string name;
    }

    public class Display
    {
        public static Display[] displays { get; } = { new Display() };
    }

    public static class Screen
    {
        static readonly Resolution monitor = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        /// <summary>
        /// The list is fixed, unlike Unity, which reports the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { (1280, 720), (1600, 900), (1920, 1080) }
            .Select(r => new Resolution { width = r.Item1, height = r.Item2, refreshRate = 60 }).ToArray();
        public static Resolution currentResolution => monitor;
        public static DisplayInfo mainWindowDisplayInfo => new DisplayInfo { name = "Plain Monitor" };
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static FullScreenMode fullScreenMode { get; set; }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        internal static void ResetMonitor() => SetResolution(monitor.width, monitor.height, FullScreenMode.ExclusiveFullScreen);
        static Screen() => ResetMonitor();
    }

    public static class PlayerPrefs
    {
        internal class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        internal static Store cache;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Prefs => cache ??= File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) : new Store();

        /// <summary>
        /// The whole file is rewritten on every Set call. Unity keeps changes in memory until
        /// PlayerPrefs.Save or quit, and stores them in a platform-specific place rather than a
        /// JSON file.
        /// </summary>
        static void Write() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs));

        public static int GetInt(string key, int defaultValue = 0) => Prefs.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Prefs.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs.strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) { Set(key); Prefs.ints[key] = value; Write(); }
        public static void SetFloat(string key, float value) { Set(key); Prefs.floats[key] = value; Write(); }
        public static void SetString(string key, string value) { Set(key); Prefs.strings[key] = value; Write(); }

        static void Set(string key)
        {
            Prefs.ints.Remove(key); Prefs.floats.Remove(key); Prefs.strings.Remove(key);
        }
    }

    public static class JsonUtility
    {
        class UnityFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                            && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(Object).IsAssignableFrom(f.FieldType)));
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new UnityFields(), ObjectCreationHandling = ObjectCreationHandling.Replace };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Cameras are picked by the object name "Main Camera" or "MainCamera". Unity picks the
        /// first enabled camera tagged "MainCamera".
        /// </summary>
        public static Camera main => Engine.objects
            .Where(g => g.activeInHierarchy && (g.name == "Main Camera" || g.name == "MainCamera"))
            .SelectMany(g => g.components).OfType<Camera>().FirstOrDefault(c => c.enabled);
    }

    public class PolygonCollider2D : Behaviour { }

    public static class Physics
    {
        public static bool autoSimulation { get; set; } = true;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// Nothing is drawn. Unity draws the sphere in the Scene view.
        /// </summary>
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;
        /// <summary>
        /// Only the one-type constructor exists here. Unity's attribute also takes two or three
        /// types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
