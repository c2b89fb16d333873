// Host example: plays Unity's part for the project's scenes (stand-in for the Unity player).
// It sets Application's paths and platform, builds the objects a scene's code looks up by tag and
// name, adds the scene's component, queues clicks, keys and device messages, runs frames in real
// time and prints what is on screen at the end. Optionally starts the game-server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LuaFramework;

public static class Host
{
    class Timed { public float at; public Action act; }

    public static int Main(string[] args)
    {
        Dictionary<string, string> opt = new Dictionary<string, string>();
        List<Timed> timed = new List<Timed>();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string key = args[i].TrimStart('-'), value = args[i + 1];
            string[] at = value.Split('@');
            float when = at.Length > 1 ? float.Parse(at[1]) : 1f;
            switch (key)
            {
                case "click": timed.Add(new Timed { at = when, act = () => Click(at[0]) }); break;
                case "key": timed.Add(new Timed { at = when, act = () => EngineHost.QueueKey((KeyCode)Enum.Parse(typeof(KeyCode), at[0])) }); break;
                case "pause": timed.Add(new Timed { at = when, act = () => EngineHost.Pause(bool.Parse(at[0])) }); break;
                case "send":
                    // OBJECT.METHOD=ARG: a message from the device to a GameObject
                    string[] kv = at[0].Split(new[] { '=' }, 2);
                    int dot = kv[0].IndexOf('.');
                    timed.Add(new Timed { at = when, act = () => GameObject.Find(kv[0].Substring(0, dot)).SendMessage(kv[0].Substring(dot + 1), kv.Length > 1 ? kv[1] : null) });
                    break;
                default: opt[key] = value; break;
            }
        }
        string Get(string k, string d) { string v; return opt.TryGetValue(k, out v) ? v : d; }

        string baseDir = AppContext.BaseDirectory;
        Application.dataPath = baseDir.TrimEnd('/');
        Application.streamingAssetsPath = Path.GetFullPath(Get("package", "run/package"));
        Application.persistentDataPath = Path.GetFullPath(Get("data", "run/data"));
        Resources.Root = Path.GetFullPath(Get("resources", Path.Combine(baseDir, "Resources")));
        Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), Get("platform", "LinuxPlayer"));
        Application.version = Get("version", "1.0.0");
        Application.identifier = "com.zworld.game";
        Application.isEditor = Get("editor", "false") == "true";
        if (opt.ContainsKey("meta"))
        {
            // the manifest's meta-data: "key=value;key=value"
            AndroidJavaObject.MetaData = new Dictionary<string, string>();
            foreach (string pair in opt["meta"].Split(';'))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                AndroidJavaObject.MetaData[kv[0]] = kv.Length > 1 ? kv[1] : "";
            }
        }
        string net = Get("network", "wifi");
        Application.internetReachability = net == "none" ? NetworkReachability.NotReachable
            : net == "carrier" ? NetworkReachability.ReachableViaCarrierDataNetwork : NetworkReachability.ReachableViaLocalAreaNetwork;

        IDisposable server = null;
        int httpPort = int.Parse(Get("http-port", "8080")), tcpPort = int.Parse(Get("tcp-port", "10081"));
        if (opt.ContainsKey("server"))
        {
            GameServer gs = new GameServer(Path.GetFullPath(opt["server"]), httpPort, tcpPort);
            gs.Start();
            server = gs;
        }

        string scene = Get("scene", "Main");
        BuildScene(scene);
        float start = Time.time;
        float seconds = float.Parse(Get("seconds", "30"));
        timed.Sort((a, b) => a.at.CompareTo(b.at));
        if (scene == "TestSocket")
        {
            EngineHost.Step();
            PointTestSocketHere(httpPort, tcpPort);
        }
        while (!EngineHost.QuitRequested && Time.time - start < seconds)
        {
            while (timed.Count > 0 && Time.time - start >= timed[0].at)
            {
                timed[0].act();
                timed.RemoveAt(0);
            }
            EngineHost.Run(0.1f);
        }
        Console.WriteLine("== Screen ==");
        Console.WriteLine(EngineHost.Screen());
        if (AndroidJavaObject.Calls.Count > 0)
        {
            Console.WriteLine("== Device ==");
            foreach (string line in AndroidJavaObject.Calls) Console.WriteLine(line);
        }
        if (server != null) server.Dispose();
        return 0;
    }

    /// <summary>An object of that name with pointer handlers (a Button too) is pressed, held a moment, released
    /// and clicked, as through the EventSystem; otherwise a GUI button with that label is pressed.</summary>
    public static void Click(string label)
    {
        GameObject go = GameObject.Find(label);
        if (go == null || go.GetComponent<IEventSystemHandler>() == null)
        {
            EngineHost.QueueClick(label);
            return;
        }
        EngineHost.SendPointer(go, EventTriggerType.PointerDown);
        EngineHost.Run(0.2f);
        EngineHost.SendPointer(go, EventTriggerType.PointerUp);
        EngineHost.SendPointer(go, EventTriggerType.PointerClick);
    }

    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>The start scene's objects: the loading screen under the ForwardCamera, the GUI layer.</summary>
    static void BuildCanvas()
    {
        GameObject canvas = Make("Canvas", null, typeof(Canvas), typeof(CanvasScaler));
        CanvasScaler scaler = canvas.GetComponent<CanvasScaler>();
        scaler.referenceResolution = new Vector2(AppConst.GAME_WIDTH, AppConst.GAME_HEIGHT);
        scaler.matchWidthOrHeight = 1;
        Make("GuiCamera", canvas.transform, typeof(Camera)).tag = "GuiCamera";
        Make("mapLayer", canvas.transform);
        GameObject forward = Make("ForwardCamera", Make("ForwardCanvas", null, typeof(Canvas)).transform, typeof(Camera));
        forward.tag = "ForwardCamera";
        Make("EffectLayer", forward.transform);
        Transform load = Make("Load", forward.transform).transform;
        Make("Bg", load, typeof(Image));
        Make("Logo", load, typeof(RectTransform), typeof(Image));
        Make("Slider", load, typeof(Slider));
        Make("Percent", load, typeof(Text));
        Make("Tips", load, typeof(Text));
        Transform tips = Make("SystemTips", forward.transform).transform;
        Make("Text", tips, typeof(Text));
        Make("Yes", tips, typeof(Button));
        Make("No", tips, typeof(Button));
    }

    public static void BuildScene(string scene)
    {
        BuildCanvas();
        switch (scene)
        {
            case "Main": Make("Main", null, typeof(Main)); break;
            case "TestSocket":
                GameObject ts = Make("TestSocket", null, typeof(NetworkManager), typeof(TestSocket));
                TestSocket t = ts.GetComponent<TestSocket>();
                t.button = Make("Button", ts.transform, typeof(Button)).GetComponent<Button>();
                t.dropDown = Make("Dropdown", ts.transform, typeof(Dropdown)).GetComponent<Dropdown>();
                break;
            case "TestUI": Make("TestUI", null, typeof(ResourceManager), typeof(BattleManager), typeof(TestUI)); break;
            case "TestEffect":
                GameObject hero = Make("Hero", null);
                GameObject te = new GameObject("TestEffect");
                te.AddComponent<ResourceManager>();
                te.AddComponent<TestEffect>().hero = hero;
                break;
            default: Make(scene, null, Type.GetType(scene + ", Assembly-CSharp", true)); break;
        }
    }

    /// <summary>TestSocket names fixed addresses: after its Start they point at this machine.</summary>
    public static void PointTestSocketHere(int httpPort, int tcpPort)
    {
        TestSocket t = TestSocket.Instance;
        AppConst.HttpAddress = "http://127.0.0.1:" + httpPort;
        List<string> options = new List<string>();
        for (int i = 0; i < t.socketList.Count; i++)
        {
            string[] parts = t.socketList[i].Split('|');
            t.socketList[i] = "127.0.0.1|" + tcpPort + "|" + parts[2];
            options.Add(parts[2]);
        }
        t.dropDown.ClearOptions();
        t.dropDown.AddOptions(options);
    }
}
