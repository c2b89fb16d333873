// Stand-in for the Facebook Unity SDK: answers at once; signs in or pays only when a test set that answer.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<in T>(T result) where T : IResult;
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod { GET, POST, DELETE }
    public enum FacebookUnityPlatform { Unknown, Android, IOS, WebGL, Gameroom }

    public static class Constants
    {
        /// <summary>
        /// This is always Unknown here, whatever Application.platform holds, whereas the SDK
        /// reports the platform it runs on.
        /// </summary>
        public static FacebookUnityPlatform CurrentPlatform => FacebookUnityPlatform.Unknown;
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }
    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IPayResult : IResult { }
    public interface IAppLinkResult : IResult
    {
        string Url { get; }
        string TargetUrl { get; }
    }

    class Result : ILoginResult, IGraphResult, IShareResult, IPayResult, IAppLinkResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public AccessToken AccessToken { get; set; }
        public string Url => null;
        public string TargetUrl => null;
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; }
        public string UserId { get; }
        public IEnumerable<string> Permissions { get; }

        public AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            Permissions = permissions ?? new string[0];
        }

        public string ToJson()
        {
            var perms = new MyJson.JsonNode_Array();
            foreach (var p in Permissions) perms.AddArrayValue(new MyJson.JsonNode_ValueString(p));
            var o = new MyJson.JsonNode_Object();
            o.Add("user_id", new MyJson.JsonNode_ValueString(UserId));
            o.Add("access_token", new MyJson.JsonNode_ValueString(TokenString));
            o.Add("permissions", perms);
            return o.ToString();
        }
    }

    public static class FB
    {
        static Result next;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }
        public static string AppId { get; private set; }

        // For tests: the next answer of any call is this one instead of "cancelled".
        public static void SetNextResult(string error, bool cancelled, string rawResult)
        {
            next = new Result { Error = error, Cancelled = cancelled, RawResult = rawResult };
        }

        static Result Take()
        {
            Result r = next ?? new Result { Cancelled = true, RawResult = "" };
            next = null;
            return r;
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void Init(string appId, string clientToken = null, bool cookie = true, bool logging = true, bool status = true,
            bool xfbml = false, bool frictionlessRequests = true, string authResponse = null, string javascriptSDKLocale = "en_US",
            HideUnityDelegate onHideUnity = null, InitDelegate onInitComplete = null)
        {
            AppId = appId;
            Init(onInitComplete, onHideUnity, authResponse);
        }

        /// <summary>
        /// No login dialog is shown. A queued result with no error, not cancelled and with a
        /// nonempty RawResult counts as a sign-in, and the requested permissions go into the token
        /// unchanged.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Result r = Take();
            if (string.IsNullOrEmpty(r.Error) && !r.Cancelled && !string.IsNullOrEmpty(r.RawResult))
            {
                string token = "stub-token", user = "stub-user";
                try
                {
                    MyJson.IJsonNode json = MyJson.Parse(r.RawResult);
                    token = json.Get("access_token")?.AsString() ?? token;
                    user = json.Get("user_id")?.AsString() ?? user;
                }
                catch (Exception) { }
                r.AccessToken = AccessToken.CurrentAccessToken = new AccessToken(token, user, permissions);
                IsLoggedIn = true;
            }
            callback?.Invoke(r);
        }

        public static void LogOut()
        {
            IsLoggedIn = false;
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// No Graph API request is made. The callback gets the queued result, or a cancelled one if
        /// none was set, unlike the SDK, which calls the Graph API.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            callback?.Invoke(Take());
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null,
            FacebookDelegate<IShareResult> callback = null)
        {
            callback?.Invoke(Take());
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
            Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            callback?.Invoke(Take());
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            callback?.Invoke(Take());
        }

        public static class Canvas
        {
            /// <summary>
            /// No payment dialog opens, and the callback gets the queued or cancelled result at
            /// once.
            /// </summary>
            public static void PayWithProductId(string productId, string action, string developerPayload, string testCurrency,
                FacebookDelegate<IPayResult> callback)
            {
                callback?.Invoke(Take());
            }
        }
    }
}
