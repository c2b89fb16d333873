/*
 * Static bridges from Unity to the Android activity: each method fetches
 * UnityPlayer.currentActivity through AndroidJavaClass and calls a Java method on it by name. The
 * Java methods are login, pay, getVerifiedInfo, sendRoleInfo and exit. None of them returns a
 * value to the caller, and AndroidJavaClass only works in an Android player.
 */
using UnityEngine;
using LuaInterface;

using LuaFramework;

namespace LuaFramework
{
    public class OppoManager
    {
        public OppoManager()
        {

        }

        public static void Login()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            //Call调用java方法
            jo.Call("login");
        }

        public static void DoPayReq(int amount, string mallName, string mallDesc, string extReserved)
        {
            // Only the text fields are logged; the amount is passed to the Java pay method
            // unchanged as an int.
            Util.Log("DoPayReq:" + mallName + "_" + mallDesc + "_" + extReserved);
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            //Call调用java方法
            jo.Call("pay", new object[] { amount, mallName, mallDesc, extReserved });
        }

        public static void getVerifiedInfo()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            //Call调用java方法
            jo.Call("getVerifiedInfo");
        }

        /// <summary>
        /// Arguments are sent in the order roleId, role_name, role_level, realmId, realmName, which
        /// differs from this method's parameter order. The Java sendRoleInfo must accept that order
        /// and those types (string, string, int, string, string).
        /// </summary>
        public static void ReportRoleInfo(string roleId, int role_level, string role_name, string realmId, string realmName)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            //Call调用java方法
            jo.Call("sendRoleInfo",new object[] { roleId, role_name, role_level, realmId, realmName});
        }

        public static void exit()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            //Call调用java方法
            jo.Call("exit");
        }
        
    }
}
