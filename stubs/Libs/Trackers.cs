// Stand-ins for the AppsFlyer, TapDB and Bugly SDKs: each keeps what it was sent in Calls.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static readonly List<string> Calls = new List<string>();
    public static void Clear() { Calls.Clear(); }

    public static void setIsDebug(bool on) { Calls.Add("setIsDebug " + (on ? "true" : "false")); }
    public static void init(string devKey) { Calls.Add("init " + devKey); }
    public static void setAppID(string appId) { Calls.Add("setAppID " + appId); }
    public static void loadConversionData(string callbackObject) { Calls.Add("loadConversionData " + callbackObject); }
    public static void enableUninstallTracking(string senderId) { Calls.Add("enableUninstallTracking " + senderId); }
    /// <summary>
    /// A fixed id here; the AppsFlyer SDK returns the id it assigned to this install.
    /// </summary>
    public static string getAppsFlyerId() => "1500000000000-1234567890123456789";

    public static void trackRichEvent(string eventName, Dictionary<string, string> values)
    {
        var o = new MyJson.JsonNode_Object();
        if (values != null)
            foreach (var kv in values) o.Add(kv.Key, new MyJson.JsonNode_ValueString(kv.Value));
        Calls.Add("trackRichEvent " + eventName + " " + o);
    }
}

public static class TapDB
{
    public static readonly List<string> Calls = new List<string>();
    public static void Clear() { Calls.Clear(); }

    public static void onStart(string appId, string channel, string version, bool requestPermission)
    {
        Calls.Add("onStart " + appId + " " + channel + " " + version + " " + (requestPermission ? "true" : "false"));
    }
    public static void onResume() { Calls.Add("onResume"); }
    public static void onStop() { Calls.Add("onStop"); }
}

public static class BuglyAgent
{
    public static readonly List<string> Calls = new List<string>();
    public static void Clear() { Calls.Clear(); }

    public static void InitWithAppId(string appId) { Calls.Add("InitWithAppId " + appId); }
    public static void EnableExceptionHandler() { Calls.Add("EnableExceptionHandler"); }
}
