using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using LuaFramework;
using LuaInterface;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One game run per test: fresh statics, scene, folders (package, data, the server's data folder)
/// and, when asked, the game-server stand-in on a free loopback port.
/// </summary>
public sealed class Game : IDisposable
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "zworld-test-" + Guid.NewGuid().ToString("N"));
    public GameServer Server;

    public Game()
    {
        RestoreStatics();
        EngineHost.Reset();
        EngineHost.EchoLog = false;
        Application.dataPath = AppContext.BaseDirectory.TrimEnd('/');
        Application.streamingAssetsPath = Path.Combine(Root, "package");
        Application.persistentDataPath = Path.Combine(Root, "data");
        Application.platform = RuntimePlatform.LinuxPlayer;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Application.version = "1.0.0";
        Application.isEditor = false;
        Resources.Root = Path.Combine(Root, "Resources");
    }

    static Dictionary<FieldInfo, object> initial;

    /// <summary>Puts every static field of the game's code back to its value at start-up (collections copied).</summary>
    static void RestoreStatics()
    {
        if (initial == null)
        {
            initial = new Dictionary<FieldInfo, object>();
            foreach (Type t in typeof(Main).Assembly.GetTypes().Concat(typeof(AppsFlyer).Assembly.GetTypes()))
            {
                if (t.ContainsGenericParameters) continue;
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsLiteral) initial[f] = Copy(f.GetValue(null));
                }
            }
        }
        foreach (KeyValuePair<FieldInfo, object> item in initial)
        {
            if (!item.Key.IsInitOnly) item.Key.SetValue(null, Copy(item.Value));
            else if (item.Key.GetValue(null) is IList list && !(list is Array)) list.Clear();
            else if (item.Key.GetValue(null) is IDictionary dict) dict.Clear();
        }
    }

    static object Copy(object value)
    {
        if (value is Array array) return array.Clone();
        if (value is ICollection && value.GetType().IsGenericType) return Activator.CreateInstance(value.GetType(), value);
        return value;
    }

    /// <summary>Writes a file under Root and returns its full path.</summary>
    public string Write(string path, string text)
    {
        string full = Path.Combine(Root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllText(full, text);
        return full;
    }

    /// <summary>Starts the server stand-in and points the Setting resource at it.</summary>
    public void Serve(string status, int socketType = 3)
    {
        Write("server/status.json", status);
        Server = new GameServer(Path.Combine(Root, "server"), 0, 0);
        Server.Start();
        string host = "http://127.0.0.1:" + Server.HttpPort;
        Write("Resources/Setting.txt", "socketType=" + socketType + "\nip=" + host + "\ncdn=" + host + "/\n");
    }

    /// <summary>files.txt line for a text, as the package and the CDN list it.</summary>
    public static string Entry(string name, string text)
    {
        string md5 = Util.md5(text);
        return name + "|" + md5 + "|" + Encoding.UTF8.GetByteCount(text);
    }

    /// <summary>Writes the files and their files.txt under a folder ("package" or "server/StreamingAssets").</summary>
    public void Files(string folder, params string[] nameAndText)
    {
        StringBuilder list = new StringBuilder();
        for (int i = 0; i < nameAndText.Length; i += 2)
        {
            Write(folder + "/" + nameAndText[i], nameAndText[i + 1]);
            list.Append(Entry(nameAndText[i], nameAndText[i + 1])).Append('\n');
        }
        Write(folder + "/files.txt", list.ToString());
    }

    LuaManager lua;

    /// <summary>Runs a chunk in the game's Lua: the project's LuaManager with Logic/Game, started on the first
    /// call with the managers added so far. The arguments are the chunk's "...".</summary>
    public object[] Lua(string chunk, params object[] args)
    {
        if (lua == null)
        {
            lua = AppFacade.Instance.AddManager<LuaManager>("LuaManager");
            lua.InitStart(null);
            lua.DoFile("Logic/Game");
        }
        return ((LuaFunction)lua.CallFunction("load", chunk)[0]).Call(args);
    }

    public void Start(string scene = "Main")
    {
        Host.BuildScene(scene);
    }

    public bool RunUntil(Func<bool> condition, float seconds = 10)
    {
        return EngineHost.RunUntil(condition, seconds);
    }

    /// <summary>The log so far, a line each (Lua's print included).</summary>
    public string LogText
    {
        get { return string.Join("\n", EngineHost.Log); }
    }

    public bool Logged(string text)
    {
        return EngineHost.Log.Any(l => l.Contains(text));
    }

    /// <summary>Runs until the loading screen's tip or its popup shows the text.</summary>
    public bool Shows(string text, float seconds = 10)
    {
        return RunUntil(() => EngineHost.Screen().Contains(text), seconds);
    }

    public void Dispose()
    {
        if (Server != null) Server.Dispose();
        EngineHost.Reset();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
