/*
 * Static bridge between Lua and the Facebook Unity SDK. Init and Login each keep one pending Lua
 * function, start the SDK call, and call and dispose that function once the result arrives, so
 * each new call needs a new function. Login results are reduced to a status code plus the raw
 * JSON. Share, feed and app-link results are reduced to a short message string, and those
 * callbacks are not disposed. The class also reports the SDK state, stores the player name
 * response, writes the access token to a file and starts canvas payments, whose success is
 * forwarded to NetworkManager as an event.
 */
using UnityEngine;
using System;
using LuaInterface;
using Facebook.Unity;
using static MyJson;
using System.Collections.Generic;
using System.IO;
namespace LuaFramework
{
    public class FBManager
    {
        /// <summary>
        /// Only one Init callback is held. Calling Init again before completion replaces the
        /// earlier function, so that one is never called.
        /// </summary>
        static LuaFunction initBack = null;
        /// <summary>
        /// Holds the pending Login callback, and it stays set across the automatic error retries
        /// until a final status is delivered.
        /// </summary>
        static LuaFunction loginBack = null;
        /// <summary>
        /// Filled asynchronously by CallFBPlayerData and is empty until that request returns.
        /// </summary>
        public static string PlayerData;
        public static string loginResult;
        static string access_token ;
        /// <summary>
        /// Counts login errors across retries. It is reset only when it reaches five, not after a
        /// successful login.
        /// </summary>
        static int errorTime ;
        public static void Init(LuaFunction luaFun)
        {
            initBack = luaFun;
            Util.LogOnScreen("FB INIT_" +  Constants.CurrentPlatform);
            // If the SDK is already initialized or logged in, the callback runs immediately
            // without calling FB.Init.
            if (FB.IsLoggedIn ||FB.IsInitialized)
            {
                OnInitComplete();
            }
            else
            {
                string fbid = AppConst.GetMetaValueString("fbid");
                if (string.IsNullOrEmpty(fbid))
                {
                    FB.Init(OnInitComplete, OnHideUnity);
                }
                else
                {
                    // Every "fb" in the value is removed, not just a leading one, so "fb123"
                    // becomes "123".
                    fbid = fbid.Replace("fb", string.Empty);
                    // Passes the cleaned app id, an empty client token, the "en_US" locale and the
                    // same two handlers, while the default Init is used when no "fbid" meta value
                    // exists.
                    FB.Init(fbid, string.Empty, true, true, true, false, true, null, "en_US", OnHideUnity, OnInitComplete);
                }
            }
        }
       

        /// <summary>
        /// The callback is cleared after it is disposed, so a later completion cannot call a
        /// disposed function.
        /// </summary>
        static void OnInitComplete()
        {
            Util.Log("Success - OnInitComplete:" +FB.AppId);
            if (initBack != null)
            {
                initBack.Call();
                initBack.Dispose();
                initBack = null;
            }



 
        }

        static void OnHideUnity(bool isGameShown)
        {
            Util.LogOnScreen("Success - Check log for details");
        }

        public static void Login(LuaFunction luaFun)
        {
            loginBack = luaFun;
            CallFBLogin();
        }
        /// <summary>
        /// 获取登录数据JSON数据
        /// </summary>
        /// <returns></returns>
        public static string GetLoginResult()
        {
           // Serializes the current access token to JSON and also caches it in loginResult. It
           // needs a logged-in session, because the token is read directly.
           return loginResult = AccessToken.CurrentAccessToken.ToJson();
        }

        /// <summary>
        /// If starting the login throws, the callback gets status 2 and an empty string, matching
        /// the code used for errors in HandleResult.
        /// </summary>
        static void CallFBLogin()
        {
            try {
                List<string> perms = new List<string>() { "public_profile", "email", "user_friends" };
                FB.LogInWithReadPermissions(perms, HandleResult);
            } catch(Exception) {
                if (loginBack != null)
                {
                    loginBack.Call<int,string>(2, string.Empty);
                    loginBack.Dispose();
                    loginBack = null;
                }
            }
                     
        }


        
        /// <summary>
        /// Maps a login result to a status: 2 for an error, -1 for cancel, 1 for a non-empty raw
        /// result and 0 for an empty one. Errors one through four log out and start the login again
        /// without telling Lua. The fifth error resets the counter and reports 2.
        /// </summary>
        protected static void HandleResult(IResult result)
        {
            // A null result returns without calling loginBack, so the Lua callback stays pending.
            if (result == null)
            {
                Util.LogOnScreen("Null Response");
                return;
            }
            int status= 0;
            loginResult = string.Empty;
            if (!string.IsNullOrEmpty(result.Error))
            {
                errorTime++;
                Util.LogOnScreen("222:" + result.Error);
                status = 2;
                if (errorTime < 5)
                {
                    FB.LogOut();
                    CallFBLogin();
                    return;
                }
                errorTime = 0;
            }
                
            else if (result.Cancelled)
            {
                Util.LogOnScreen("333:" +result.RawResult);
                status = -1;
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                Util.LogOnScreen("4444");
                status = 1;
                // Only the success branch fills loginResult, and every other status passes an
                // empty string to Lua.
                loginResult = result.RawResult;
            }
            else
            {
                Util.LogOnScreen("Empty Response");
                status = 0;
            }
            if (loginBack != null)
            {
                loginBack.Call<int,string>(status,loginResult);
                loginBack.Dispose();
                loginBack = null;
            }
        }

        /// <summary>
        /// Requests the player name from the Graph API and stores the raw response in PlayerData.
        /// It has no Lua callback, so Lua must read PlayerData after the reply arrives.
        /// </summary>
        public static void CallFBPlayerData()
        {
            FB.API("me?fields=name", HttpMethod.GET, delegate (IGraphResult result)
            {
                PlayerData = result.RawResult;
                Util.LogOnScreen("CallFBName: = " + PlayerData);
            }, null);
  
        }

        /// <summary>
        /// Empty URL strings are passed to the SDK as null, and non-empty ones are parsed with new
        /// Uri, which throws on malformed text. Lua receives "" on error, "Cancelled", "Success" or
        /// "Empty". A null result reaches no callback.
        /// </summary>
        public static void ShareLink(string contentURL = "",string contentTitle ="",string contentDescription = "",string photoURL = "", LuaFunction callback = null)
        {
            FacebookDelegate<IShareResult> shareBack = delegate (IShareResult result) {
                if (result == null)
                {
                    Util.LogOnScreen("Null Response");
                    return;
                }
                string message = string.Empty;
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Util.LogOnScreen(result.Error);
                }
                else if (result.Cancelled)
                {
                    message = "Cancelled";
                    Util.Log(result.RawResult);
                }
                else if (!string.IsNullOrEmpty(result.RawResult))
                {
                    message = "Success";
                    Util.Log( result.RawResult);
                }
                else
                {
                    message = "Empty";
                }

                if (callback != null)
                {
                    callback.Call<string>(message);
                }
            };
            FB.ShareLink(string.IsNullOrEmpty(contentURL) ? null : new Uri(contentURL), contentTitle, contentDescription, string.IsNullOrEmpty(photoURL) ? null : new Uri(photoURL), shareBack);
        }

        /// <summary>
        /// Uses the same result-to-message mapping and the same empty-string-to-null URL handling
        /// as ShareLink, applied to link and picture.
        /// </summary>
        public static void FeedShare(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", LuaFunction callback = null)
        {
            FacebookDelegate<IShareResult> shareBack = delegate (IShareResult result) {
                if (result == null)
                {
                    Util.LogOnScreen("Null Response");
                    return;
                }
                string message = string.Empty;
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Util.LogOnScreen(result.Error);
                }
                else if (result.Cancelled)
                {
                    message = "Cancelled";
                    Util.Log(result.RawResult);
                }
                else if (!string.IsNullOrEmpty(result.RawResult))
                {
                    message = "Success";
                    Util.Log(result.RawResult);
                }
                else
                {
                    message = "Empty";
                }
                if (callback != null)
                {
                    callback.Call<string>(message);
                }
            };
            FB.FeedShare(toId, string.IsNullOrEmpty(link) ? null : new Uri(link), linkName, linkCaption, linkDescription, string.IsNullOrEmpty(picture) ? null : new Uri(picture), mediaSource, shareBack);
        }

        /// <summary>
        /// Uses the same message mapping as ShareLink. On success it also logs the raw result, the
        /// target URL and the URL.
        /// </summary>
        public static void GetAppLink(LuaFunction callback = null)
        {
            FacebookDelegate<IAppLinkResult> appLinkBack = delegate (IAppLinkResult result) {
                if (result == null)
                {
                    Util.LogOnScreen("Null Response");
                    return;
                }
                string message = string.Empty;
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Util.LogOnScreen(result.Error);
                }
                else if (result.Cancelled)
                {
                    message = "Cancelled";
                    Util.Log(result.RawResult);
                }
                else if (!string.IsNullOrEmpty(result.RawResult))
                {
                    message = "Success";
                    Util.Log(result.RawResult);
                    Util.Log(result.TargetUrl);
                    Util.Log(result.Url);
                }
                else
                {
                    message = "Empty";
                }

                if (callback != null)
                {
                    callback.Call<string>(message);
                }
            };
            FB.GetAppLink(appLinkBack);
        }

        public static bool IsLoggedIn()
        {
            return FB.IsLoggedIn;
        }

        public static bool IsInitialized()
        {
            return FB.IsInitialized;
        }
        /// <summary>
        /// Starts a canvas payment with action "purchaseiap", passes pay_ext as the developer
        /// payload and an empty test currency, and reports the outcome to productBuyBack.
        /// </summary>
        public static void BuyProduct(string product_id = "",string pay_ext = "")
        {
            Util.LogOnScreen("BuyProduct:"+product_id +"_" +pay_ext);
            FB.Canvas.PayWithProductId(product_id, "purchaseiap", pay_ext, String.Empty,productBuyBack);
        }
        /// <summary>
        /// Overwrites access.txt in the persistent data path with the current access token string,
        /// and it needs a logged-in session.
        /// </summary>
        public static void GetProducts()
        {
            String filePath = Application.persistentDataPath + "/access.txt";
          File.WriteAllText(filePath, AccessToken.CurrentAccessToken.TokenString);
        }

        public static void productCallback(IGraphResult result)
        {
        }
        /// <summary>
        /// A cancelled payment does nothing, and an error is ignored. Any other result sends event
        /// 20000006 with an empty JSON object string through NetworkManager.
        /// </summary>
        public static void productBuyBack(IPayResult result)
        {
            if (result.Cancelled)
            {
                return;
            }
            if (string.IsNullOrEmpty(result.Error))
            {
                JsonNode_Object jsonNode = new JsonNode_Object();
                NetworkManager.AddEvent(20000006, jsonNode.ToString());
            }
        }
    }
}
