/*
 * Runs UI components and SDK bridges from Lua and checks what the engine, the device recorder and
 * Lua each received. xUnit builds a new instance for each test, so every test gets its own Game,
 * which Dispose releases. Device renders the recorded AndroidJavaObject calls as one bar-joined
 * string, dropping "currentActivity." and shortening object ids to #n. The other helpers create
 * objects, press pointer events and send messages to GameManager. StartLua adds GameManager and
 * NetworkManager and redirects AndroidManager.ReceiveMsg and Network.OnSocket into a Lua list that
 * Got joins with bars.
 */
using System;
using System.Linq;
using Facebook.Unity;
using LuaFramework;
using LuaInterface;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.EventSystems.EventTriggerType;

public class UiSdkTests : IDisposable
{
    readonly Game game = new Game();
    public void Dispose() { game.Dispose(); }

    /// <summary>
    /// f counts calls in n and stores the object's name and the pressing object's name; g counts
    /// calls in m.
    /// </summary>
    const string Counter = "n, m = 0, 0 function f(e, o) n = n + 1 if o then who, by = o.name, e.pointerPress.name end end function g() m = m + 1 end";
    /// <summary>
    /// Verify and Other differ only in order id; Again repeats Verify's order id with a sku added.
    /// </summary>
    const string V = "{\"cmd\":\"ANDROID_MESSAGE_VERIFY\",\"orderId\":\"GPA.", Verify = V + "1\"}", Other = V + "2\"}", Again = V + "1\",\"sku\":\"gems\"}";
    const string Login = "{\"cmd\":\"LOGIN\",\"orderId\":\"GPA.3\"}";

    static GameObject Make(string name) { GameObject go = new GameObject(name); EngineHost.Step(); return go; }
    void Run(float seconds) => game.RunUntil(() => false, seconds);
    static void Press(GameObject go, EventTriggerType type) => EngineHost.SendPointer(go, type);
    static void Send(string method, string msg) => GameObject.Find("GameManager").SendMessage(method, msg);

    /// <summary>
    /// from skips calls made before a given point, so one step's calls can be read alone.
    /// </summary>
    static string Device(int from = 0) =>
        string.Join("|", AndroidJavaObject.Calls.Skip(from)).Replace("currentActivity.", "").Replace("AndroidJavaObject#", "#");

    // The game's Lua with GameManager and NetworkManager; Got() lists what reached ReceiveMsg and OnSocket
    void StartLua()
    {
        AppFacade.Instance.AddManager<GameManager>("GameManager");
        AppFacade.Instance.AddManager<NetworkManager>("NetworkManager");
        game.Lua("g = {} function AndroidManager.ReceiveMsg(m) g[#g+1] = m end "
            + "function Network.OnSocket(i, d) g[#g+1] = i .. ' ' .. d end function Got() return table.concat(g, '|') end");
    }
    string Got() => (string)game.Lua("return Got()")[0];

    [Theory]
    [InlineData(1, 0.5f, false, 0.45f, 0.8f)]
    [InlineData(2, 0f, true, 0.95f, 1.3f)]   // 0 s taken as 1 s; doKill destroys
    public void FadeRunsOverTheTimeAsked(int type, float time, bool doKill, float min, float max)
    {
        CanvasGroupEffect fx = (CanvasGroupEffect)game.Lua("local go, type, time, kill = ... "
            + "local fx = go:AddComponent(typeof(CanvasGroupEffect)) fx:OpenAlphaEffect(type, time, kill) return fx", Make("fade"), type, time, doKill)[0];
        // Type 1 fades from alpha 0 up to 1 and type 2 fades from 1 down to 0.
        float t0 = Time.time, end = type == 1 ? 1 : 0;
        Assert.Equal(1 - end, fx.canvasGroup.alpha);
        Assert.True(game.RunUntil(() => fx.canvasGroup.alpha == end, 3));
        Assert.InRange(Time.time - t0, min, max);
        Run(0.2f);
        // With doKill the object is gone once the fade ends; without it, alphaSwitch is off.
        Assert.Equal(doKill, GameObject.Find("fade") == null);
        Assert.True(doKill || !fx.alphaSwitch);
    }

    [Fact]
    public void PressShrinksByPowerMaxAndReleaseSpringsBack()
    {
        GameObject go = Make("btn");
        game.Lua("(...):AddComponent(typeof(ElasticButton)).PowerMax = 40", go);
        EngineHost.Step();
        Press(go, PointerDown);
        Run(0.4f);
        // PowerMax 40 settles the pressed scale at 0.6, which is 1 - 40/100.
        Assert.Equal(0.6f, go.transform.localScale.y, 4);
        Press(go, PointerUp);
        float max = 0;
        // max records the largest x seen while waiting; the > 0 test is always true, so the wait
        // ends when x is back at exactly 1.
        Assert.True(game.RunUntil(() => (max = Math.Max(max, go.transform.localScale.x)) > 0 && go.transform.localScale.x == 1, 3));
        // The release overshoots past 1 before settling.
        Assert.True(max > 1);
    }

    [Fact]
    public void StatePicksSpriteBeforeAndAfterAwakeAndEnableShowsImage()
    {
        // Two sprites of different sizes, so the image can tell which one it got.
        Sprite[] sp = { Sprite.Create(null, new Rect(0, 0, 1, 1), default), Sprite.Create(null, new Rect(0, 0, 2, 2), default) };
        GameObject go = Make("img");
        // The object is inactive while the state is set, so the state is chosen before Awake and
        // shown on activation.
        go.SetActive(false);
        CustomImage ci = go.AddComponent<CustomImage>();
        ci.stateList = new[] { "on", "off" }.Select((s, i) => new CustomImage.ImageState { state = s, sprite = sp[i] }).ToArray();
        game.Lua("(...).state = 'off'", ci);
        go.SetActive(true);
        Image img = go.GetComponent<Image>();
        Assert.Same(sp[1], img.sprite);
        // An unknown state leaves the sprite of the last known one.
        game.Lua("local ci = ... ci.state = 'on' ci.state = 'none'", ci);
        Assert.Same(sp[0], img.sprite);
        game.Lua("(...).enabled = false", ci);
        Assert.False(img.enabled);
        game.Lua("(...).enabled = true", ci);
        Assert.True(img.enabled);
    }

    [Fact]
    public void PointerEventCallsLuaWithEventAndObject()
    {
        game.Lua(Counter);
        GameObject go = Make("btn");
        game.Lua("(...):AddComponent(typeof(EventTriggerBehaviour)):AddEventTriggerHandler(EventTriggerType.PointerClick, f)", go);
        Host.Click("btn");
        Assert.Equal(new object[] { 1.0, "btn", "btn" }, game.Lua("return n, who, by"));
    }

    [Fact]
    public void QuickPointerDownIsDroppedAndOldFunctionsAreDisposed()
    {
        object[] fg = game.Lua(Counter + " return f, g");
        LuaFunction f = (LuaFunction)fg[0], g = (LuaFunction)fg[1];
        GameObject go = Make("btn");
        EventTriggerBehaviour etb = (EventTriggerBehaviour)game.Lua("local etb = (...):AddComponent(typeof(EventTriggerBehaviour)) "
            + "etb:AddEventTriggerHandler(EventTriggerType.PointerClick, g) return etb", go)[0];
        etb.AddEventTriggerHandler(PointerDown, f);   // from C#, to see f disposed when replaced
        // The second PointerDown comes within clickInterval and is dropped, while both clicks
        // reach g: n = 1, m = 2.
        foreach (EventTriggerType t in new[] { PointerDown, PointerDown, PointerClick, PointerClick }) Press(go, t);
        Assert.Equal(new object[] { 1.0, 2.0 }, game.Lua("return n, m"));
        Run(AppConst.clickInterval + 0.05f);
        Press(go, PointerDown);
        // Replacing the PointerDown handler disposes the old function, so calling f afterwards
        // throws.
        etb.AddEventTriggerHandler(PointerDown, g);
        Assert.Throws<LuaException>(() => f.Call());
        Run(AppConst.clickInterval + 0.05f);
        Press(go, PointerDown);
        // Only the press before the swap reached f, so n = 2 and m = 3.
        Assert.Equal(new object[] { 2.0, 3.0 }, game.Lua("return n, m"));
        etb.RemoveEventTriggerHandler(PointerDown);
        // Removing the handler disposes g as well.
        Assert.Throws<LuaException>(() => g.Call());
    }

    [Theory]
    [InlineData(4, "Android", true, true)]
    [InlineData(2005, "IPhonePlayer", true, true)]
    [InlineData(1010, "IPhonePlayer", true, true)]
    [InlineData(1011, "Android", true, true)]
    [InlineData(3, "IPhonePlayer", false, true)]
    [InlineData(10, "Android", false, false)]
    [InlineData(4, "LinuxPlayer", false, false)]
    public void AppsFlyerAndHeyzapStartBySocketTypeOnPhones(int socketType, string platform, bool tracks, bool ads)
    {
        AppConst.socketType = socketType;
        Application.platform = Enum.Parse<RuntimePlatform>(platform);
        Make("AppsFlyerManager").AddComponent<AppsFlyerManager>();
        // Events tracked before InitSDK are sent after AppsFlyer starts, with JSON values turned
        // into strings ("12").
        game.Lua("AppsFlyerManager.Instance:TrackEvent('lv', '{\"lv\": 12, \"job\": \"mage\"}') AppsFlyerManager.Instance:TrackEvent('login')");
        SDKManager.InitSDK();
        Assert.Equal(tracks ? "init YOUR_APPSFLYER_DEV_KEY|trackRichEvent lv {\"lv\":\"12\",\"job\":\"mage\"}|trackRichEvent login {}" : "",
            string.Join("|", AppsFlyer.Calls.Where(c => c.StartsWith("init") || c.StartsWith("track"))));
        Assert.Equal(ads, HeyzapAdsManager.isInited);
    }

    [Theory]
    [InlineData(true, "", -1, "")]
    [InlineData(false, "{\"access_token\":\"t9\"}", 1, "{\"access_token\":\"t9\"}")]
    [InlineData(false, "", 0, "")]
    public void FacebookLoginAnswersLuaWithItsStatus(bool cancelled, string raw, int status, string result)
    {
        FB.LogOut();
        FB.SetNextResult(null, cancelled, raw);
        Assert.Equal(new object[] { (double)status, result }, game.Lua("FBManager.Login(function(s, r) st, res = s, r end) return st, res"));
        Assert.Equal(status == 1, FBManager.IsLoggedIn());
        if (status != 1) return;
        Assert.Contains("\"access_token\":\"t9\"", FBManager.GetLoginResult());
        game.Lua("FBManager.GetProducts()");   // the token stays in the app's own folder
        Assert.Equal("t9", System.IO.File.ReadAllText(Application.persistentDataPath + "/access.txt"));
    }

    [Fact]
    public void FacebookLoginErrorRetriesUntilTheFifthErrorAnswersTwo()
    {
        // back counts answers in n and keeps the last status in st.
        game.Lua("n = 0 function back(s, r) n = n + 1 st = s end");
        for (int i = 1; i <= 6; i++)
        {
            FB.SetNextResult("down", false, "");
            Assert.Equal((double)i, game.Lua("FBManager.Login(back) return n")[0]);   // the retry answers, the 5th error itself
            // Only the fifth error answers 2; the others, the sixth included, answer -1.
            Assert.Equal(i == 5 ? 2.0 : -1.0, game.Lua("return st")[0]);
        }
        Assert.True(game.Logged("222:down"));
    }

    [Theory]
    [InlineData("FBManager.ShareLink('http://a/', 't', 'd', '', back)", null, false, "{}", "Success")]
    [InlineData("FBManager.FeedShare('', 'http://a/', 'n', 'c', 'd', '', '', back)", null, true, "", "Cancelled")]
    [InlineData("FBManager.GetAppLink(back)", null, false, "", "Empty")]
    [InlineData("FBManager.Init(back)", null, false, null, "up")]
    [InlineData("FBManager.CallFBPlayerData() back(FBManager.PlayerData)", null, false, "{\"n\":1}", "{\"n\":1}")]
    public void FacebookCallsAnswerLua(string call, string error, bool cancelled, string raw, string answer)
    {
        // A null raw sets no next result, so Init's callback gets nil and back turns it into 'up'.
        if (raw != null) FB.SetNextResult(error, cancelled, raw);
        Assert.Equal(answer, game.Lua("function back(msg) got = msg or 'up' end " + call + " return got")[0]);
    }

    [Fact]
    public void HeyzapRewardsOnlyTheTwoNetworkEventPairs()
    {
        game.Lua("n = 0 HeyzapAdsManager.luaFun = function() n = n + 1 end");
        // Only facebook logging_impression and unityads incentivized_result_complete reward; the
        // swapped pairs do not.
        foreach (string p in "facebook logging_impression|unityads incentivized_result_complete|facebook incentivized_result_complete|unityads logging_impression".Split('|'))
            HeyzapAdsManager.Callback(p.Split(' ')[0], p.Split(' ')[1]);
        Assert.Equal(2.0, game.Lua("return n")[0]);
    }

    [Theory]
    [InlineData(1, "LinuxPlayer")]
    [InlineData(10, "Android")]
    public void MainShowsFpsFor1AndWaitsForUcSdkFor10OnAndroid(int socketType, string platform)
    {
        Application.platform = Enum.Parse<RuntimePlatform>(platform);
        // The setting points the server at a loopback port with nothing listening, so only the
        // request attempt is checked.
        game.Write("Resources/Setting.txt", "socketType=" + socketType + "\nip=http://127.0.0.1:1\ncdn=http://127.0.0.1:1/\n");
        game.Write("data/test.txt", "http://127.0.0.1:1");
        game.Start();
        Run(1.5f);
        var fps = GameObject.Find("Main").GetComponent<global::Debugger.FpsCounter>();
        bool uc = socketType == 10;
        // socketType 10 on Android adds no FPS counter and calls ucSdkInit instead.
        Assert.Equal(uc, fps == null);
        Assert.Equal(uc, Device().Contains("|ucSdkInit()"));
        // The server status request waits for the UC SDK, which OnInitSucc then releases.
        Assert.Equal(uc, !game.Logged("/api/v1/server/status/"));
        if (uc) GameObject.Find("UCCallbackMessage").SendMessage("OnInitSucc", "ok");
        else Assert.Contains("GUI: FPS:" + fps.fps + "\n", EngineHost.Screen());
        // The FPS counter shows a value between 15 and 40.
        Assert.True(uc || fps.fps > 15 && fps.fps < 40);
        Assert.True(game.RunUntil(() => game.Logged("/api/v1/server/status/"), 2));
    }

    [Fact]
    public void HuaweiPayAndOtherBridgesCallTheActivity()
    {
        foreach ((string call, string record) in new[] {
            ("key = HuaweiManager.CreatePayReq(1.5, 'n', 'd', 'e')", "createPayReq(1.5, n, d)|GetStringForSign(#1)|rsaSign(#1)|#1.extReserved = e"),
            ("HuaweiManager.DoPayReq(key, '')", "rsaSign(#1)|#1.sign = rsaSign(#1)|pay(#1)"),
            ("HuaweiManager.DoPayReq(key, 'k')", "#1.sign = k|pay(#1)"),
            ("HuaweiManager.DoPayReq('nope', 'k')", ""),
            ("HuaweiManager.DoOrderReq(HuaweiManager.CreateOrderReq('r'), 'k')", "CreateOrderRequest(r)|GetStringForSign(#2)|#2.sign = k|getPayDetail(#2)"),
            ("check = HuaweiManager.CheckPay()", "checkPay()"),
            ("HuaweiManager.ReportRoleInfo('s', '10', 'A', 'G')", "savePlayerInfo(s, A, 10, G)"),
            ("MihoutaoManager.DoPayReq('z', 'n', 'd', '6', 'u', 'A')", "pay(z, n, d, 6, u, A)"),
            ("MihoutaoManager.ReportRoleInfo('u', '10', 'A', 'z', 'Z')", "setRoleData(u, 10, A, Z, z)"),
            ("OppoManager.DoPayReq(600, 'n', 'd', 'x')", "pay(600, n, d, x)"),
            ("OppoManager.ReportRoleInfo('u', 10, 'A', 'r', 'R')", "sendRoleInfo(u, A, 10, r, R)") })
        {
            // Records only the calls each Lua line makes; #1 and #2 number the Java objects in
            // creation order.
            int from = AndroidJavaObject.Calls.Count;
            game.Lua(call);
            Assert.Equal(record, Device(from));
        }
        // key holds the text returned by GetStringForSign and check holds checkPay's result.
        Assert.Equal(new object[] { "GetStringForSign(AndroidJavaObject#1)", "checkPay()" }, game.Lua("return key, check"));
    }

    [Theory]
    [InlineData("GameManager", "AndroidToLua", Verify, "[" + Verify + "]")]
    [InlineData("GameManager", "AndroidToLua", Verify + "|" + Other + "|" + Login + "|" + Again, "[" + Verify + "," + Other + "]")]
    [InlineData("GameManager", "GoogleLoginBack", Verify, "")]
    [InlineData("UCCallbackMessage", "OnUCMessage", Verify, "")]
    public void DeviceMessagesReachLuaAndVerifiedOrdersAreSavedOnce(string target, string method, string messages, string saved)
    {
        // Every message reaches Lua in order, but only verify orders sent through AndroidToLua are
        // saved, as a JSON array without repeats; Again's order id is already saved and LOGIN is
        // not a verify order.
        StartLua();
        Make("UCCallbackMessage").AddComponent<UCCallbackMessage>();
        foreach (string msg in messages.Split('|')) GameObject.Find(target).SendMessage(method, msg);
        Assert.Equal(messages, Got());
        Assert.Equal(saved, PlayerPrefs.GetString("GoogleOrder"));
    }

    [Fact]
    public void DeviceJsonAndPaidBuyReachLuaAndAndroidMessageShows()
    {
        StartLua();
        // The JSON's event number becomes the socket id passed to Network.OnSocket.
        Send("AndroidJsonData", "{\"event\":1234,\"ok\":1}");
        // The first purchase is unpaid and reaches nothing; the second, given a result, answers
        // 20000006 through OnSocket.
        game.Lua("FBManager.BuyProduct('g', 'x')");   // the stand-in answers unpaid
        FB.SetNextResult(null, false, "{}");
        game.Lua("FBManager.BuyProduct('g', 'x')");
        Send("AndroidMessage", "hi");
        Assert.True(game.RunUntil(() => Got().Contains("20000006"), 2));
        Assert.Equal("1234 {\"event\":1234,\"ok\":1}|20000006 {}", Got());
        Assert.Contains("GUI: hi\n", EngineHost.Screen());
    }

    [Theory]
    [InlineData("TestAndroid", "showDialog", "ShowDialog(Jar4Android, Wow,Amazing!It's worked!)")]
    [InlineData("TestAndroid", "振动", "SetVibrator()")]
    [InlineData("TestTranslate", "test", "")]
    public void TestSceneButtonsReachTheActivity(string scene, string button, string record)
    {
        game.Start(scene);
        Host.Click(button);
        EngineHost.Step();
        // Each click shows the button's label on screen; TestTranslate makes no device call.
        Assert.Contains("GUI: [" + button + "]", EngineHost.Screen());
        Assert.Equal(record, Device());
        Assert.DoesNotContain(EngineHost.Log, l => l.StartsWith("[Error]"));
    }
}
