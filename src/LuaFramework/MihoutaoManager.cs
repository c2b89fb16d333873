/*
 * Forwards login, payment, role reporting and exit to Java methods on the current Unity Android
 * activity, fetching the activity again on each call. No state is kept between calls, and all
 * payment fields are passed as strings exactly as received.
 */
using UnityEngine;
using LuaInterface;
 
namespace LuaFramework {
    public class MihoutaoManager {
        
        public static void Login() {
            Util.Log("MihoutaoManager:login");
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("login");
        }
        public static void DoPayReq(string zoomName, string mhtOrderName,
                                string mhtOrderDetail, string mhtOrderAmt,
                                string consumerId, string consumerName) {
            // Logs every payment field joined by underscores before the Java call.
            Util.Log("DoPayReq:"+zoomName+"_"+mhtOrderName+"_"+mhtOrderDetail+"_"+mhtOrderAmt+"_"+consumerId+"_"+consumerName);
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("pay",zoomName, mhtOrderName,mhtOrderDetail, mhtOrderAmt, consumerId, consumerName);
        }

        #region 角色接口处理
        public static void ReportRoleInfo(string role_id,
            string role_level,
            string role_name,
            string zoneId, 
            string zoneName) {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            // Java receives zoneName before zoneId, the reverse of this method's parameter order.
            jo.Call("setRoleData", role_id, role_level, role_name,
                zoneName, zoneId);
        }
        #endregion

        public static void exit() {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("exit");
        }
    }


}
