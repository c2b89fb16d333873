// Stand-in for the Unity engine (UnityEngine): Debug, Time, Application, PlayerPrefs, Resources, Screen, input, GUI.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild { get; set; } = true;
        public static void Log(object message) { EngineHost.AddLog("[Log] ", message); }
        /// <summary>
        /// The context object is dropped. Unity uses it only to link the console entry to that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { EngineHost.AddLog("[Warning] ", message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { EngineHost.AddLog("[Error] ", message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { EngineHost.AddLog("[Error] ", exception); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown
    }

    // Set by the host; Quit() only raises a flag that the host's run loop reads.
    public static class Application
    {
        static readonly string baseDir = Path.Combine(Path.GetTempPath(), "unity-standin");
        public static string dataPath { get; set; } = Path.Combine(baseDir, "Data");
        public static string streamingAssetsPath { get; set; } = Path.Combine(baseDir, "Data", "StreamingAssets");
        static string persistent = Path.Combine(baseDir, "persistent");
        // As in Unity, the folder exists once the game asks for it.
        public static string persistentDataPath { get { Directory.CreateDirectory(persistent); return persistent; } set { persistent = value; } }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor { get; set; }
        public static bool isPlaying { get; set; } = true;
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.example.game";
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() { EngineHost.QuitRequested = true; }
        /// <summary>
        /// The URL is only logged and never opened, while Unity hands it to the system's default
        /// handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
    }

    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static T Get<T>(string key, T def) { lock (values) return values.TryGetValue(key, out var v) && v is T t ? t : def; }
        static void Set(string key, object v) { lock (values) values[key] = v; }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void DeleteAll() { lock (values) values.Clear(); }
        /// <summary>
        /// Save does nothing: the values live only in this process's memory and are gone when it
        /// exits, while Unity's Save writes them to disk.
        /// </summary>
        public static void Save() { }
    }

    // Text resources only: <Root>/<path>.txt|.bytes|.json|.lua, read into a TextAsset.
    public static class Resources
    {
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly string[] exts = { ".txt", ".bytes", ".json", ".lua" };

        // MoonSharp looks for its scripts here when it sees an assembly named UnityEngine.
        public static Object[] LoadAll(string path, Type type) { return new Object[0]; }

        public static Object Load(string path)
        {
            foreach (var ext in exts)
            {
                var file = Path.Combine(Root, path + ext);
                if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
        public static Object Load(string path, Type type) { var o = Load(path); return type.IsInstanceOfType(o) ? o : null; }
        /// <summary>
        /// The returned operation has no completion test, so isDone is true at once and nothing is
        /// unloaded. In Unity this work is asynchronous.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1334;
        public static int height { get; set; } = 750;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = "standin-device-0001";
        public static string deviceModel { get; set; } = "Stand-in Device";
    }

    public static class LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table, not from the project's layer settings as in
        /// Unity.
        /// </summary>
        static readonly Dictionary<int, string> names = new Dictionary<int, string>
        {
            { 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" }, { 5, "UI" }, { 8, "Forward" }, { 9, "Battle" }
        };
        public static int NameToLayer(string layerName)
        {
            foreach (var kv in names) if (kv.Value == layerName) return kv.Key;
            return -1;
        }
        public static string LayerToName(int layer) { return names.TryGetValue(layer, out var n) ? n : ""; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, Menu = 319, Mouse0 = 323, Mouse1, Mouse2
    }

    // A key the host queued is down during the next frame.
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return EngineHost.frameKeys.Contains(key); }
        /// <summary>
        /// Held keys are not modelled, so GetKey is true only in the frame after the host queues
        /// the key. In Unity it stays true for every frame the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return GetKeyDown(key); }
    }

    public class GUIStyleState { public Color textColor = Color.black; }
    public class GUIStyle
    {
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }
    public sealed class GUILayoutOption { }

    // Immediate-mode GUI: labels are recorded for EngineHost.Screen(); a button is true once for a click the host queued on its label.
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Position and style are ignored. A queued click goes to the first button drawn with that
        /// label in the frame, whereas Unity tests the mouse against the rect.
        /// </summary>
        public static bool Button(Rect position, string text) { return EngineHost.GuiButton(text); }
        public static bool Button(Rect position, string text, GUIStyle style) { return EngineHost.GuiButton(text); }
        public static void Label(Rect position, string text) { EngineHost.GuiLabel(text); }
        public static void Label(Rect position, string text, GUIStyle style) { EngineHost.GuiLabel(text); }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { EngineHost.GuiLabel(text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { EngineHost.GuiLabel(text); }
        public static bool Button(string text, params GUILayoutOption[] options) { return EngineHost.GuiButton(text); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return EngineHost.GuiButton(text); }
    }
}
