/*
 * Bridges payment, login and role reporting to Java methods on the current Unity Android activity.
 * Pay requests and order queries take two steps. CreatePayReq or CreateOrderReq asks Java to build
 * a request object, caches it in a static dictionary keyed by the string Java builds for signing,
 * and returns that key. DoPayReq or DoOrderReq later finds the object by that key, sets its sign
 * field and passes it back to Java. Login, Pay, CheckPay and ReportRoleInfo are single
 * pass-through calls that keep no state.
 */
using System.Collections.Generic;
using UnityEngine;
namespace LuaFramework {
    public class HuaweiManager {
        /// <summary>
        /// Pay request objects from CreatePayReq, keyed by their sign string. The dictionary is
        /// created on first use, and no method here removes entries.
        /// </summary>
        private static Dictionary<string,AndroidJavaObject> payDict = null;
        /// <summary>
        /// Order request objects from CreateOrderReq, keyed the same way and also created on first
        /// use.
        /// </summary>
        private static Dictionary<string,AndroidJavaObject> orderDict = null;
        
        public static AndroidJavaObject GetActivity(){
            // The using block releases only the class handle; the returned activity reference is
            // still usable after it.
            using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")){
                return jc.GetStatic<AndroidJavaObject>("currentActivity");
            }
        }

        public static void Login(){
            
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("login");
        }
        public  static void Pay(float amount,string productName,string productDesc){
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            // Calls the activity's pay2 method with the raw values, so nothing is cached and no
            // sign step follows.
            jo.Call("pay2",amount,productName,productDesc);
        }
        public static string CreatePayReq(float amount,string productName,string productDesc,string extReserved){
            if(payDict == null) payDict = new Dictionary<string,AndroidJavaObject>();
            
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject result = jo.Call<AndroidJavaObject>("createPayReq",amount,productName,productDesc);
            string signStr = jo.Call<string>("GetStringForSign",result);
            // This signature is only logged; DoPayReq signs again on the device when no key is
            // supplied.
            string sign = jo.Call<string>("rsaSign",result);
            // extReserved is set only after the sign string and signature have been taken.
            result.Set<string>("extReserved",extReserved);
                
            Util.Log(signStr + "_" + sign);
            Util.Log("extReserved:"+extReserved);
            // Add throws if the same sign string comes back while an earlier request is still
            // cached under it.
            payDict.Add(signStr,result);
            
            // The returned sign string is the key that DoPayReq expects.
            return signStr;
        }
        public static string CreateOrderReq(string reqId){
            if(orderDict == null) orderDict = new Dictionary<string,AndroidJavaObject>();
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject result = jo.Call<AndroidJavaObject>("CreateOrderRequest",reqId);
            string signStr = jo.Call<string>("GetStringForSign",result);
            
            orderDict.Add(signStr,result);
            Util.Log("signStr:" + signStr);
            return signStr;
        }
        public static string CheckPay()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            // Whatever string Java returns is logged and passed back unchanged.
            string reqIds=jo.Call<string>("checkPay");
            Util.Log("reqIds:"+reqIds);
            return reqIds;
        }
        
        /// <summary>
        /// CreatePayReq must have run at least once, since payDict is created there; an unknown
        /// signStr does nothing.
        /// </summary>
        public static void DoPayReq(string signStr,string signKey){
            if(payDict.ContainsKey(signStr)){
                AndroidJavaObject result = payDict[signStr];
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                // With no key from the caller, the request is signed on the device; otherwise the
                // supplied key becomes the sign.
                if(string.IsNullOrEmpty(signKey)){
                    string sign = jo.Call<string>("rsaSign",result);
                    Util.Log("rsaSign:"+sign);
                    result.Set<string>("sign",sign);
                }else{
                    result.Set<string>("sign",signKey);
                }
                jo.Call("pay",result);
            }
        }
        public static void DoOrderReq(string signStr,string signKey){
            if(orderDict.ContainsKey(signStr)){
                
                AndroidJavaObject orderReq = orderDict[signStr];
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                // Unlike DoPayReq, signKey is set as given, even when empty. CreateOrderReq must
                // have run first.
                orderReq.Set<string>("sign",signKey);
                jo.Call("getPayDetail", orderReq);
            }
        }
        public static void ReportRoleInfo(string server_id,string role_level,string role_name,string sociaty_name) {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            // The Java method receives role_name before role_level, the reverse of this method's
            // parameter order.
            jo.Call("savePlayerInfo",server_id,role_name,role_level,sociaty_name);
        }
    }


}
