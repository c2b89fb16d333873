/*
 * On Start asks the current Android activity to run ucSdkInit. OnInitSucc then logs and starts the
 * game through Main.Instance.Begin, and OnUCMessage forwards each message to Lua's
 * AndroidManager.ReceiveMsg.
 */
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// 接收UC SDK的消息，初始化成功后才开始启动流程
    /// </summary>
    public class UCCallbackMessage : MonoBehaviour
    {
        void Start()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("ucSdkInit");
        }

        void OnInitSucc(string msg)
        {
            Util.Log("UC init:" + msg);
            Main.Instance.Begin();
        }

        void OnUCMessage(string msg)
        {
            Util.CallMethod("AndroidManager", "ReceiveMsg", msg);
        }
    }
}
