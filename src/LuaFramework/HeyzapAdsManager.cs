/*
 * Wraps the Heyzap incentivized ad calls. Init registers a network callback and starts the SDK
 * once, on Android or iOS only and not when AppConst.isLd(). Show and Fetch act only after that.
 * Callback calls the Lua function luaFun when either of two network and callback pairs is
 * reported.
 */
using UnityEngine;
using LuaInterface;

namespace LuaFramework {
public class HeyzapAdsManager {
    /// <summary>
    /// Set before the SDK starts, so repeated Init calls return early.
    /// </summary>
    public static bool isInited;
    static bool isDebug;
    static Heyzap.HeyzapAds.NetworkCallbackListener vb;
    /// <summary>
    /// Assigned from outside; while it is null, callbacks are only logged.
    /// </summary>
    public static LuaFunction luaFun = null;

    public static void Init() {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
            if (AppConst.isLd()) {
                return;
            }
            if (isInited) {
                return;
            }

            isInited = true;
            Heyzap.HeyzapAds.NetworkCallbackListener cb = (string network, string callback) =>
            {
                Callback(network, callback);
            };

            Heyzap.HeyzapAds.SetNetworkCallbackListener(cb);
            Heyzap.HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", Heyzap.HeyzapAds.FLAG_NO_OPTIONS);

        }
    }

    public static void SetDebug(bool b) {
        Debug.Log("SetDebug:"+b);
        isDebug = b;
    }


    public static void Show() {
        if (isInited) {
            Heyzap.HZIncentivizedAd.Show();
        }
    }

    public static void Fetch() {
        if (isInited) {
            Heyzap.HZIncentivizedAd.Fetch();
        }
    }

    /// <summary>
    /// Queries the SDK even when Init has not run.
    /// </summary>
    public static bool IsAvailable() {

        bool canGain = Heyzap.HZIncentivizedAd.IsAvailable();
        if(isDebug) {
            ErrorLog.Log("HZIncentivizedAd:" + canGain);
        }
        return canGain;
    }

    public static void TestSuite() {
        Heyzap.HeyzapAds.ShowMediationTestSuite();
    }

    /// <summary>
    /// facebook...logging_impression
    /// unityads...incentivized_result_complete
    /// </summary>
    /// <param name="network"></param>
    /// <param name="callback"></param>
    public static void Callback(string network, string callback) {
        if (isDebug) {
            ErrorLog.Log(network + "...." + callback);
        }
        if (luaFun != null) {
            if (isDebug) {
                Util.LogOnScreen(network + "...." + callback);
            }
            // Only the facebook "logging_impression" pair and the unityads
            // "incentivized_result_complete" pair call luaFun.
            if ((network == "facebook" && callback == "logging_impression") || (network == "unityads" && callback == "incentivized_result_complete")) {
                luaFun.Call();
            }
        }
    }
}
}
