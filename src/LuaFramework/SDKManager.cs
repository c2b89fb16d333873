/*
 * Starts the SDK agents and bridges with Android. InitSDK initializes AgentManager and then
 * HeyzapAdsManager. SdkInitSku hands the server's product list to the current activity's initSku.
 * PlayGames.NewSignCallback forwards the sign-in result string to the Lua
 * AndroidManager.ReceiveMsg.
 */
using UnityEngine;

namespace LuaFramework
{
    public class SDKManager
    {
        public static void InitSDK()
        {
            Util.Log("SDKManager.InitSDK");
            AgentManager.Init();
            HeyzapAdsManager.Init();
        }

        /// <summary>
        /// 把服务器下发的商品列表交给安卓SDK
        /// </summary>
        public static void SdkInitSku(string skus)
        {
            Util.Log("SdkInitSku:" + skus);
            // On other platforms the list is only logged and nothing else happens.
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                jo.Call("initSku", skus);
            }
        }
    }

    public class PlayGames
    {
        /// <summary>
        /// Google登录结果交给Lua
        /// </summary>
        public static void NewSignCallback(string msg)
        {
            Util.Log("NewSignCallback:" + msg);
            Util.CallMethod("AndroidManager", "ReceiveMsg", msg);
        }
    }
}
