/*
 * Holds the app's build constants and the mutable static state that decides which server address,
 * resource CDN folder and store link the client uses. Init picks HttpAddress, WebUrl and
 * PackageUrl from socketType, the client settings file and Android manifest meta-data or the iOS
 * config node, and applies the meta-data values last so they win. For multi-host channels, SetCdn
 * then fills cdnHosts from the server-sent cdns list and selects a host through ReGetCdnHost.
 * Later calls to ReGetCdnHost move to the next host after a failure, counting failures in
 * cdnHostErrorCount. SetBeta and SetTest overwrite the same addresses for beta or test builds, and
 * the beta check helpers compare socketType ranges and the app version against betaVer.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using static MyJson;

namespace LuaFramework
{
    /// <summary>
    /// 打包模式全局配置
    /// </summary>
    public class AppConst
    {
        /// <summary>
        ///调试模式-用于内部测试
        /// <summary>
        public const bool DebugMode = false;

        /// <summary>
        ///实例模式-用于内部测试
        /// <summary>
        public const bool ExampleMode = true;

        /// <summary>
        /// APPID
        /// </summary>
        public const string APPID = "YOUR_APP_ID";
		
		/// <summary>
        /// 是否开启Lua字节码形式
        /// </summary>
        public const bool LuaByteMode = false;
		
        public const int TimerInterval = 1;
		public const int GameFrameRate = 30;	// 游戏帧频
		public const string CommonPrefabs = "common.unity3d";
        public const string SharedAssets = "shared_asset.unity3d";
        public const string AlertPrefabs = "alert.unity3d";

		public const string AppName = "ZWorld";			// 应用程序名称
		public const string LuaTempDir = "Lua/";				// 临时目录
        /// <summary>
        /// Evaluates to "ZWorld_" at compile time, because AppName is itself a const.
        /// </summary>
        public const string AppPrefix = AppName + "_";		// 应用程序前缀
		public const string AssetDir = "StreamingAssets";	// 素材目录 
        public static int systemLanguage;
        public static string PLATFORM = "local";

		public const int GAME_WIDTH = 1334;
		public const int GAME_HEIGHT = 750;
		public static int big_v = 1;
		public static string version = "1.1.1";
        public static string[] settings;

        public static  bool UpdateMode = false;
		public static bool LuaBundleMode = false;  	                //Lua代码AssetBundle模式
        public static bool LuaOK = false;                           //LuaBinder加载完成
		public static int GameSpeed = 1;
        public static bool isDebug = false;
        /// <summary>
        /// Three host prefixes that ReGetCdnHost rotates through using cdnIdx; SetCdn replaces the
        /// whole array, while SetBeta writes into the existing slots.
        /// </summary>
        public static string[] cdnHosts = new string[3];
        /// <summary>
        /// Index of the current entry in cdnHosts; SetCdn sets it to -1 so that the first
        /// ReGetCdnHost call lands on slot 0.
        /// </summary>
        public static int cdnIdx;
        public static string TestAddress;
        public static string ExtName = ".unity3d";
        /// <summary>
        /// Set by Init from the "ext" meta value; IsChangeResName reports true only while this is
        /// non-empty.
        /// </summary>
        public static string extNew = string.Empty;
        public static string betaVer;
        public static string appVer;
        public static string resVer;
        public static float BATTLE_CAMERA = 2.7f;
        public static string UserId = string.Empty;
        public static string clientConfig = string.Empty;
        /// <summary>
        /// Channel selector read by almost every method here; Init may rewrite it from the Android
        /// build type, so later branches see the rewritten value.
        /// </summary>
        public static int socketType=1;
        public static int SocketPort = 10081;
        public static string SocketAddress = "192.168.1.147";
        public static string HttpAddress = "http://192.168.1.147/appz/";
        /// <summary>
        /// Resource base URL, normally of the form cdnHost + "/assets/&lt;folder&gt;/";
        /// RefreshCdnUrl relies on that "assets" segment to swap hosts.
        /// </summary>
        public static string WebUrl = string.Empty;
        /// <summary>
        /// Prefix that SetWebUrl and InitCdn put before "/assets/&lt;folder&gt;/"; while it is
        /// empty, those methods produce a URL that starts at "/assets/".
        /// </summary>
        public static string cdnHost = string.Empty;
        public static string cdnBakHost = string.Empty;
        /// <summary>
        /// Counts ReGetCdnHost calls since the last reset in SetCdn; calls 1 and 2 rotate hosts,
        /// call 3 switches to cdnBakHost, and from call 4 on the method returns false.
        /// </summary>
        public static int cdnHostErrorCount = 0;
        public static string PackageUrl = string.Empty;
        public static int dist_id = 1;
        public static string uid = string.Empty;
        public static string auth_token = string.Empty;
        public static string login_token = string.Empty;
        public static string appsFlyerId = string.Empty;
        public static string notices = string.Empty;
        public static int device_type=0;
        /// <summary>
        /// Server-sent host list read only by SetCdn; when it is null or empty, SetCdn falls back
        /// to built-in hosts.
        /// </summary>
        public static List<string> cdns;
        public static bool loggedIn = false;
        public static string lang = "en_US";
        public static float clickInterval = 0.25f;
        public static float GC_TIME = 5.0f;
        public static float GC_INTERVAL = 0.2f;
        public static int GC_COUNT_ONCE = 2;
        public static bool gc_type = true;
        public static int serverState = 1;
        public static bool boolBuglyInited = false;
        public static bool loadBaseDataInLua = false;
        public static int open_gameload = 0;
        public static int GoogleSubscription = 1;//0不开启，1震全，2震精英，3仅普通
        public static int ClientVersion = 1005;
        /// <summary>
        /// When true, InitCdn returns without touching WebUrl.
        /// </summary>
        private static bool isTest = false;
        /// <summary>
        /// Cached Android application meta-data Bundle, filled lazily by InitMeta and shared by
        /// both meta getters.
        /// </summary>
        private static AndroidJavaObject metaData;
        public static string FrameworkRoot{
            get
            {
                // Yields the Unity data path followed by "/ZWorld".
                return Application.dataPath + "/" + AppConst.AppName;
            }
        }
        /// <summary>
        /// True for 2001, 3000 and every value from 5 through 1001 inclusive; for example 23 and
        /// 1001 give true, while 4, 1010 and 1100 give false.
        /// </summary>
        public static bool isLd()
        {
            if (socketType == 2001||socketType==3000)//2001为苹果，3000编辑器发布国内
            {
				return true;
			}
			else if (socketType>= 5 && socketType <= 1001)
			{
				return true;
			}
            return false;
        }

        /// <summary>
        /// 海外
        /// </summary>
        /// <returns></returns>
        public static bool isOverSeas()
        {
            // Only the exact values 4 and 2005 count; 1010, 1011 and 1100 share the multi-host CDN
            // path but return false here.
            return socketType == 4||socketType ==2005;//4Google平台-海外
        }
        /// <summary>
        /// Must run before SetCdn, SetBeta and SetTest, which either read or overwrite the
        /// addresses chosen here. Each later step overrides earlier ones: build type, settings
        /// file, channel constants, then meta-data.
        /// </summary>
        public static void Init()
        {
            // The build-type override applies only on a device; in the editor, channel 4 keeps its
            // value.
            if(socketType==4 && !Application.isEditor)
            {
                // GetBuildConfig returns an empty string on any failure, so neither branch matches
                // and socketType stays 4.
                string buildType = GetBuildConfig("BUILD_TYPE");
                if (buildType == "googleTest")
                {
                    socketType = 2;
                    // Stores a random number between 0 and 1 as text in Main.serverVersion.
                    Main.serverVersion = UnityEngine.Random.value + string.Empty;
                }
                else if (buildType == "pt147")
                {
                    socketType = 1;
                }
            }
            if (isLd())
            {
                // Set before the SetWebUrl calls further down, so the "ReleaseLd" folder is built
                // on this prefix for every isLd channel.
                cdnHost = "http://cdn.appzcn.gamestudio.example";
            }
            if (socketType == 2)
            {//Google测试
					HttpAddress = "http://203.0.113.10:8080/";
			}
			
			// 新加的支付平台类型
			string platform = ClientSettings.GetValue("platform");
			if (!string.IsNullOrEmpty(platform)){
                PLATFORM = platform;
			}
            //IP
            HttpAddress = ClientSettings.GetValue("ip");
            //CDN资源地址
            string cdn = ClientSettings.GetValue("cdn");
            // This settings value is replaced further down for isLd channels on Android or in the
            // editor, and for 2001 and 2005, and the "PackageUrl" meta value replaces it last.
            PackageUrl = ClientSettings.GetValue("apkurl");
            if (!string.IsNullOrEmpty(cdn))
            {
                // A value containing "http" anywhere is used as a full URL; otherwise it is
                // treated as a folder name. For example, "Foo" with an empty cdnHost gives
                // "/assets/Foo/".
                if (cdn.IndexOf("http")>=0)
                {
                    WebUrl = cdn;
                }
                else
                {
                    SetWebUrl(cdn);
                }
             }
            // These fixed channel blocks come after the settings read, so for channels 1, 2, 4,
            // 2005 and 1100 they replace the settings file's ip, and for 1, 2 and 1100 also its
            // cdn.
            if (socketType == 1)
            {
				//147测试
                HttpAddress = "http://192.168.1.147/appz/";
                WebUrl = "http://192.168.1.147/appz/cdn/assets/Zworld/";
            }
            if (socketType == 2)
            {
                //Google测试
                HttpAddress = "http://203.0.113.10:8080/";
                WebUrl = "http://cdn.us.gamestudio.example/appz-us-test/assets/GPTest/";
                Main.serverVersion = UnityEngine.Random.value+string.Empty;
            }
            if (socketType == 4)
            {
                //Google正式
                HttpAddress = "http://203.0.113.20";
            }
            if (socketType == 2005)
            {
                //IOS海外正式
                HttpAddress = "http://203.0.113.20";
            }
            if (socketType == 1100)
            {//PC
                HttpAddress = "http://203.0.113.20";
                SetWebUrl("ReleasePC");
            }
            if (isLd())
            {
                if (!string.IsNullOrEmpty(HttpAddress))
                {
                    // Rewrites one host-name fragment to another in whatever address the settings
                    // file supplied.
                    HttpAddress = HttpAddress.Replace("oldstudio", "gamestudio");
                }
                // On an iOS player this block is skipped, so isLd iOS channels keep the
                // settings-file address and only 2001 gets a new PackageUrl below.
                if (Application.platform ==RuntimePlatform.Android || Application.isEditor)//11安卓 8IOS
                {
                    // The default address is used only when the settings file supplied no ip.
                    if (string.IsNullOrEmpty(HttpAddress))
                    {
                        HttpAddress = "http://appz.default.gamestudio.example";
                    }
                    if (socketType == 1001)
                    {
                        HttpAddress = "http://appz.tower-test.gamestudio.example";                        
                        WebUrl = "http://cdn.appzcn.gamestudio.example/assets/ObrotixTest/";
                    }
                    else if (socketType == 23)
                    {
                        HttpAddress = "http://appz.channel23.gamestudio.example";
                        SetWebUrl("ReleaseLd");
                    }
                    else if (socketType == 26 || socketType == 27 || socketType == 35 || socketType == 40)
                    {
                        HttpAddress = "http://appz.channel26.gamestudio.example";
                        SetWebUrl("ReleaseLd");
                    }
                    else if (socketType == 22)
                    {
                        HttpAddress = "http://appz.channel22.gamestudio.example";
                        SetWebUrl("ReleaseLd");
                    }
                    else if (socketType == 24)
                    {
                        HttpAddress = "http://appz.channel24.gamestudio.example";
                        SetWebUrl("ReleaseLd");
                    }
                    else if (socketType == 25)
                    {
                        HttpAddress = "http://appz.ios.gamestudio.example";
                        SetWebUrl("ReleaseLd");
                    }
                    else if (socketType == 28 || socketType == 29 || socketType == 30 || socketType == 42)
                    {
                        HttpAddress = "http://appz.channel28.gamestudio.example";
                        SetWebUrl("ReleaseLd");
                    }
                    else if (socketType == 33 || socketType == 32 || socketType == 34)
                    {
                        HttpAddress = "http://appz.channel32.gamestudio.example";
                        SetWebUrl("ReleaseLd");
                    }
                    else if (socketType == 31)
                    {
                        HttpAddress = "http://appz.channel31.gamestudio.example";
                        SetWebUrl("ReleaseLd");
                    }
                    else if (socketType == 36 || socketType == 41)//37IOS IOS-223正式服key
                    {
                        HttpAddress = "http://appz.ios.gamestudio.example";
                        SetWebUrl("ReleaseLd");
                    }
                    else if (socketType == 37 || socketType == 38)//安卓-223正式服key
                    {
                        HttpAddress = "http://appz.channel37.gamestudio.example";
                        SetWebUrl("ReleaseLd");
                    }
                    else if(socketType == 39)
                    {
                        HttpAddress = "http://appz.channel39.gamestudio.example";
                        SetWebUrl("ReleaseLd");
                    }
                    else
                    {
                        // Any other isLd channel keeps the settings-file or default address but
                        // still gets the "ReleaseLd" folder.
                        SetWebUrl("ReleaseLd");
                    }
                    // Builds the Android store link from the app identifier, replacing the
                    // settings file's apkurl.
                    PackageUrl = "market://details?id="+Application.identifier;
                    Util.Log(PackageUrl);
                }
                if (socketType == 2001)//iosAppStore
                {
                    PackageUrl = "https://itunes.apple.com/cn/app/idYOUR_APP_ID?l=zh&ls=1&mt=8";
                }
            }
			if (socketType == 2005){//IOSAppStore海外正式服
				PackageUrl = "https://itunes.apple.com/us/app/zombie-strike-idle-battle-srpg/idYOUR_APP_ID?l=zh&ls=1&mt=8";
			}
            // Meta-data overrides run last, so a manifest or iOS config value beats every channel
            // rule above. An empty or null value counts as absent.
            string packageUrl = GetMetaValueString("PackageUrl");
            if (!string.IsNullOrEmpty(packageUrl))
            {
                PackageUrl = packageUrl;
            }
            string address = GetMetaValueString("address");
            string web = GetMetaValueString("web");
            if (!string.IsNullOrEmpty(address))
            {
                HttpAddress = address;
            }
            if (!string.IsNullOrEmpty(web))
            {
                WebUrl = web;
            }
            // Non-empty "ext" enables IsChangeResName for channels 301–999.
            string ext = GetMetaValueString("ext");
            if (!string.IsNullOrEmpty(ext))
            {
                extNew = ext;
            }
            // Logs the final channel, address, port, raw cdn setting, WebUrl and platform in one
            // pipe-separated line.
            Util.Log(socketType + "|" + HttpAddress + "|" + SocketPort + "|" + cdn + "|" + WebUrl + "|" + PLATFORM);
        }
       
        /// <summary>
        /// Call after Init and after cdns has been filled. Only channels 4, 2005, 1010, 1011 and
        /// 1100 reach the host rotation; other channels return without changes.
        /// </summary>
        public static void SetCdn()
        {
            string web = GetMetaValueString("web");
            // Init has already put a manifest or iOS config "web" value into WebUrl, so the host
            // list is left untouched. SetBeta still writes into it for channels 4, 1011 and 2005.
            if (!string.IsNullOrEmpty(web))
            {//自定义cdn优先
                return;
            }
            if(socketType == 4||socketType == 2005||socketType==1010|| socketType == 1011 || socketType == 1100)
            {
                // WebUrl is cleared, so RefreshCdnUrl finds no "assets" segment and leaves it
                // empty. The folder is then set by the SetWebUrl calls below, using the host just
                // chosen.
                WebUrl = string.Empty;
                cdnHosts = new string[3];
                // The fourth server-sent host becomes the backup host; a shorter list repeats
                // from its start.
                if (cdns != null && cdns.Count > 0)
                {
                    cdnHosts[0] = cdns[0];
                    // The modulo lets short lists repeat. With two entries [a, b], cdnHosts
                    // becomes [a, b, a] and cdnBakHost is b; with one entry, every slot and the
                    // backup are a.
                    cdnHosts[1] = cdns[1 % cdns.Count];
                    cdnHosts[2] = cdns[2 % cdns.Count];
                    cdnBakHost = cdns[3 % cdns.Count];
                }
                else
                {
                    cdnHosts[0] = "http://cdn1.gamestudio.example";
                    cdnHosts[1] = "http://cdn2.gamestudio.example";
                    cdnHosts[2] = "http://cdn3.gamestudio.example";
                    cdnBakHost = "http://appzworld.oldstudio.example";
                }
                // Starting from -1 with a zero count, ReGetCdnHost raises the count to 1 and the
                // index to 0, so cdnHost becomes cdnHosts[0].
                cdnIdx = -1;
                ReGetCdnHost();
                RefreshCdnUrl();
                // The reset comes after the selecting call, so later failures get the full
                // sequence of two rotations, then the backup host, then false.
                cdnHostErrorCount = 0;
            }
            // Channels 1010 and 1100 are handled below with their own folders; 4 and 1011 share
            // "Release4".
            if (socketType == 4 || socketType == 1011)
            {//google 海外 韩国IOS
                SetWebUrl("Release4");
            }
            if (socketType == 2005)
            {//海外AppStore
                SetWebUrl("OverseasIOS");
            }
            if (socketType == 1010)
            {
                SetWebUrl("Tutu");
            }
            if (socketType == 1100)
            {//PC
                SetWebUrl("ReleasePC");
            }
        }
        /// <summary>
        /// Composes WebUrl exactly as SetWebUrl does, but does nothing when isTest is set and logs
        /// the result.
        /// </summary>
        public static void InitCdn(string fileName)
        {
            if (isTest)
            {
                return;
            }
            // Trim strips surrounding whitespace, so a padded name such as " X " yields the folder
            // "X".
            fileName = fileName.Trim();
            WebUrl = AppConst.cdnHost + "/assets/" + fileName + "/";
            Util.Log("cdn url " + WebUrl);
        }
        public static void SetWebUrl(string fileName)
        {
            fileName = fileName.Trim();
            WebUrl = AppConst.cdnHost + "/assets/" + fileName + "/";
        }
        /// <summary>
        /// Called once by SetCdn and again after each CDN failure. Every call raises
        /// cdnHostErrorCount, even offline or on a single-host channel.
        /// </summary>
        public static bool ReGetCdnHost()
        {
            cdnHostErrorCount++;
            if (socketType == 4 || socketType == 2005|| socketType == 1010 || socketType == 1011 || socketType == 1100)
            {//google 使用多cdn
                // When offline, the call still counts as a failure but cdnHost is left as it was.
                if (Application.internetReachability != NetworkReachability.NotReachable)
                {
                    // With three slots and cdnIdx at 0 after SetCdn, counts 1 and 2 move to slots
                    // 1 and 2; the wrap to 0 only occurs if cdnIdx started at 2.
                    if (cdnHostErrorCount < 3)
                    {
                        cdnIdx++;
                        if (cdnIdx >= cdnHosts.Length)
                        {
                            cdnIdx = 0;
                        }
                        cdnHost = cdnHosts[cdnIdx];
                    }
                    else if (cdnHostErrorCount == 3)
                    {//3次备选用另外一个cdn
                        cdnHost = cdnBakHost;
                    }
                }
                else
                {
                    Debug.LogError("no network when change host");
                }
            }
            // Returns true up to the third failure and false from the fourth on, for every
            // channel; callers use false to stop retrying.
            if (cdnHostErrorCount > 3)
            {//超过4次直接退出
                return false;
            }
            return true;
        }
        /// <summary>
        /// Swaps the host part of the current WebUrl for cdnHost, keeping the folder path; it does
        /// nothing while cdnHost is empty or WebUrl has no "assets".
        /// </summary>
        public static void RefreshCdnUrl()
        {
            if (!string.IsNullOrEmpty(cdnHost))
            {
                int index = WebUrl.IndexOf("assets");
                if (index >= 0)
                {
                    // Drops the slash before "assets". For WebUrl = oldHost + "/assets/X/", index
                    // points just past oldHost, so replace is oldHost and the result is cdnHost +
                    // "/assets/X/".
                    string replace = WebUrl.Substring(0, index - 1);
                    WebUrl = WebUrl.Replace(replace, cdnHost);
                    Util.Log("RefreshCdnUrl:"+WebUrl);
                }
            }
        }
        /// <summary>
        /// Overwrites the Init addresses for beta builds, so it must run after Init; for 2005, 4
        /// and 1011 it also uses the cdnHost rotation state left by SetCdn.
        /// </summary>
        public static void SetBeta()
        {
			if (socketType == 2001)//IOS-beta
			{
				HttpAddress = "http://appz.ios-beta.gamestudio.example";
                WebUrl = "http://cdn.appzcn.gamestudio.example/assets/ObrotixIOSBeta/";
			}
			else if (socketType == 2005)//IOS海外测试
			{
                // Refills the list and moves to the next host through ReGetCdnHost. That call also
                // counts one failure, so fewer retries remain afterwards.
                cdnHosts[0] = "http://cdn1.gamestudio.example";
                cdnHosts[1] = "http://cdn2.gamestudio.example";
                cdnHosts[2] = "http://cdn3.gamestudio.example";//现用cdn
                cdnBakHost = "http://cdn1.gamestudio.example";//备用cdn
                ReGetCdnHost();
                SetWebUrl("OverseasIOSBeta");
                HttpAddress = "http://203.0.113.10:8083/";
			}
			else if (socketType == 1011 || socketType == 4)//google韩国IOS与google海外正式测试服
			{
                cdnHosts[0] = "http://cdn1.gamestudio.example";
                cdnHosts[1] = "http://cdn2.gamestudio.example";
                cdnHosts[2] = "http://cdn3.gamestudio.example";//现用cdn
                cdnBakHost = "http://cdn1.gamestudio.example";//备用cdn
                ReGetCdnHost();
                SetWebUrl("GPBeta");
                HttpAddress = "http://203.0.113.10:8084/";
			}
			else if (socketType == 1010)
			{
				SetWebUrl("GPBeta");
				HttpAddress = "http://203.0.113.10:8085/";
			}
			else if (socketType == 1100)
			{//PC
				SetWebUrl("ReleasePC");
				HttpAddress = "http://203.0.113.10:8084/";
			} else if (socketType >= 5 && socketType <= 1001)
            {
                // Sets an announcement text for the beta; channels 301–999 clear it again just
                // below.
                notices = "勇敢的幸存者们：\n末日之战即将来临！六大阵营强力来袭，为您带来不一样的心跳体验，加入幸存者联盟，这个世界等你来拯救！";
                if (socketType >= 301 && socketType < 1000)
                {//独立版本
                    notices = string.Empty;
                }
                // Inserts a beta marker into the host name chosen by Init; the fixed addresses
                // below replace it for channels 5, 21, 35, 36 and 25.
                HttpAddress = HttpAddress.Replace(".gamestudio", "-beta.gamestudio");
                if (socketType == 5 || socketType == 21 || socketType == 35)
                {//安卓
                    HttpAddress = "http://appz.channel5-beta.gamestudio.example";
                }
                if (socketType == 36)
                {//IOS
                    HttpAddress = "http://appz.ios-beta.gamestudio.example";
                }
                if(socketType==25){
                    HttpAddress="http://appz.default-beta.gamestudio.example";
                }
                // Every channel from 5 to 1001 first gets the "ReleaseLdBeta" folder; only 301–999
                // go on to choose another folder.
                WebUrl = "http://cdn.appzcn.gamestudio.example/assets/ReleaseLdBeta/";
                if (socketType >= 301 && socketType < 1000)
                {//独立版本
                    WebUrl = "http://cdn.appzcn.gamestudio.example/assets/ObrotixIOSBeta/"; 
                    // Values from 401 to 720 and 801 to 999 keep the ObrotixIOSBeta folder set
                    // above.
                    if (socketType >= 721 && socketType <= 800)
                    {
                        HttpAddress = "http://appz.channel28-beta-ios.gamestudio.example";
                        WebUrl = "http://cdn.appzcn.gamestudio.example/assets/ShouIOSBeta/";
                    }
                    else if (socketType >= 301 && socketType <= 400)
                    {
                        HttpAddress = "http://appz.channel37-beta-ios.gamestudio.example";                        
                        WebUrl = "http://cdn.appzcn.gamestudio.example/assets/6KWIOSBeta/";
                    } 
                    // The "betaAdd" and "betaWeb" meta values win over the range-based choices for
                    // channels 301–999.
                    string address = GetMetaValueString("betaAdd");
                    string web = GetMetaValueString("betaWeb");

                    if (!string.IsNullOrEmpty(address))
                    {
                        HttpAddress = address;
                    }
                    if (!string.IsNullOrEmpty(web))
                    {
                        WebUrl = web;
                    }
                }
                // This check runs after the betaWeb override, so a meta value of 1 sends every
                // channel from 5 to 1001 to the local beta folder. A missing key or a failed read
                // gives 0.
                int isTestNum = GetMetaValueInt("isTest");
                if (isTestNum == 1)
                {
                    WebUrl = "http://192.168.1.147/appz/cdn/assets/ReleaseLdBeta/";
                }
                Util.Log("beta HttpAddress:" + HttpAddress);
                Util.Log("beta WebURL:" + WebUrl);
            }

        }
        /// <summary>
        /// Only channels 2001 and 2005 are handled, and only when the app's major version is "999"
        /// or "991"; any other version leaves the addresses unchanged.
        /// </summary>
        public static void SetTest()
        {
            if (socketType == 2001)//IOS-自己测试
            {
                // Uses the text before the first dot, so "999.2.0" matches; a version with no dot
                // is compared whole.
                string[] strs = Application.version.Split('.');
                if (strs[0] == "999")
                {
                    HttpAddress = "http://appz.ios-test.gamestudio.example";
                    WebUrl = "http://cdn.appzcn.gamestudio.example/assets/ObrotixIOSTest/";
                }
                if (strs[0] == "991")
                {
                    Main.serverVersion = UnityEngine.Random.value + string.Empty;
                    HttpAddress = "http://192.168.1.147/appz";
                    WebUrl = "http://192.168.1.147/appz/cdn/assets/ZworldIOS/";
                }
            } 
            else if (socketType == 2005)//IOS海外
            {
                string[] strs = Application.version.Split('.');
                if (strs[0] == "999")
                {
                    //Google海外IOS
                    HttpAddress = "http://203.0.113.10:8082/";
                    WebUrl = "http://cdn.us.gamestudio.example/appz-us-test/assets/OverseasIOSTest/";
                }
                if (strs[0] == "991")
                {
                    Main.serverVersion = UnityEngine.Random.value + string.Empty;
                    HttpAddress = "http://192.168.1.147/appz";
                    WebUrl = "http://192.168.1.147/appz/cdn/assets/ZworldIOS/";
                }
            }
        }

        /// <summary>
        /// Returns 0 when the key is absent, when the read fails, or on any platform other than
        /// Android and iOS, so 0 cannot be told apart from a missing value.
        /// </summary>
        public static int GetMetaValueInt(string metaName)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                InitMeta();
                if (AppConst.metaData != null)
                {
                    try
                    {
                        // Android's Bundle.getInt returns 0 for a missing key, which matches the
                        // fallback result.
                        int value = AppConst.metaData.Call<int>("getInt", metaName);
                        Util.Log("GetMetaValue:" + metaName + "__" + value);
                        return value;
                    }catch(Exception ex)
                    {
                        Util.Log("GetMetaValueInt error:" + ex.Message);
                        return 0;
                    }
                    
                }
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On iOS the value comes from iOSConfig; a null config or a missing key falls
                // through to 0.
                if(AppConst.iOSConfig!=null && AppConst.iOSConfig.Get(metaName) != null)
                {
                    return AppConst.iOSConfig.Get(metaName).AsInt();
                }
            }
            return 0;
        }
        /// <summary>
        /// 获取meta
        /// </summary>
        /// <param name="metaName"></param>
        /// <returns></returns>
        public static string GetMetaValueString(string metaName)
        {
            // Mirrors GetMetaValueInt. Callers test the result with IsNullOrEmpty, so null, empty,
            // missing or failed all mean "not set".
            if (Application.platform == RuntimePlatform.Android)
            {
                InitMeta();
                if (AppConst.metaData != null)
                {
                    try
                    {
                        string value = AppConst.metaData.Call<string>("getString", metaName);
                        Util.Log("GetMetaValue:" + metaName + "__" + value);
                        return value;
                    }catch(Exception ex)
                    {
                        Util.Log("GetMetaValueString error:" + ex.Message);
                        return string.Empty;
                    }
                    
                }
            }else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if(AppConst.iOSConfig!=null && AppConst.iOSConfig.Get(metaName) != null)
                {
                    return AppConst.iOSConfig.Get(metaName).AsString();
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Loads the meta-data only while the cache is null, so a failed attempt is retried on the
        /// next getter call.
        /// </summary>
        static void InitMeta()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                try
                {
                    if (AppConst.metaData == null)
                    {
                        // Walks from the current Unity activity to its PackageManager to read this
                        // app's ApplicationInfo with the GET_META_DATA flag.
                        AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        AndroidJavaObject curActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
                        AndroidJavaObject packageManager = curActivity.Call<AndroidJavaObject>("getPackageManager");
                        AndroidJavaClass pmClass = new AndroidJavaClass("android.content.pm.PackageManager");
                        int GET_META_DATA = pmClass.GetStatic<int>("GET_META_DATA");
                        AndroidJavaObject applicationInfo = packageManager.Call<AndroidJavaObject>("getApplicationInfo", Application.identifier, GET_META_DATA);
                        // The field can itself be null when the manifest declares no meta-data,
                        // which leads both getters to their default results.
                        AppConst.metaData = applicationInfo.Get<AndroidJavaObject>("metaData");
                    }
                }catch(Exception ex)
                {
                    Util.Log("InitMeta:" + ex.Message);
                }
            }
        }
        /// <summary>
        /// Reads a static string field from the app's generated BuildConfig class; on other
        /// platforms, or when the class or field cannot be read, it returns an empty string.
        /// </summary>
        static string GetBuildConfig(string name)
        {
            string type = string.Empty;
            if (Application.platform == RuntimePlatform.Android)
            {
                try
                {
                    // The class name comes from the application identifier plus ".BuildConfig",
                    // and the using block disposes the Java class reference.
                    using (AndroidJavaClass buildclass = new AndroidJavaClass(Application.identifier + ".BuildConfig"))
                    {
                        type = buildclass.GetStatic<string>(name);
                    }
                }
                catch (Exception)
                {

                }
            }
            Util.Log("name:" + type);
            return type;
        }
        /// <summary>
        /// JSON node that the iOS branches of the meta getters read; while it is null, those
        /// getters return 0 or an empty string.
        /// </summary>
        public static MyJson.IJsonNode iOSConfig;
        public static int gp_new_login = 0;//0关闭 1开启
        /// <summary>
        /// Each beta check requires the installed version to equal betaVer as well as socketType to
        /// fall in its range; here, 651–720 inclusive.
        /// </summary>
        public static bool IsObrotixIOSBeta()
        {
            if (AppConst.socketType >= 651 && AppConst.socketType <= 720 && Application.version == AppConst.betaVer)
            {
                return true;
            }
            return false;
        }
        public static bool IsShouIOSBeta()
        {
            if (AppConst.socketType >= 721 && AppConst.socketType <= 800 && Application.version == AppConst.betaVer)
            {
                return true;
            }
            return false;
        }
        public static bool Is6KWIOSBeta()
        {
            if (AppConst.socketType >= 301 && AppConst.socketType <= 400 && Application.version == AppConst.betaVer)
            {
                return true;
            }
            return false;
        }
        public static bool IsXPIOSBeta()
        {
            if (AppConst.socketType >= 801 && AppConst.socketType <= 900 && Application.version == AppConst.betaVer)
            {
                return true;
            }
            return false;
        }
        public static bool IsquaveRelIOSBeta()
        {
            // Covers 301–999, a range that includes the 301–400, 651–720, 721–800 and 801–900
            // checks above.
            if (AppConst.socketType >= 301 && AppConst.socketType < 1000 && Application.version == AppConst.betaVer)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 是否更改资源名
        /// </summary>
        /// <returns></returns>
        public static bool IsChangeResName()
        {
            // Both conditions are required: a channel in 301–999 and a non-empty extNew, which
            // Init sets from the "ext" meta value.
            return AppConst.socketType >= 301 && AppConst.socketType<1000 && !string.IsNullOrEmpty(extNew);
        }

    }
}
