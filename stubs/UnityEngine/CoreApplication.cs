// Stand-in for Unity's Time, Application, SystemLanguage, PlayerPrefs, Resources, TextAsset, Debug, JsonUtility (not Unity's code).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, unscaledD;
        internal static float deltaTimeField;
        internal static bool inFixed;
        public static float deltaTime => inFixed ? fixedDeltaTime : deltaTimeField;
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time => (float)timeD;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void ResetState()
        {
            timeD = unscaledD = 0; deltaTimeField = 0; unscaledDeltaTime = 0; inFixed = false;
            fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0;
        }
    }

    public enum SystemLanguage { English, Russian, Turkish, Unknown }

    public static class Application
    {
        static string dataPath;
        public static event Action quitting;
        public static string absoluteURL => "";
        /// <summary>
        /// Unity's persistentDataPath is read-only, but this one can be set, and each read creates
        /// the folder if it is missing.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(dataPath))
                {
                    var b = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    dataPath = Path.Combine(string.IsNullOrEmpty(b) ? Path.GetTempPath() : b, "Dacha");
                }
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set => dataPath = value;
        }
        /// <summary>
        /// Only Russian, English and Turkish cultures are recognised here, and any other gives
        /// Unknown, while Unity's SystemLanguage names many more languages.
        /// </summary>
        public static SystemLanguage systemLanguage => CultureInfo.CurrentCulture.TwoLetterISOLanguageName switch
        {
            "ru" => SystemLanguage.Russian,
            "en" => SystemLanguage.English,
            "tr" => SystemLanguage.Turkish,
            _ => SystemLanguage.Unknown,
        };
        /// <summary>
        /// This only raises quitting and the process keeps running, whereas Unity's Quit closes a
        /// built player.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
        internal static void ResetState() { dataPath = null; quitting = null; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static string loadedFrom;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Data
        {
            get
            {
                var f = FilePath;
                if (data != null && loadedFrom == f) return data;
                loadedFrom = f;
                try { data = File.Exists(f) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(f)) : null; }
                catch (JsonException) { data = null; }
                return data ??= new Dictionary<string, object>();
            }
        }
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        /// <summary>
        /// Each set writes the whole JSON file at once, whereas Unity keeps prefs in a platform
        /// store and writes them on Save or at quit.
        /// </summary>
        public static void SetString(string key, string value) { Data[key] = value; Save(); }
        public static void DeleteAll() { Data.Clear(); Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
        internal static void ResetState() { data = null; loadedFrom = null; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public byte[] bytes => data;
        public string text => new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd();
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            // Only files under the program's Resources folder are loaded, always as TextAsset, and
            // a T that TextAsset cannot be assigned to gives null, while Unity loads any asset
            // type.
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(path);
            var file = Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
            return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = name } as T;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.Out.WriteLine("[Warning] " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Out.WriteLine("[Error] " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => LogError(exception);
        public static void LogException(Exception exception, Object context) => LogError(exception);
        // The stand-in has no renderer: debug lines are not drawn.
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
    }

    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                var list = new List<MemberInfo>();
                for (var b = t; b != null && b != typeof(object); b = b.BaseType)
                    list.InsertRange(0, b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))));
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo m, MemberSerialization ms)
            {
                var p = base.CreateProperty(m, ms);
                p.Readable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings settings = new() { ContractResolver = new FieldsOnly(), ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
        public static string ToJson(object obj, bool prettyPrint = false) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
    }
}
