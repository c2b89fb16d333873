// Stand-in for the Unity engine (UnityEngine): EngineHost, the player loop a host or test drives in Unity's place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal static Stopwatch clock = Stopwatch.StartNew();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<string> log = new List<string>();
        static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> frameKeys = new HashSet<KeyCode>();
        static readonly List<string> pendingClicks = new List<string>(), frameClicks = new List<string>();
        static List<string> guiLines = new List<string>(), shownGui = new List<string>();
        static bool quitHandled;

        /// <summary>Set by Application.Quit(); Run and RunUntil stop when it is set.</summary>
        public static bool QuitRequested { get; set; }
        /// <summary>Seconds a frame takes in Run / RunUntil (30 fps).</summary>
        public static float FrameTime { get; set; } = 1f / 30f;
        /// <summary>Whether log lines are also written to the console.</summary>
        public static bool EchoLog { get; set; } = true;
        /// <summary>Every log line so far; errors start with "[Error] ", warnings with "[Warning] ", the rest with "[Log] ".</summary>
        public static IReadOnlyList<string> Log { get { lock (log) return log.ToArray(); } }

        /// <summary>Clears the scene, pending destroys, coroutines, PlayerPrefs, log, queued input, device record, bundles and clock.</summary>
        public static void Reset()
        {
            lock (objects)
            {
                foreach (var g in objects)
                {
                    foreach (var c in g.components) { c.destroyed = true; if (c is MonoBehaviour mb) mb.live = false; }
                    g.destroyed = true;
                }
                objects.Clear();
            }
            destroys.Clear();
            routines.Clear();
            PlayerPrefs.DeleteAll();
            lock (log) log.Clear();
            pendingKeys.Clear(); frameKeys.Clear(); pendingClicks.Clear(); frameClicks.Clear();
            guiLines = new List<string>(); shownGui = new List<string>();
            AndroidJavaObject.ClearCalls();
            AssetBundle.UnloadAll();
            QuitRequested = quitHandled = false;
            clock = Stopwatch.StartNew();
            Time.time = Time.deltaTime = 0;
            Time.frameCount = 0;
        }

        /// <summary>One frame: Start, Update, coroutines, LateUpdate, OnGUI, then end of frame (WaitForEndOfFrame, destroys).</summary>
        public static void Step()
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            Time.deltaTime = Math.Min(now - Time.time, 1f / 3f);
            Time.time = now;
            Time.frameCount++;
            frameKeys.Clear(); frameKeys.UnionWith(pendingKeys); pendingKeys.Clear();
            frameClicks.Clear(); frameClicks.AddRange(pendingClicks); pendingClicks.Clear();

            var live = Live();
            foreach (var mb in live)
                if (mb.live && !mb.started) { mb.started = true; Call(mb, "Start"); }
            foreach (var mb in live) if (mb.live && mb.started) Call(mb, "Update");
            TickRoutines(false);
            foreach (var mb in live) if (mb.live && mb.started) Call(mb, "LateUpdate");
            guiLines = new List<string>();
            foreach (var mb in Live()) if (mb.live) Call(mb, "OnGUI");
            shownGui = guiLines;
            frameClicks.Clear();
            TickRoutines(true);
            foreach (var d in destroys.ToArray())
                if (d.Value <= Time.time) { destroys.Remove(d); DestroyNow(d.Key); }
        }

        /// <summary>Steps frames in real time until the time is up or Application.Quit was called.</summary>
        public static void Run(float seconds) { RunUntil(() => false, seconds); }

        /// <summary>Steps frames in real time until the condition holds (true) or the timeout or a quit comes (false).</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (QuitRequested) { HandleQuit(); return condition(); }
                if (sw.Elapsed.TotalSeconds >= timeoutSeconds) return false;
                var start = sw.Elapsed.TotalSeconds;
                Step();
                var left = FrameTime - (sw.Elapsed.TotalSeconds - start);
                if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
            }
            return true;
        }

        static void HandleQuit()
        {
            if (quitHandled) return;
            quitHandled = true;
            foreach (var mb in Live()) Call(mb, "OnApplicationQuit");
        }

        /// <summary>Queues a click on the GUI.Button with this label; it is seen in the next frame's OnGUI.</summary>
        public static void QueueClick(string label) { pendingClicks.Add(label); }
        /// <summary>Queues a key press; Input.GetKeyDown sees it during the next frame.</summary>
        public static void QueueKey(KeyCode key) { pendingKeys.Add(key); }

        /// <summary>Calls OnApplicationPause(paused) on every live behaviour.</summary>
        public static void Pause(bool paused)
        {
            foreach (var mb in Live()) Call(mb, "OnApplicationPause", paused);
        }

        /// <summary>Sends a pointer event to the object's enabled components that handle it and to its EventTrigger entries.</summary>
        public static void SendPointer(GameObject target, EventTriggerType type)
        {
            if (target == null || !target.activeInHierarchy) return;
            var data = new PointerEventData(EventSystem.current) { pointerEnter = target, pointerPress = target };
            foreach (var c in target.components.ToArray())
            {
                if (c.destroyed || c is Behaviour b && !b.isActiveAndEnabled) continue;
                try
                {
                    if (c is EventTrigger et) et.Execute(type, data);
                    else if (type == EventTriggerType.PointerEnter && c is IPointerEnterHandler h0) h0.OnPointerEnter(data);
                    else if (type == EventTriggerType.PointerExit && c is IPointerExitHandler h1) h1.OnPointerExit(data);
                    else if (type == EventTriggerType.PointerDown && c is IPointerDownHandler h2) h2.OnPointerDown(data);
                    else if (type == EventTriggerType.PointerUp && c is IPointerUpHandler h3) h3.OnPointerUp(data);
                    else if (type == EventTriggerType.PointerClick && c is IPointerClickHandler h4) h4.OnPointerClick(data);
                }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>What is on screen: each active scene object by path with the text it shows, then the GUI labels of the last frame.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (var g in Objects())
                if (g.transform.parentT == null) Describe(g, "", sb);
            foreach (var line in shownGui) sb.Append("GUI: ").Append(line).Append('\n');
            return sb.ToString();
        }
        static void Describe(GameObject g, string prefix, StringBuilder sb)
        {
            if (!g.activeSelf) return;
            string path = prefix + g.name;
            sb.Append(path);
            foreach (var t in g.GetComponents<UI.Text>())
                if (t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)) sb.Append(" \"").Append(t.text).Append('"');
            sb.Append('\n');
            foreach (var c in g.transform.children.ToArray()) Describe(c.go, path + "/", sb);
        }

        // ---- engine internals ----

        internal static void AddLog(string kind, object message)
        {
            string line = kind + (message == null ? "Null" : message.ToString());
            lock (log) log.Add(line);
            if (EchoLog) Console.WriteLine(line);
        }

        internal static string DecodeText(byte[] data)
        {
            if (data == null) return "";
            int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(data, skip, data.Length - skip);
        }

        internal static void Register(GameObject g) { g.inScene = true; lock (objects) objects.Add(g); }
        internal static GameObject[] Objects() { lock (objects) return objects.ToArray(); }

        static List<MonoBehaviour> Live()
        {
            var list = new List<MonoBehaviour>();
            foreach (var g in Objects())
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour mb && mb.live) list.Add(mb);
            return list;
        }

        internal static bool GuiButton(string label)
        {
            guiLines.Add("[" + label + "]");
            return frameClicks.Remove(label);
        }
        internal static void GuiLabel(string text) { guiLines.Add(text); }

        // Brings a component's life cycle in line with its object's state: Awake, OnEnable, OnDisable.
        internal static void Refresh(Component c)
        {
            var g = c.go;
            Func<bool> active = () => g != null && g.inScene && !g.destroyed && !c.destroyed && g.activeInHierarchy;
            if (!(c is MonoBehaviour mb)) { c.OnActiveChanged(active()); return; }
            if (active() && !mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            bool should = active() && mb.enabled;
            if (should && !mb.live) { mb.live = true; Call(mb, "OnEnable"); }
            else if (!should && mb.live) { mb.live = false; Call(mb, "OnDisable"); }
        }

        internal static void RefreshTree(GameObject g)
        {
            if (g == null) return;
            foreach (var c in g.components.ToArray()) Refresh(c);
            foreach (var child in g.transform.children.ToArray()) RefreshTree(child.go);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (!ReferenceEquals(obj, null)) destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            if (obj is GameObject g)
            {
                foreach (var c in g.components.ToArray()) Kill(c);
                foreach (var child in g.transform.children.ToArray()) DestroyNow(child.go);
                var p = g.transform.parentT;
                if (p != null) p.children.Remove(g.transform);
                g.transform.parentT = null;
                g.transform.destroyed = g.destroyed = true;
                lock (objects) objects.Remove(g);
            }
            else if (obj is Component c) { Kill(c); c.go?.components.Remove(c); }
            else obj.destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c is Transform) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.live) { mb.live = false; Call(mb, "OnDisable"); }
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        // Finds a method by name and parameter count on the type or its bases, private ones too.
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            string key = type.FullName + ":" + name + ":" + argCount;
            lock (methods)
            {
                if (methods.TryGetValue(key, out var found)) return found;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (m.Name == name && m.GetParameters().Length == argCount && !m.ContainsGenericParameters) { found = m; break; }
                return methods[key] = found;
            }
        }

        static void Call(MonoBehaviour mb, string name, params object[] args)
        {
            var m = FindMethod(mb.GetType(), name, args.Length);
            if (m != null) Invoke(mb, m, args.Length > 0 ? args : null);
        }

        // Invokes a callback; an exception is logged and the frame goes on. An IEnumerator result runs as a coroutine.
        internal static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                if (m.Invoke(mb, args) is IEnumerator routine && mb.live) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
