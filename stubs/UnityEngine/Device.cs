// Stand-in for Unity's engine (not Unity itself): application and device facts, screen, logging,
// PlayerPrefs, JsonUtility, Random, Mathf, textures and the Android bridge, as far as GPCKit and
// the example use them. Device facts come from environment settings (README), each defaulting to
// this machine. Left out: image decoding (a texture keeps the bytes and a PNG's size), every other
// platform API, and a Java VM (AndroidJavaObject answers null).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android, LinuxPlayer }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    internal static class Settings
    {
        internal static string Get(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }

    public static class Application
    {
        public static RuntimePlatform platform
        {
            get { return Enum.Parse<RuntimePlatform>(Settings.Get("UNITY_PLATFORM", "LinuxPlayer")); }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Settings.Get("UNITY_PERSISTENT_DATA_PATH",
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "GPCKit"));
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentCulture;
                string language = culture.Equals(CultureInfo.InvariantCulture) ? "" : new CultureInfo(culture.TwoLetterISOLanguageName).EnglishName;
                return Enum.TryParse(language, out SystemLanguage result) ? result : SystemLanguage.Unknown;
            }
        }

        public static NetworkReachability internetReachability
        {
            get { return Enum.Parse<NetworkReachability>(Settings.Get("UNITY_INTERNET", "ReachableViaLocalAreaNetwork")); }
        }

        // No browser here: the URL is printed.
        public static void OpenURL(string url)
        {
            Console.WriteLine("[OpenURL] " + url);
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
                return Settings.Get("UNITY_DEVICE_ID", machineId.Length > 0 ? machineId : "n/a");
            }
        }

        public static string deviceModel
        {
            get { return Settings.Get("UNITY_DEVICE_MODEL", Environment.MachineName); }
        }
    }

    public static class Screen
    {
        private static int[] size;

        private static int[] Size
        {
            get
            {
                if (size == null)
                {
                    string[] parts = Settings.Get("UNITY_SCREEN", "1920x1080").Split('x');
                    size = new[] { int.Parse(parts[0]), int.Parse(parts[1]) };
                }
                return size;
            }
        }

        public static int width { get { return Size[0]; } }

        public static int height { get { return Size[1]; } }

        public static float dpi { get { return float.Parse(Settings.Get("UNITY_DPI", "96"), CultureInfo.InvariantCulture); } }

        public static ScreenOrientation orientation
        {
            get { return width > height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait; }
        }

        // Like a rotation, sends OnRectTransformDimensionsChange to the components of every object with a RectTransform.
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The fullscreen argument is ignored here. The new size also holds at once, while
            // Unity applies a resolution switch only when the current frame has finished.
            size = new[] { width, height };
            foreach (RectTransform rect in Object.FindObjectsOfType<RectTransform>())
            {
                foreach (Component component in rect.gameObject.components.ToArray())
                {
                    component.SendMessage("OnRectTransformDimensionsChange");
                }
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("[Warning] " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("[Error] " + message);
        }
    }

    // Kept in PlayerPrefs.json under Application.persistentDataPath; read again when that path changes.
    public static class PlayerPrefs
    {
        private static string loadedFrom;
        private static Dictionary<string, string> values;

        private static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (loadedFrom != File)
                {
                    loadedFrom = File;
                    values = System.IO.File.Exists(File)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(File))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static string GetString(string key)
        {
            return Values.TryGetValue(key, out string value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void Save()
        {
            System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(Values));
        }
    }

    // Public fields through Newtonsoft.Json; a field absent from the JSON keeps its default.
    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft also reads and writes public properties and accepts a top-level array or
        /// dictionary, while Unity's JsonUtility handles serializable fields only and rejects a
        /// top-level array.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive)
        {
            // System.Random.Next throws when minInclusive is greater than maxExclusive, while
            // Unity's Random.Range does not throw for reversed bounds.
            return random.Next(minInclusive, maxExclusive);
        }
    }

    public static class Mathf
    {
        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }

        public static float Sqrt(float f)
        {
            return MathF.Sqrt(f);
        }

        public static float Pow(float f, float p)
        {
            return MathF.Pow(f, p);
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        internal byte[] bytes;

        // Keeps the bytes and reads a PNG's size from its header; answers false for anything else.
        public bool LoadImage(byte[] data)
        {
            bytes = data;
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    // No Java VM here: calls answer the type's default (null for a string).
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return default(T);
        }
    }
}
