/*
 * Sets up AppsFlyer tracking for a Unity app and forwards named events with optional JSON
 * parameters to it. Awake stores the singleton Instance and enables tracking only for certain
 * AppConst.socketType values on Android or iOS. TrackEvent sends events only after Awake has set
 * isEnable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace LuaFramework
{
    public class AppsFlyerManager : MonoBehaviour
    {
        public GameObject text;
        private bool tokenSent = false;
        private bool isEnable = false;
        private static bool isTest = false;
        public static AppsFlyerManager Instance;
        /// <summary>
        /// Starts true and is never changed here; TrackEvent sends only while both this and
        /// isEnable are true.
        /// </summary>
        private bool isReady = true;
        // Use this for initialization
        void Awake()
        {
            Instance = this;
            // For any other socketType, unless isTest is set, setup stops after Instance is
            // assigned, so isEnable stays false and events are dropped.
            if (AppConst.socketType != 4 && AppConst.socketType != 2005 && AppConst.socketType != 1010 && AppConst.socketType != 1011 && isTest == false)
            {
                return;
            }
            DontDestroyOnLoad(this);
            // The object already persists across scene loads, but on editor or desktop platforms
            // isEnable stays false.
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                return;
            }
            if (isTest == true)
            {
                AppsFlyer.setIsDebug(true);
            }
            isEnable = true;
            AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
            AppsFlyer.setAppID("YOUR_APP_ID");
            AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks");
            AppsFlyer.enableUninstallTracking("YOUR_SENDER_ID");
            // Publishes the device type and the AppsFlyer id through AppConst for other code to
            // read.
            AppConst.device_type = 1;
            AppConst.appsFlyerId = AppsFlyer.getAppsFlyerId();
            Util.LogOnScreen("flyerId:" + AppConst.appsFlyerId + "  device_type:" + AppConst.device_type);
        }

        public void TrackEvent(string event_name, string jsons = null)
        {
            // Repeats the socketType gate from Awake, so a disallowed build returns before any
            // logging.
            if (AppConst.socketType != 4 && AppConst.socketType != 2005 && AppConst.socketType != 1010 && AppConst.socketType != 1011 && isTest == false)
            {
                return;
            }
            Util.LogOnScreen("TrackEvent" + isReady + "_" + isEnable);
            if (isReady == true && isEnable == true)
            {
                // A null or empty string sends the event with an empty parameter dictionary.
                if (string.IsNullOrEmpty(jsons))
                {
                    Util.Log("appsflyer event：" + event_name);
                    AppsFlyer.trackRichEvent(event_name, new Dictionary<string, string>());
                }
                else
                {
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    // Each top-level JSON value is converted with AsString, so {"level":"5"}
                    // becomes the pair level = "5".
                    MyJson.IJsonNode node = MyJson.Parse(jsons);
                    IDictionary<string, MyJson.IJsonNode> idict = node.asDict();
                    foreach (string key in idict.Keys)
                    {
                        values.Add(key, idict[key].AsString());
                    }
                    AppsFlyer.trackRichEvent(event_name, values);
                }
            }
        }

        public void GetAdvertisingId()
        {
            // Works only on Android: it calls GetAdvertisingId on the current Unity activity and
            // only shows the result on screen.
            using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                string str = currentActivity.Call<string>("GetAdvertisingId");
                Util.LogOnScreen(str);
            }
        }

        /// <summary>
        /// Only logs whatever string it receives.
        /// </summary>
        void MessageFromAndroid(string result)
        {
            Util.LogOnScreen("MessageFromAndroid:" + result);
        }
    }

}
