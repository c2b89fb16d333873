using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using LuaFramework;
using LuaInterface;
using UnityEngine;
using Xunit;

public class AssetTests
{
    /// <summary>
    /// Name and contents pairs written under the data folder. The StreamingAssets entry is the
    /// manifest whose dep lines make bag and effect1 depend on common, and the reference-count
    /// assertions below rely on that.
    /// </summary>
    static readonly string[] Bundles =
    {
        "StreamingAssets", "dep bag.unity3d common.unity3d\ndep effect1.unity3d common.unity3d\n",
        "common.unity3d", "asset Shared\n",
        "bag.unity3d", "asset BagPanel\n  obj Title Text\nasset ShopPanel\n",
        "guanka.unity3d", "asset GuankaPanel\n",
        "effect1.unity3d", "asset Effect1\n  obj Glow ParticleSystem ParticleSystemRenderer\n",
        "uveffect.unity3d", "asset UVEffect\n  obj Quad UVTextureAnimator ParticleSystem ParticleSystemRenderer\n",
    };

    /// <summary>Main's objects without the boot, bundles in DataPath, managers added as StartUp does.</summary>
    static Game Scene()
    {
        Game game = new Game();
        // Steps through the pairs two at a time, so Bundles must keep an even length or Bundles[i
        // + 1] runs out of range.
        for (int i = 0; i < Bundles.Length; i += 2) game.Write("data/zworld/" + Bundles[i], Bundles[i + 1]);
        game.Start();
        // Main is destroyed as soon as the scene is built so that its boot does not run.
        // ResourceManager is initialized from the StreamingAssets manifest before the loaders that
        // use it are added.
        Object.DestroyImmediate(GameObject.Find("Main"));
        AppFacade facade = AppFacade.Instance;
        facade.AddManager<PanelManager>("PanelManager");
        facade.AddManager<EffectManager>("EffectManager");
        facade.AddManager<ResourceManager>("ResourceManager").Initialize("StreamingAssets", null);
        facade.AddManager<NewLoadManager>("NewLoadManager");
        facade.AddManager<LoadManager>("LoadManager");
        // GameManager.Instance is assigned by hand because the skipped boot does not set it here.
        // The single Step then gives the new managers their first frame.
        GameManager.Instance = facade.AddManager<GameManager>("GameManager");
        EngineHost.Step();
        return game;
    }

    /// <summary>
    /// Looks a manager up under its class name, so it finds only managers added under exactly that
    /// name, as Scene does.
    /// </summary>
    static T Get<T>() where T : class { return AppFacade.Instance.GetManager<T>(typeof(T).Name); }
    static ResourceManager Res { get { return Get<ResourceManager>(); } }
    static EffectManager Effects { get { return Get<EffectManager>(); } }
    static NewLoadManager Loads { get { return Get<NewLoadManager>(); } }

    /// <summary>
    /// The default chunk defines a global On that increments count and stores its argument in last.
    /// Tests pass lua.GetFunction("On") as the callback and then poll Count and lua["last"].
    /// </summary>
    static LuaState Lua(string code = "function On(go) count = (count or 0) + 1; last = go end")
    {
        LuaState lua = new LuaState();
        lua.DoString(code);
        return lua;
    }

    /// <summary>
    /// Lua numbers come back as double. Before the first call count is nil, and that case reads as
    /// 0.
    /// </summary>
    static int Count(LuaState lua) { return lua["count"] is double n ? (int)n : 0; }

    [Fact]
    public void LoadPrefabLoadsItsDependencyAndCallsBackOnALaterFrame()
    {
        using Game game = Scene();
        // The assertion right after this call shows the callback has not run during the call
        // itself. RunUntil then steps frames until got is set.
        game.Lua("ResourceManager:LoadPrefab('Effect1', 'Effect1', function(objs) got = objs end)");
        Assert.Null(game.Lua("return got")[0]);
        Assert.True(game.RunUntil(() => game.Lua("return got")[0] != null));
        Assert.Equal("Effect1", Assert.IsType<GameObject>(Assert.Single((Object[])game.Lua("return got")[0])).name);
        // Loading Effect1 also loads its dependency common.unity3d, and each bundle holds one
        // reference. The lookups accept the bundle name with or without .unity3d.
        Assert.Equal(1, Res.GetLoadedAssetBundle("common.unity3d").m_ReferencedCount);
        Assert.Equal(1, Res.GetLoadedAssetBundle("effect1").m_ReferencedCount);
    }

    [Fact]
    public void RenamedBundlesAreReadUnderTheirMd5Names()
    {
        using Game game = Scene();
        // With socketType 301 and extNew "ab", GetRealAssetPath gives each bundle a different file
        // name. Moving both effect1 and its dependency to those names checks that LoadPrefab reads
        // them from there.
        AppConst.socketType = 301;
        AppConst.extNew = "ab";
        foreach (string name in new[] { "effect1.unity3d", "common.unity3d" })
            File.Move(Util.DataPath + name, Util.DataPath + Res.GetRealAssetPath(name));
        Object[] got = null;
        Res.LoadPrefab("effect1", "Effect1", objs => got = objs);
        Assert.True(game.RunUntil(() => got != null));
        Assert.Single(got);
    }

    [Fact]
    public void PanelsMadeForLuaAreClosedAndCleared()
    {
        using Game game = Scene();
        LuaState lua = Lua();
        PanelManager panels = PanelManager.Instance;
        // Bag takes its bundle name from the panel name and goes on the UI layer. Shop comes from
        // bag with the last flag set to true, which places it under BattleManager.ForwardParent.
        // Both callbacks are awaited by waiting for Count to reach 2.
        panels.CreatePanel("Bag", lua.GetFunction("On"));
        panels.CreatePanel("bag", "Shop", lua.GetFunction("On"), true);
        Assert.True(game.RunUntil(() => Count(lua) == 2));

        Transform bag = panels.Parent.Find("BagPanel"), shop = BattleManager.ForwardParent.Find("ShopPanel");
        Assert.Same(shop.gameObject, lua["last"]);
        // The bag panel's children get the UI layer, the panel sits at z 50, and its LuaBehaviour
        // keeps the lower-case bundle name. The two panels from bag hold 2 references between
        // them.
        Assert.Equal(LayerMask.NameToLayer("UI"), bag.Find("Title").gameObject.layer);
        Assert.Equal(new Vector3(0, 0, 50), bag.localPosition);
        Assert.Equal("bag", bag.GetComponent<LuaBehaviour>().abName);
        Assert.Equal(LayerMask.NameToLayer("Forward"), shop.gameObject.layer);
        Assert.Equal(2, Res.GetLoadedAssetBundle("bag").m_ReferencedCount);

        // Closing a panel destroys it on the next frame and gives back exactly one reference,
        // taking bag from 2 to 1.
        panels.ClosePanel("Bag");
        EngineHost.Step();
        Assert.Null(panels.Parent.Find("BagPanel"));
        Assert.Equal(1, Res.GetLoadedAssetBundle("bag").m_ReferencedCount);

        // top-layer panels stay, losing only their LuaBehaviour
        panels.ClearChild();
        // After ClearChild the forward panel's reference is released as well, so bag falls from 1
        // to 0 and unloads.
        EngineHost.Step();
        Assert.Same(shop, BattleManager.ForwardParent.Find("ShopPanel"));
        Assert.Null(shop.GetComponent<LuaBehaviour>());
        Assert.Null(Res.GetLoadedAssetBundle("bag"));
    }

    [Fact]
    public void PanelRules()
    {
        using Game game = Scene();
        LuaState lua = Lua();
        LuaFunction on = lua.GetFunction("On");
        PanelManager panels = PanelManager.Instance;
        Transform ui = panels.Parent;

        // Guanka is locked for 3 s after a request, until a load finishes
        panels.CreatePanel("Guanka", on);
        // This second request comes straight after the first, falls inside the lock and is
        // dropped. That leaves one callback and one GuankaPanel, even after another 0.3 s.
        panels.CreatePanel("Guanka", on);
        Assert.True(game.RunUntil(() => Count(lua) == 1));
        EngineHost.Run(0.3f);
        Assert.Single(ui.Cast<Transform>(), t => t.name == "GuankaPanel");
        panels.ClosePanel("Guanka");
        EngineHost.Step();
        // A new request succeeds here, well under 3 s from the first, because the lock ended when
        // the first load finished.
        panels.CreatePanel("Guanka", on);
        Assert.True(game.RunUntil(() => ui.Find("GuankaPanel") != null));

        // "Panel" is added, the bundle lower-cased; one panel a layer
        panels.CreatePanel("BAG", "Bag", on);
        Assert.True(game.RunUntil(() => ui.Find("BagPanel") != null));
        Assert.Equal("bag", ui.Find("BagPanel").GetComponent<LuaBehaviour>().abName);
        // This asks for BagPanel, already suffixed, on the UI layer where one already exists, so
        // it is dropped. The forward request is made. Count reaches 4: two Guanka panels, BAG and
        // the forward Bag.
        panels.CreatePanel("bag", "BagPanel", on);
        panels.CreatePanel("bag", "Bag", on, true);
        Assert.True(game.RunUntil(() => BattleManager.ForwardParent.Find("BagPanel") != null));
        EngineHost.Run(0.3f);
        Assert.Equal(4, Count(lua));
        Assert.Single(ui.Cast<Transform>(), t => t.name == "BagPanel");

        // fromCache: made at once from the loaded bundle, holding a reference of its own
        panels.CreatePanel("bag", "Shop", on, false, true);
        Assert.Equal(5, Count(lua));
        Assert.Equal(3, Res.GetLoadedAssetBundle("bag").m_ReferencedCount);
        panels.ClosePanel("Shop");
        EngineHost.Step();
        Assert.Equal(2, Res.GetLoadedAssetBundle("bag").m_ReferencedCount);
    }

    [Fact]
    public void ReferenceCountsUnloadAtZeroAndKeepForeverBundles()
    {
        using Game game = Scene();
        int calls = 0;
        Object[] missing = null;
        // Two real prefabs and one missing asset name. The missing one still calls back, with an
        // empty array.
        Res.LoadPrefab("bag", "BagPanel", objs => calls++);
        Res.LoadPrefab("bag", "ShopPanel", objs => calls++);
        Res.LoadPrefab("bag", "Nothing", objs => missing = objs);
        Assert.True(game.RunUntil(() => calls == 2 && missing != null));
        Assert.Empty(missing);
        AssetBundleInfo bag = Res.GetLoadedAssetBundle("bag"), common = Res.GetLoadedAssetBundle("common");
        // The three requests leave 2 references on bag and on common, and common is marked
        // forever.
        Assert.Equal(2, bag.m_ReferencedCount);
        Assert.Equal(2, common.m_ReferencedCount);
        Assert.True(common.m_forever);

        // The first unload takes bag to 1 and keeps it loaded. The second uses upper case, still
        // matches, reaches zero and unloads the bundle, so LoadAsset then returns null. Common
        // drops to 0 but stays loaded.
        Res.UnloadAssetBundle("bag", false);
        Assert.Same(bag, Res.GetLoadedAssetBundle("bag"));
        Res.UnloadAssetBundle("BAG", false);
        Assert.Null(Res.GetLoadedAssetBundle("bag"));
        Assert.Null(bag.m_AssetBundle.LoadAsset("BagPanel"));
        Assert.Same(common, Res.GetLoadedAssetBundle("common"));
        Assert.Equal(0, common.m_ReferencedCount);
    }

    [Fact]
    public void EffectsAreDisposedOrEndWithTheirParticles()
    {
        using Game game = Scene();
        LuaState lua = Lua("function On(gos) made = gos[0] end");
        // Passes the bundle name with an empty asset name. The effect gets the Battle layer and a
        // ResGCBehaviour that carries the lower-case bundle name.
        Effects.CreateEffect("Effect1", "", lua.GetFunction("On"));
        Assert.True(game.RunUntil(() => lua["made"] != null));
        GameObject fx = (GameObject)lua["made"];
        Assert.Equal(LayerMask.NameToLayer("Battle"), fx.transform.Find("Glow").gameObject.layer);
        Assert.Equal("effect1", fx.GetComponent<ResGCBehaviour>().abName);
        // Disposing destroys the effect on the next frame and unloads effect1, while common stays
        // because it is marked forever.
        Effects.DisposeEffect("Effect1", fx);
        EngineHost.Step();
        Assert.True(fx == null);
        Assert.Null(Res.GetLoadedAssetBundle("effect1"));
        Assert.NotNull(Res.GetLoadedAssetBundle("common"));

        // left alone, it ends with its particles and releases the bundle
        lua["made"] = null;
        // Passes the bundle name and the asset name separately. Clearing made first lets RunUntil
        // wait for this new effect.
        Effects.CreateEffect("effect1", "Effect1", lua.GetFunction("On"));
        Assert.True(game.RunUntil(() => lua["made"] != null));
        fx = (GameObject)lua["made"];
        Assert.NotNull(Res.GetLoadedAssetBundle("effect1"));
        // ResetSpeed is called from Lua with the effect as its argument and sets the particle
        // simulation speed. Left alone, the effect then destroys itself within 3 s and releases
        // effect1.
        game.Lua("EffectManager:ResetSpeed(..., 0.5)", fx);
        Assert.Equal(0.5f, fx.GetComponentInChildren<ParticleSystem>().main.simulationSpeed);
        Assert.True(game.RunUntil(() => fx == null, 3));
        Assert.Null(Res.GetLoadedAssetBundle("effect1"));
    }

    [Fact]
    public void UIEffectUnderTheForwardLayerTellsLuaWhenItsRunEnds()
    {
        using Game game = Scene();
        GameObject forward = BattleManager.ForwardParent.gameObject;
        forward.layer = LayerMask.NameToLayer("Forward");
        // The layer and the canvas height are set before the effect is made. The quad is then
        // expected to take the Forward layer, sortingOrder 4 and startSize 0.5.
        Util.CanvasHeight = 1500;
        // CreateUIEffect receives ui as its last argument and hands it back to the callback as t.
        // BaseUVControl later calls ui.Ended with t as self, which sets ended only when t is ui.
        game.Lua("ui = {} function ui:Ended() if self == ui then ended = true end end "
            + "EffectManager:CreateUIEffect('UVEffect', ..., function(gos, t) made = gos[0] same = t == ui "
            + "BaseUVControl.New(made:GetComponentInChildren(typeof(UVTextureAnimator)), ui.Ended, t) end, ui)", forward);
        Assert.True(game.RunUntil(() => game.Lua("return made")[0] != null));
        GameObject fx = (GameObject)game.Lua("return made")[0];
        Assert.Equal(true, game.Lua("return same")[0]);
        Assert.Same(forward.transform, fx.transform.parent);
        Transform quad = fx.transform.Find("Quad");
        Assert.Equal(LayerMask.NameToLayer("Forward"), quad.gameObject.layer);
        Assert.Equal(4, quad.GetComponent<ParticleSystemRenderer>().sortingOrder);
        Assert.Equal(0.5f, quad.GetComponent<ParticleSystem>().main.startSize.constant);
        Assert.True(game.RunUntil(() => game.Lua("return ended")[0] != null, 3));
    }

    [Theory]
    [InlineData("asset UVAniHHRDAdd\n", true)]
    [InlineData("asset Other\n", false)]
    public void TestUIAttackAddsTheEffectOrNothingWhenItIsMissing(string bundle, bool added)
    {
        using Game game = new Game();
        // A separate TestUI scene with only the common resources bundle. Clicking attack adds
        // UVAniHHRDAdd only when the bundle holds it, and no error may be logged in either case.
        game.Write("data/zworld/StreamingAssets", "dep effect/commonresources.unity3d\n");
        game.Write("data/zworld/effect/commonresources.unity3d", bundle);
        game.Start("TestUI");
        EngineHost.Step();
        Host.Click("attack");
        // The condition is never true, so this simply runs the host for 0.3 s.
        game.RunUntil(() => false, 0.3f);
        Assert.Equal(added, EngineHost.Screen().Contains("TestUI/UVAniHHRDAdd"));
        Assert.DoesNotContain(EngineHost.Log, l => l.StartsWith("[Error]"));
    }

    [Fact]
    public void LoadManagerSharesUnitsAndCompletesEachTask()
    {
        using Game game = Scene();
        // Bag and effect1 both depend on common, so the first unit of each task is the same
        // object. The unknown bundle still completes. The bag callback reads its prefab from the
        // task's last unit.
        object[] tasks = game.Lua("bag = LoadManager:Load('bag', function() prefab = bag.units[bag.units.Count - 1]:getPrefab('BagPanel').name end) "
            + "LoadManager:Load('nothere', function() missing = true end) "
            + "return bag, LoadManager:Load('effect1', function() done = (done or 0) + 1 end)");
        LoadTask bag = (LoadTask)tasks[0], fx = (LoadTask)tasks[1];
        Assert.Same(bag.units[0], fx.units[0]);
        Assert.True(game.RunUntil(() => game.Lua("return prefab and done and missing")[0] != null));
        Assert.Equal(new object[] { "BagPanel", 1.0 }, game.Lua("return prefab, done"));
        // Once every task has completed, each unit, shared ones included, has released its asset
        // bundle.
        Assert.All(bag.units.Concat(fx.units), u => Assert.Null(u.GetAssetBundle()));
    }

    [Fact]
    public void LuaDownloadsThroughNewLoadManagerFromTheCdn()
    {
        using Game game = Scene();
        game.Serve("{}");
        // The download list repeats a.txt, yet the log shows it fetched only once. Done fires once
        // and progress ends at 1.0.
        game.Files("server/StreamingAssets", "a.txt", "alpha", "ui/b.txt", "beta", "c.txt", "gamma", "d.txt", "delta");
        AppConst.WebUrl = "http://127.0.0.1:" + game.Server.HttpPort + "/";
        LuaState lua = Lua("function Fetch(m) m:Load({'a.txt', 'ui/b.txt', 'a.txt', 'c.txt', 'd.txt'}, function() done = (done or 0) + 1 end, function(p) last = p end) end");
        lua.GetFunction("Fetch").Call(Loads);
        Assert.True(game.RunUntil(() => lua["done"] != null));
        EngineHost.Run(0.3f);

        Assert.Equal(1.0, lua["done"]);
        Assert.Equal(1.0, lua["last"]);
        Assert.Equal("alpha", File.ReadAllText(Util.DataPath + "a.txt"));
        Assert.Equal("beta", File.ReadAllText(Util.DataPath + "ui/b.txt"));
        List<string> log = EngineHost.Log.ToList();
        Assert.Single(log, l => l.EndsWith("StreamingAssets/a.txt"));
        // three at a time: d starts after one has finished
        Assert.True(log.FindIndex(l => l.EndsWith("_LoadComplete")) < log.FindIndex(l => l.EndsWith("StreamingAssets/d.txt")));
    }

    [Fact]
    public void LoadTaskListProgressIsTheMeanAndTheCutOffCompletesOnce()
    {
        // a CDN that sends half of each file and stalls
        TcpListener stall = new TcpListener(IPAddress.Loopback, 0);
        List<TcpClient> clients = new List<TcpClient>();
        stall.Start();
        // The headers promise 10 bytes but only 5 follow, so each download stalls at half
        // progress.
        byte[] half = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 10\r\n\r\n12345");
        Task.Run(() =>
        {
            while (true)
            {
                TcpClient c = stall.AcceptTcpClient();   // throws once the listener stops
                lock (clients) clients.Add(c);
                // Reads the request once, answers with the half response and leaves the connection
                // open.
                c.GetStream().Read(new byte[4096], 0, 4096);
                c.GetStream().Write(half, 0, half.Length);
            }
        });
        // The finally block stops the listener, which makes AcceptTcpClient throw and ends the
        // loop, and disposes the held clients.
        try
        {
            using Game game = Scene();
            AppConst.WebUrl = "http://127.0.0.1:" + ((IPEndPoint)stall.LocalEndpoint).Port + "/";
            LuaState lua = Lua("function Done() done = (done or 0) + 1 end function Progress(p) last = p; calls = (calls or 0) + 1 end");
            LoadTaskList list = Loads.Load(new[] { "a", "b", "c", "d" }, lua.GetFunction("Done"), lua.GetFunction("Progress"));

            // three in flight at half each, the fourth waiting: 1.5 / 4
            Assert.True(game.RunUntil(() => lua["last"] is double p && p == 0.375));
            // Only three requests reach the listener while the fourth waits its turn.
            Assert.Equal(3, EngineHost.Log.Count(l => l.Contains("/StreamingAssets/")));

            // Sets the private startTime 61 s into the past by reflection, so the next check
            // treats the list as cut off. Done then fires exactly once, progress is not called
            // again, and the list leaves taskLists.
            typeof(LoadTaskList).GetField("startTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(list, Time.time - 61);
            object calls = lua["calls"];
            Assert.True(game.RunUntil(() => lua["done"] != null));
            EngineHost.Run(0.3f);
            Assert.Equal(1.0, lua["done"]);
            Assert.Equal(calls, lua["calls"]);
            Assert.Empty(Loads.taskLists);
        }
        finally
        {
            stall.Stop();
            lock (clients) clients.ForEach(c => c.Dispose());
        }
    }
}
