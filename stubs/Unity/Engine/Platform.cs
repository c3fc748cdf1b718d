// Stand-in for part of the Unity engine: Debug, Application, Input, Screen, PlayerPrefs and Random.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        private static readonly object consoleLock = new object();

        public static bool isDebugBuild
        {
            // Always true here, even outside a development build, where Unity gives false in a
            // release player.
            get { return true; }
        }

        private static void Write(string prefix, object message)
        {
            lock (consoleLock)
            {
                Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
                Console.Out.Flush();
            }
        }

        public static void Log(object message) { Write("", message); }
        /// <summary>
        /// The context object is ignored, as in every overload here that takes one; Unity uses it
        /// to select that object when the message is clicked in the Editor console.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write("Assertion failed", "");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write("Assertion failed: ", message);
            }
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        Arabic = 1,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Portuguese = 28,
        Spanish = 34,
        Unknown = 42
    }

    public static class Application
    {
        internal static bool quitRequested;
        private static bool quitMessagesSent;

        /// <summary>
        /// Starts at 60, where Unity starts at -1, the platform's default rate.
        /// </summary>
        public static int targetFrameRate = 60;
        public static bool runInBackground;

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isMobilePlatform
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            // Always Android here, and isMobilePlatform always true, where Unity reports the
            // platform the player actually runs on.
            get { return RuntimePlatform.Android; }
        }

        public static string version
        {
            // From here through internetReachability the values are fixed, where Unity takes them
            // from the project's player settings and the device.
            get { return "1.0"; }
        }

        public static string identifier
        {
            get { return "com.standin.game"; }
        }

        public static string productName
        {
            get { return "Game"; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return SystemLanguage.English; }
        }

        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        // Folders in the working directory, made on first use.
        public static string persistentDataPath
        {
            get { return Folder("PersistentData"); }
        }

        public static string temporaryCachePath
        {
            get { return Folder("Cache"); }
        }

        public static string dataPath
        {
            get { return Path.Combine(Directory.GetCurrentDirectory(), "Data"); }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(dataPath, "StreamingAssets"); }
        }

        private static string Folder(string name)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Asks the loop to stop (EngineLoop.Run returns) and sends OnApplicationQuit to live components.</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitRequested = true;
            SendQuitMessages();
        }

        public static void Quit(int exitCode)
        {
            // The exit code is ignored; in a Unity desktop player it becomes the exit code of the
            // process.
            Quit();
        }

        internal static void SendQuitMessages()
        {
            if (quitMessagesSent)
            {
                return;
            }
            quitMessagesSent = true;
            EngineLoop.SendToAll("OnApplicationQuit");
        }

        internal static void ResetState()
        {
            quitRequested = false;
            quitMessagesSent = false;
        }

        public static void OpenURL(string url)
        {
            // Only logs the URL, where Unity opens it with the device's browser or handler.
            Debug.Log("Application.OpenURL: " + url);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Mouse0 = 323,
        Mouse1 = 324
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
        public int tapCount;
    }

    public static class Input
    {
        private static HashSet<KeyCode> pressedNext = new HashSet<KeyCode>();
        private static HashSet<KeyCode> pressedNow = new HashSet<KeyCode>();

        public static bool multiTouchEnabled = true;
        public static Vector3 mousePosition;

        public static int touchCount
        {
            // No touches here: the count is always 0 and GetTouch throws for any index, where
            // Unity reports the fingers on the screen.
            get { return 0; }
        }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        /// <summary>
        /// Stand-in only: the key is pressed and released during the next frame (the current one when
        /// called from EngineLoop.BeforeFrame), so GetKeyDown, GetKey and GetKeyUp answer true in that frame only.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            pressedNext.Add(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return pressedNow.Contains(key);
        }

        public static bool GetKey(KeyCode key)
        {
            return pressedNow.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return pressedNow.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            // The mouse buttons always answer false here, and mousePosition changes only when code
            // sets it, where Unity reads the real mouse.
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }

        public static bool anyKeyDown
        {
            get { return pressedNow.Count > 0; }
        }

        internal static void NewFrame()
        {
            HashSet<KeyCode> t = pressedNow;
            pressedNow = pressedNext;
            pressedNext = t;
            pressedNext.Clear();
        }

        internal static void Reset()
        {
            pressedNow.Clear();
            pressedNext.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class Screen
    {
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        /// <summary>
        /// Setting orientation here only stores the value, where on a device Unity rotates the
        /// screen to it.
        /// </summary>
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;

        public static int width
        {
            // The screen is fixed at 1080 by 1920 at 420 dpi, with a safe area that covers all of
            // it, where Unity reports the device's display.
            get { return 1080; }
        }

        public static int height
        {
            get { return 1920; }
        }

        public static float dpi
        {
            get { return 420f; }
        }

        public static Rect safeArea
        {
            get { return new Rect(0f, 0f, width, height); }
        }
    }

    // Kept in "PlayerPrefs.json" in the working directory: read on first use, written on every change.
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        private const string FileName = "PlayerPrefs.json";
        private static readonly object storeLock = new object();
        private static Store store;

        private static Store Data
        {
            get
            {
                if (store == null)
                {
                    store = new Store();
                    string path = Path.Combine(Directory.GetCurrentDirectory(), FileName);
                    if (File.Exists(path))
                    {
                        try
                        {
                            store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store();
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
                            store = new Store();
                        }
                    }
                }
                return store;
            }
        }

        private static void Remove(string key)
        {
            Data.ints.Remove(key);
            Data.floats.Remove(key);
            Data.strings.Remove(key);
        }

        public static bool HasKey(string key)
        {
            lock (storeLock)
            {
                return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
            }
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (storeLock)
            {
                int v;
                return Data.ints.TryGetValue(key, out v) ? v : defaultValue;
            }
        }

        public static void SetInt(string key, int value)
        {
            lock (storeLock)
            {
                Remove(key);
                Data.ints[key] = value;
                Write();
            }
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (storeLock)
            {
                float v;
                return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
            }
        }

        public static void SetFloat(string key, float value)
        {
            lock (storeLock)
            {
                Remove(key);
                Data.floats[key] = value;
                Write();
            }
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (storeLock)
            {
                string v;
                return Data.strings.TryGetValue(key, out v) ? v : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (storeLock)
            {
                Remove(key);
                Data.strings[key] = value ?? "";
                Write();
            }
        }

        public static void DeleteKey(string key)
        {
            lock (storeLock)
            {
                Remove(key);
                Write();
            }
        }

        public static void DeleteAll()
        {
            lock (storeLock)
            {
                store = new Store();
                Write();
            }
        }

        public static void Save()
        {
            lock (storeLock)
            {
                Write();
            }
        }

        private static void Write()
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), FileName);
            try
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(Data, Formatting.Indented));
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not write " + path + ": " + e.Message);
            }
        }
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static void InitState(int seed)
        {
            // System.Random is used, so a seed gives a different sequence from the one Unity's
            // generator gives for that seed.
            generator = new System.Random(seed);
        }

        public static float value
        {
            get { return (float)generator.NextDouble(); }
        }

        // Max is exclusive; a max not above min gives min.
        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            return generator.Next(min, max);
        }

        // Both ends are inclusive.
        public static float Range(float min, float max)
        {
            return min + (float)generator.NextDouble() * (max - min);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = generator.NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(generator.NextDouble());
                return new Vector2((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)));
            }
        }
    }
}
