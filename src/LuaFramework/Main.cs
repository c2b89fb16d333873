/*
 * Boots the client: Start reads metadata and local settings, builds the loading screen and fixes
 * the language, then Begin runs three network steps in order: server status, loading language text
 * and version.txt. Each StartLoadX method counts an attempt and launches a loader coroutine plus a
 * watchdog. After 7 seconds, or 30 on the fourth attempt, the watchdog restarts the step unless
 * its success flag is set, and a fifth entry only shows a failure tip. The status reply fills
 * AppConst and can let the later two steps be skipped. LoadVerSuccess starts analytics and either
 * asks for an app download or starts AppFacade.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using LuaInterface;
using MsgPack;
using UnityEngine.Networking;
using Debugger;
using UnityEngine.UI;
using System.IO;
using System.Net;
using System.Text;

namespace LuaFramework
{
    public class Main : MonoBehaviour
    {
        /// <summary>
        /// Set at the end of Start. Begin does nothing until it is true, so loading cannot start
        /// before the loading screen and the language are set up.
        /// </summary>
        private bool splashEnd = false;
        /// <summary>
        /// Makes Begin run once. It is set only after the network check passes, so a call made
        /// while offline can be retried later.
        /// </summary>
        private bool isBegin = false;
        /// <summary>
        /// Number of server status attempts so far. It indexes httpAddrs before it is incremented,
        /// so attempts 1 to 4 use entries 0 to 3.
        /// </summary>
        private int getServerVerCount = 0;
        /// <summary>
        /// Shared by all status attempts. The first reply that parses sets it, later replies stop
        /// as soon as their request returns, and pending watchdogs see it and do not retry.
        /// </summary>
        private bool getServerStateSuccess = false;
        /// <summary>
        /// Counter and flag for the language text step, paired like the status step's. They stay
        /// untouched when the status reply already carried loading text.
        /// </summary>
        private int getLangTxtCount = 0;
        private bool getLangTxtSuccess = false;
        /// <summary>
        /// Counter and flag for the version.txt step. They stay untouched when AppConst.resVer is
        /// already set on entry.
        /// </summary>
        private int getAppVerCount = 0;
        private bool getAppVerSuccess = false;
        /// <summary>
        /// Gateway list for a few socketType values. It stays null when the address meta value is
        /// set or the socketType is not listed, and then HttpAddress is not replaced.
        /// </summary>
        private string[] httpAddrs;
        /// <summary>
        /// Loading text from the status reply. When it is non-empty, StartLoadLangTxt skips its
        /// download.
        /// </summary>
        private string loadingLang = null;
        public static Main Instance;
        /// <summary>
        /// Name-to-name map read from the iOS ResList file. It is null elsewhere, so GetBetaRes
        /// returns names unchanged.
        /// </summary>
        private Dictionary<string, string> resList;
        private string gameId = "YOUR_GAME_ID";
        /// <summary>
        /// Alternate status addresses from metadata, used on attempts 2 to 4 when AppConst.isLd()
        /// is true.
        /// </summary>
        private string game_ip1 = string.Empty;
        private string game_ip2 = string.Empty;
        private string game_ip3 = string.Empty;
        /// <summary>
        /// Sent as the v= query on the language and version downloads. It is replaced by r_ver from
        /// the status reply, or by a random number when socketType is 1.
        /// </summary>
        public static string serverVersion = "10000";

        private Image SplashImage;
        private UnityWebRequest request;
        private const string BuglyAppIDForiOS = "YOUR_BUGLY_IOS_APP_ID";
        private const string BuglyAppIDForAndroid = "YOUR_BUGLY_ANDROID_APP_ID";

        /// <summary>
        /// Order matters here. socketType must be known before AppConst.Init and the checks after
        /// it. InitLoad creates the StartLoading instance, and InitLang stores the Language
        /// preference that LoadServerVer reads. splashEnd is set just before Begin so that its
        /// guard passes.
        /// </summary>
        void Start()
        {
            // Release builds turn off Lua debugger logging. Debug builds that have a
            // ReporterContainer instead keep its first child shown for the whole session.
            if (!Debug.isDebugBuild)
            {
                LuaInterface.Debugger.useLog = false;
            }
            else if (GameObject.Find("ReporterContainer") != null)
            {
                //临时显示log区域
                GameObject gameObject = GameObject.Find("ReporterContainer").transform.GetChild(0).gameObject;
                GameObject.DontDestroyOnLoad(gameObject);
                gameObject.SetActive(true);
                ErrorLog.initEnabled = false;
            }
            Instance = this;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            ReadiOSConfig();

			// An apptype of 0 reads the socket type from the bundled Setting text asset. Any other
			// value is itself the socket type, and the platform name then comes from metadata.
			int type = AppConst.GetMetaValueInt("apptype");
			if(type == 0)
			{
                ReadiOSConfig();
                TextAsset appText = Resources.Load("Setting") as TextAsset;
                ClientSettings.WriteLocalSettings(appText.text);
				AppConst.socketType = int.Parse(ClientSettings.GetSocketType());
			}
			else
			{
				AppConst.socketType = type;
				AppConst.PLATFORM = AppConst.GetMetaValueString("platform");
			}
			Util.Log("Main.Start");
            AppConst.Init();

            int ashowfps = AppConst.GetMetaValueInt("showfps");
            // socketType 1 or a showfps meta value of 1 adds the FPS counter and reads a test
            // address from test.txt.
            if (AppConst.socketType == 1 || ashowfps == 1)
            {
                gameObject.AddComponent<FpsCounter>();
                GetTestInfo();
            }
            InitLoad();
        InitLang();
			InitBuglySDK();
            splashEnd = true;

            // On Android with socketType 10, only the UC SDK callback object is created and Begin
            // is not called here, so the public Begin must be called later.
            if (AppConst.socketType == 10 && Application.platform == RuntimePlatform.Android)
            {
                InitUCSdk();
            }
            else
            {
                game_ip1 = AppConst.GetMetaValueString("game_ip");
                game_ip2 = AppConst.GetMetaValueString("game_ip2");
                game_ip3 = AppConst.GetMetaValueString("game_ip3");
                AppConst.gp_new_login = AppConst.GetMetaValueInt("new_sign");
                Begin();
            }
        }

        /// <summary>
        /// Only on iOS: parses game/config.txt from the app content path into AppConst.iOSConfig. A
        /// missing or empty file leaves it unchanged.
        /// </summary>
        void ReadiOSConfig()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                string sUrl = Util.AppContentPath() + "game/config.txt";
                if (File.Exists(sUrl))
                {
                    string sRess = File.ReadAllText(sUrl);
                    Util.Log("config:" + sRess);
                    if (!string.IsNullOrEmpty(sRess))
                    {
                        AppConst.iOSConfig = MyJson.Parse(sRess);
                    }
                }
            }
        }

        /// <summary>
        /// Only on iOS: builds resList from game/ResList. On other platforms the field stays null.
        /// </summary>
        void ReadResList()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                resList = new Dictionary<string, string>();
                string url = Util.AppContentPath() + "game/ResList";
                if (File.Exists(url))
                {
                    string[] res = File.ReadAllLines(url);
                    for (var i = 0; i < res.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(res[i]))
                        {
                            // Each non-empty line is split on '|' into a name and its replacement.
                            // Names must be unique, since Dictionary.Add throws on a repeated key.
                            var data = res[i].Split('|');
                            resList.Add(data[0], data[1]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the mapped name when one exists, otherwise the given name; a name absent from
        /// ResList comes back as is.
        /// </summary>
        public string GetBetaRes(string resName)
        {
            if (resList != null && resList.ContainsKey(resName))
            {
                return resList[resName];
            }
            else
            {
                return resName;
            }
        }

        /// <summary>
        /// Fetches a fixed address through the shared request field and logs the body when it is
        /// done.
        /// </summary>
        IEnumerator TestCdn()
        {
            string url = "http://192.168.1.147:8888/";

            request = UnityWebRequest.Get(url);
            Util.Log(url);
            yield return request.Send();
            if (request.isDone)
            {
                Util.Log("testcdn:" + request.downloadHandler.text);
            }
        }
		/// <summary>
		/// Builds StartLoading from the Load and SystemTips children of the ForwardCamera-tagged
		/// object. It then fills the background and the logo from image files asynchronously, and
		/// the logo stays hidden until its sprite arrives.
		/// </summary>
		public void InitLoad()
        {
            StartLoading.InitCanvas();
			GameObject load = Util.Child(GameObject.FindWithTag("ForwardCamera"), "Load");
			GameObject systiptips = Util.Child(GameObject.FindWithTag("ForwardCamera"), "SystemTips");
			new StartLoading(load, systiptips);
            if (StartLoading.Instance.imageLogo != null)
            {
                StartLoading.Instance.imageLogo.gameObject.SetActive(false);
            }
            StartCoroutine(ReadImg("login.jpg", (Sprite sp) =>
            {
                if (StartLoading.Instance.imageBg != null)
                {
                    StartLoading.Instance.imageBg.sprite = sp;
                }
            }));

            StartCoroutine(ReadImg("logo.png", (Sprite sp) =>
            {
                if (StartLoading.Instance.imageLogo != null)
                {
                    StartLoading.Instance.imageLogo.gameObject.SetActive(true);
                    StartLoading.Instance.imageLogo.sprite = sp;
                    RectTransform trans = StartLoading.Instance.imageLogo.transform as RectTransform;
                    // The logo takes the sprite's pixel size first, because the position set below
                    // is computed from that size.
                    trans.sizeDelta = new Vector2(sp.rect.width, sp.rect.height);
                    string logo_align = AppConst.GetMetaValueString("logo_align");
                    string logo_offset = AppConst.GetMetaValueString("logo_offset");
                    float xstart = 0.0f;
                    float ystart = 1.0f;
                    float xoffset = 0.0f;
                    float yoffset = 0.0f;

                    //ur      1 1 
                    //lr      1 0
                    //ul      0 1
                    //ll      0 0
                    if (!string.IsNullOrEmpty(logo_align))
                    {
                        // logo_align holds two anchor values joined by '_', such as "1_1" for the
                        // corner marked ur above. Without it the anchor stays at (0, 1).
                        string[] vs = logo_align.Split('_');
                        xstart = float.Parse(vs[0]);
                        ystart = float.Parse(vs[1]);
                    }
                    if (!string.IsNullOrEmpty(logo_offset))
                    {
                        string[] vo = logo_offset.Split('_');
                        xoffset = float.Parse(vo[0]);
                        yoffset = float.Parse(vo[1]);
                    }
                    trans.anchorMin = new Vector2(xstart, ystart);
                    trans.anchorMax = new Vector2(xstart, ystart);
                    // Shifts the logo from its anchor by half its size toward the centre, plus the
                    // offset. With anchor (1, 1), a 200×100 sprite and offset "10_-20", the
                    // position is (-100 + 10, -50 - 20) = (-90, -70). The default anchor (0, 1)
                    // gives (100, -50).
                    trans.anchoredPosition = new Vector2((0.5f - xstart) * sp.rect.width + xoffset, (0.5f - ystart) * sp.rect.height + yoffset);
                }
            }));
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// The stored Language preference is read later by LoadServerVer as the lang query.
        /// </summary>
        public void InitLang()
        {
            //Language
            if (AppConst.socketType == 299)
            {
                // socketType 299, and then isLd or socketType 3, force a fixed language on every
                // start and override any stored choice.
                PlayerPrefs.SetString("Language", "vi");
            }
            else if (AppConst.isLd() || AppConst.socketType == 3)
            {
                PlayerPrefs.SetString("Language", "zh-CN");
            }
            else
            {
                // Otherwise the first run takes the device language, and older underscore codes
                // are rewritten: "zh_CN" becomes "zh-CN" and "en_US" becomes "en". Other stored
                // values stay as they are.
                string lang = PlayerPrefs.GetString("Language");
                if (string.IsNullOrEmpty(lang))
                {
                    PlayerPrefs.SetString("Language", Util.GetLocalLang());
                }
                else
                {
                    if (lang == "zh_CN")
                    {
                        lang = "zh-CN";
                        PlayerPrefs.SetString("Language", lang);
                    }
                    else if(lang == "en_US")
                    {
                        lang = "en";
                        PlayerPrefs.SetString("Language", lang);
                    }
                }
            }
        }
		/// <summary>
		/// Runs once, and only after Start has finished the splash setup. When NoNetwork reports no
		/// connection it returns before isBegin is set, so a later call can still start loading.
		/// </summary>
		public void Begin()
        {
            if (!isBegin && StartLoading.Instance != null && splashEnd == true)
            {
                //如果没网不执行任何操作
                if (StartLoading.Instance.NoNetwork())
                    return;
                if (StartLoading.Instance.systemTips.activeSelf)
                {
                    StartLoading.Instance.systemTips.SetActive(false);
                }
                isBegin = true;
                // Addresses must be chosen before the first status attempt reads httpAddrs.
                InitHttpAddress();
                StartLoadServerVer();
            }
        }

        /// <summary>
        /// Reads imgName under game/ in the app content path and passes a centre-pivot sprite of
        /// the whole image to callback.
        /// </summary>
        IEnumerator ReadImg(string imgName, Action<Sprite> callback)
        {
            string imgUrl = Util.AppContentPath() + "game/" + imgName;
            //在iOS平台用www访问本地路径有延迟，文件小的话直接File
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // LoadImage replaces the texture's size with the image's, so the sprite rectangle
                // below uses the image's own width and height.
                Texture2D texture = new Texture2D(AppConst.GAME_WIDTH, AppConst.GAME_HEIGHT);
                byte[] buffer = File.ReadAllBytes(imgUrl);
                texture.LoadImage(buffer);
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                if (callback != null)
                {
                    callback(sprite);
                }
                yield break;
            }
            WWW www = new WWW(imgUrl);
            yield return www;

            // On non-iOS platforms a load error means the callback is never called.
            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                Sprite tsprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
                if (callback != null)
                {
                    callback(tsprite);
                }
            }
        }

        /// <summary>
        /// A non-empty address meta value leaves httpAddrs null. For the listed socket types, four
        /// entries are set, one for each possible status attempt.
        /// </summary>
        void InitHttpAddress()
        {
            string testip = AppConst.GetMetaValueString("address");
            if (!string.IsNullOrEmpty(testip))
            {
                return;
            }
            if (AppConst.socketType == 4 || AppConst.socketType == 2005 || AppConst.socketType == 1011 || AppConst.socketType == 1100)
            {
                httpAddrs = new string[]{"http://gw.gameone.example",
                                "http://203.0.113.10",
                                "http://gw.gametwo.example",
                                "http://gw.gamethree.example"};
            }
            else if (AppConst.socketType == 1010)
            {
                httpAddrs = new string[]{"http://gw-tutu.gameone.example:8081",
                                        "http://gw-tutu.gametwo.example:8081",
                                        "http://gw-tutu.gamethree.example:8081",
                                        "http://gw-tutu.gameone.example:8081"};
            }
        }

        /// <summary>
        /// Entered once from Begin, then again from each watchdog whose attempt did not succeed.
        /// </summary>
        void StartLoadServerVer()
        {
            string txt = "Detecting Server...";
            if (AppConst.isLd() && AppConst.socketType != 299)
            {
                txt = "服务器检测中...";
            }
            // A count of 4 on entry means four attempts already ran, so only the failure tip is
            // shown and the chain stops.
            if (getServerVerCount >= 4)
            {
                txt = "Detecting Server Fail";
                if (AppConst.isLd() && AppConst.socketType != 299)
                {
                    txt = "服务器检测失败";
                }

                StartLoading.Instance.SetLoadTips(txt);
                return;
            }
            if (AppConst.socketType == 4 ||
                AppConst.socketType == 2005 ||
                AppConst.socketType == 1011 ||
                AppConst.socketType == 1010 ||
                AppConst.socketType == 1100)
            {
                // Indexed before the increment: attempt 1 uses entry 0 and attempt 4 uses entry 3.
                if (httpAddrs != null)
                    AppConst.HttpAddress = httpAddrs[getServerVerCount];
            }
            getServerVerCount++;
            // From the second attempt on, the tip shows the attempt number, for example "Detecting
            // Server... 2".
            if (getServerVerCount > 1)
            {
                txt = txt + " " + getServerVerCount;
            }
            StartLoading.Instance.SetLoadTips(txt);
            // Runs after the increment and after httpAddrs, so with isLd, attempt 2 uses game_ip1,
            // attempt 3 game_ip2 and attempt 4 game_ip3 when they are set. Attempt 1 keeps the
            // current HttpAddress.
            if (AppConst.isLd())
            {
                if (getServerVerCount == 2 && !string.IsNullOrEmpty(game_ip1))
                {
                    AppConst.HttpAddress = game_ip1;
                }
                if (getServerVerCount == 3 && !string.IsNullOrEmpty(game_ip2))
                {
                    AppConst.HttpAddress = game_ip2;
                }
                if (getServerVerCount == 4 && !string.IsNullOrEmpty(game_ip3))
                {
                    AppConst.HttpAddress = game_ip3;
                }
            }
            // The watchdog and the loader run in parallel. A late reply from an earlier attempt
            // can still succeed while a newer attempt is pending.
            StartCoroutine(CheckLoadServerVer());
            StartCoroutine(LoadServerVer());
        }
        /// <summary>
        /// Waits 7 seconds, or 30 on the fourth attempt, and retries only if no status reply has
        /// been processed yet.
        /// </summary>
        IEnumerator CheckLoadServerVer()
        {
            float sec = 7;
            if (getServerVerCount == 4)
            {
                sec = 30;
            }
            yield return new WaitForSeconds(sec);
            if (!getServerStateSuccess)
            {
                StartLoadServerVer();
            }
        }
        /// <summary>
        /// Requests the server status with cc and lang. cc is the socketType, except that 21 maps
        /// to 5 and test hosts force 1.
        /// </summary>
        IEnumerator LoadServerVer()
        {
            string lang = PlayerPrefs.GetString("Language");
			int cc = AppConst.socketType;
            if (AppConst.socketType == 21)
            {
                cc = 5;
            }
            //如果web地址改成了测试地址 测试服的
            if (AppConst.HttpAddress.IndexOf("appz.test.gamefour.example") >= 0 || AppConst.HttpAddress.IndexOf("203.0.113.11") >= 0)
            {
                cc = 1;
            }
            string url = AppConst.HttpAddress + "/api/v1/server/status/?cc=" + cc+"&lang="+lang;
            Util.Log(url);
            WWW www = new WWW(url);//
            yield return www;
            // Checked after the request returns, so only the first processed reply fills AppConst.
            if(getServerStateSuccess)
            {
                yield break;
            }
            // A request error is only logged; the watchdog makes the next attempt.
            if (string.IsNullOrEmpty(www.error))
            {
                // The body is MessagePack with the payload under "d". A null payload returns
                // without setting the success flag, which leaves the retry to the watchdog.
                MessagePackObject mpresult = Util.GetFromMsgpackBytes(www.bytes);
                MessagePackObjectDictionary root = mpresult.AsDictionary();
                MessagePackObject msgdata = root["d"];
                MessagePackObjectDictionary ht = msgdata.AsDictionary();
                if (ht == null)
                    yield break;
                getServerStateSuccess = true;
                Util.Log("LoadServerVer:" + msgdata.ToString());
                // An error field, or a cdn_status of 1 below, disables the client and ends the
                // chain. Success is already set by then, so no retry follows.
                if (ht.ContainsKey("error"))
                {
                    string text = ht["error"].AsString();
                    StartLoading.Instance.ClientDisable(text);
                    yield break;
                }

                if (ht.ContainsKey("r_ver"))
                {
                    serverVersion = ht["r_ver"].AsString();
                }
                if (ht.ContainsKey("content"))
                {
                    // The notice text is kept unless the game.notice meta value is 1.
                    AppConst.notices = ht["content"].AsString();
                    int notice = AppConst.GetMetaValueInt("game.notice");
                    if (notice == 1)
                    {
                        AppConst.notices = string.Empty;
                    }
                }
                if (ht.ContainsKey("loading"))
                {
                    // Stored for StartLoadLangTxt, which then skips downloading the language text.
                    loadingLang = ht["loading"].ToString();

                    if (!string.IsNullOrEmpty(loadingLang))
                    {
                        ClientSettings.WriteLangSettingsJson(loadingLang);
                    }
                }
               
                if (ht.ContainsKey("cdn_status"))
                {
                    int status = ht["cdn_status"].AsInt32();
                    if (status == 1)
                    {
                        StartLoading.Instance.ClientDisable(ClientSettings.getMessageByLang("Server_Maintain"));
                        yield break;
                    }
                }
				if(AppConst.socketType == 1)
				{
					// socketType 1 gets a random serverVersion, so each later download URL
					// differs.
					serverVersion = UnityEngine.Random.value+"";
				}
                if (ht.ContainsKey("trial_ver"))
                {
                    AppConst.betaVer = ht["trial_ver"].AsString();
                }

                if (ht.ContainsKey("ver"))
                {
                    AppConst.appVer = ht["ver"].AsString();
                }
                if (ht.ContainsKey("res_ver"))
                {
                    // A res_ver here makes StartLoadAppVer skip version.txt and go straight to
                    // LoadVerSuccess.
                    AppConst.resVer = ht["res_ver"].AsInt32() + "";
                }
				if(ht.ContainsKey("cdn_domain"))
				{
					// The list is rebuilt from each reply that has cdn_domain. For isLd its first
					// entry becomes WebUrl with a trailing slash, and the download URLs append
					// their paths to WebUrl.
					AppConst.cdns = new List<string>();
					IList<MessagePackObject> cdns = ht["cdn_domain"].AsList();
					for(int ii = 0; ii < cdns.Count; ii++)
					{
						string str = cdns[ii].AsString();
						AppConst.cdns.Add(str);
					}
					if(AppConst.isLd() && AppConst.cdns != null && AppConst.cdns.Count > 0)
					{
						AppConst.WebUrl = AppConst.cdns[0]+"/";
					}
				}
                if (ht.ContainsKey("open_gameload"))
                {
                    // socketType 2005, or any socketType up to 4, takes the server value. Types
                    // 301 to 999 always get 1, and other types keep the current value.
                    if (AppConst.socketType == 2005 || AppConst.socketType <= 4)
                    {
                        AppConst.open_gameload = ht["open_gameload"].AsInt32();
                    }
                    if (AppConst.socketType >= 301 && AppConst.socketType < 1000)
                    {
                        AppConst.open_gameload = 1;
                    }
                }
                if (ht.ContainsKey("skus"))
                {
                    int initSku = AppConst.GetMetaValueInt("init_sku");
                    if (initSku == 1)
                    {
                        SDKManager.SdkInitSku(ht["skus"].ToString());
                    }
                }
                // SetCdn runs before SetBeta and SetTest. SetBeta runs only when the installed
                // version equals trial_ver.
                AppConst.SetCdn();
                Util.Log("betaVer:" + AppConst.betaVer + "___appVer:" + AppConst.appVer + "___open_gameload:" + AppConst.open_gameload);
                if (Application.version == AppConst.betaVer)
                {
                    AppConst.SetBeta();
                }

                AppConst.SetTest();

                // Types 301 to 999 that are not on the trial version show the slider.
                if (AppConst.socketType >= 301 && AppConst.socketType < 1000 && AppConst.betaVer != Application.version)
                {
                    StartLoading.Instance.ShowSlider();
                }

                // The ResList map is read only in this case, so GetBetaRes maps names only after
                // this point.
                if (AppConst.IsquaveRelIOSBeta() && string.IsNullOrEmpty(AppConst.extNew))
                {
                    ReadResList();
                }

				// The language step starts only after a successful status reply.
				StartLoadLangTxt();
            }
            else
            {
                Debug.LogError("LoadServerVersion_" + www.error);
            }
        }
        /// <summary>
        /// With loading text from the status reply, it initialises the language and moves on
        /// without counting an attempt. Otherwise it follows the same four-attempt pattern as the
        /// status step.
        /// </summary>
        void StartLoadLangTxt()
        {
			if(!string.IsNullOrEmpty(loadingLang))
			{
				StartLoading.Instance.InitLang();
				StartLoadAppVer();
				return;
			}
            string txt = "language loading...";
            if (AppConst.isLd())
            {
                txt = "语言包加载中...";
            }
            if (getLangTxtCount >= 4)
            {
                txt = "language loading Fail";
                if (AppConst.isLd())
                {
                    txt = "语言包加载失败";
                }

                StartLoading.Instance.SetLoadTips(txt);
                return;
            }

            getLangTxtCount++;
            if (getLangTxtCount > 1)
            {
                // Retries first switch CDN host when AppConst.ReGetCdnHost reports it, so a later
                // attempt can use a refreshed WebUrl.
                if (AppConst.ReGetCdnHost())
                {
                    AppConst.RefreshCdnUrl();
                }
                txt = txt + " " + getLangTxtCount;
            }
            StartLoading.Instance.SetLoadTips(txt);
            StartCoroutine(CheckLoadLangTxt());
            StartCoroutine(LoadLangTxt());
        }
        /// <summary>
        /// Same timing as the status watchdog: 7 seconds, or 30 on the fourth attempt.
        /// </summary>
        IEnumerator CheckLoadLangTxt()
        {
            float sec = 7;
            if (getLangTxtCount == 4)
            {
                sec = 30;
            }
            yield return new WaitForSeconds(sec);
            if (!getLangTxtSuccess)
            {
                StartLoadLangTxt();
            }
        }
        IEnumerator LoadLangTxt()
        {
            // Built from WebUrl and serverVersion, so both come from the status step.
            string url = AppConst.WebUrl + "package/base_loading_lang.txt";
            string listUrl = url + "?v=" + serverVersion;
            Util.LogOnScreen(" 加载语言包_" + listUrl);

            UnityWebRequest www = UnityWebRequest.Get(listUrl);
            yield return www.Send();

            if (getLangTxtSuccess)
            {
                yield break;
            }
            // An error is only logged; the watchdog retries.
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error + "_LoadLangTxt");
                yield break;
            }
            getLangTxtSuccess = true;
            // The text is written to ClientSettings before StartLoading.InitLang runs. The CDN
            // host error count is reset after a successful download.
            ClientSettings.WriteLangSettings(www.downloadHandler.text);
            StartLoading.Instance.InitLang();
            AppConst.cdnHostErrorCount = 0;

            StartLoadAppVer();
        }

        /// <summary>
        /// A resVer already set by the status reply skips the download. Otherwise the step runs up
        /// to four attempts like the others, with the tip text looked up under VERSION_INIT.
        /// </summary>
        void StartLoadAppVer()
        {
			if(!string.IsNullOrEmpty(AppConst.resVer))
			{
				LoadVerSuccess();
				return;
			}
            string txt = ClientSettings.getMessageByLang("VERSION_INIT");
            Util.Log("StartLoadAppVer:" + txt);
            if (getAppVerCount >= 4)
            {
                txt = txt + " Fail";

                StartLoading.Instance.SetLoadTips(txt);
                return;
            }

            getAppVerCount++;
            if (getAppVerCount > 1)
            {
                if (AppConst.ReGetCdnHost())
                {
                    AppConst.RefreshCdnUrl();
                }
                txt = txt + " " + getAppVerCount;

            }
            StartLoading.Instance.SetLoadTips(txt);
            StartCoroutine(CheckLoadAppVer());
            StartCoroutine(LoadAppVer());
        }
        IEnumerator CheckLoadAppVer()
        {

            float sec = 7;
            if (getAppVerCount == 4)
            {
                sec = 30;
            }
            yield return new WaitForSeconds(sec);
            if (!getAppVerSuccess)
            {
                StartLoadAppVer();
            }
        }
        /// <summary>
        /// Downloads version.txt into ClientSettings. An Error key disables the client; otherwise
        /// the bundle and resource version keys become AppConst.appVer and AppConst.resVer.
        /// </summary>
        IEnumerator LoadAppVer()
        {
            Util.LogOnScreen("加载version");
            string url = AppConst.WebUrl + "package/version.txt";
            string listUrl = url + "?v=" + serverVersion;
            UnityWebRequest www = UnityWebRequest.Get(listUrl);
            yield return www.Send();

            if (getAppVerSuccess)
            {
                yield break;
            }
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error + "_LoadAppVer");
                yield break;
            }
            getAppVerSuccess = true;
            AppConst.cdnHostErrorCount = 0;

            ClientSettings.WriteSettings(www.downloadHandler.text);
            if (!string.IsNullOrEmpty(ClientSettings.GetKey("Error")))
            {
                StartLoading.Instance.ClientDisable(ClientSettings.GetKey("Error"));

                yield break;
            }
            string appVer = ClientSettings.GetKey(ClientSettings.BundleVersion);
            string resVer = ClientSettings.GetKey(ClientSettings.ResVersion);

            AppConst.appVer = appVer;
            AppConst.resVer = resVer;
            LoadVerSuccess();
        }
        void LoadVerSuccess()
        {
            string appVer = AppConst.appVer;
            string resVer = AppConst.resVer;

            AppConst.version = "v" + Application.version + "." + resVer;
            InitTapDB();
            InitAppsflyer();
            InitTracking();
            Util.SelfTrackEvent("game_main_start");

            // Updates and Lua bundles are on in players and off in the editor.
            AppConst.UpdateMode = true;
            AppConst.LuaBundleMode = true;

            if (Application.isEditor)
            {
                AppConst.UpdateMode = false;
                AppConst.LuaBundleMode = false;
            }
            Application.targetFrameRate = AppConst.GameFrameRate;
            // 检查版本、应用启动错误  
            Util.LogOnScreen("检测版本设置：" + appVer + "__" + Application.version + "_" + AppConst.UpdateMode + "_" + AppConst.LuaBundleMode + "_" + resVer);
            if (NeedDownLoadApp(appVer))
            {
                //弹窗提示下载app
                StartLoading.Instance.ShowDownLoadPopup();
            }
            else
            {
                // When AppFacade is already started, the loading screen is reset and resource
                // extraction is checked instead of starting the facade again.
                if (AppFacade.isStarted)
                {
                    StartLoading.Instance.Init();
                    GameManager.Instance.CheckExtractResource();
                }
                else
                {
                    AppFacade.Instance.StartUp();
                }
            }
        }
        /// <summary>
        /// 检查App需否要升级
        /// </summary>
        bool NeedDownLoadApp(string appVer)
        {
            bool needDown = false;
            // The editor, a test address from GetTestInfo or an empty server version never asks
            // for a download.
            if (Application.isEditor || !string.IsNullOrEmpty(AppConst.TestAddress))
            {
                return false;
            }
            if (string.IsNullOrEmpty(appVer))
            {
                return false;
            }
            // Only the first two dot parts are compared. Server "1.3.0" against installed "1.2.5"
            // compares "1.3" with "1.2" and asks for a download, while "1.2.9" against "1.2.5"
            // does not.
            string[] vers = appVer.Split('.');
            string[] curVers = Application.version.Split('.');


            string vera = vers[0] + "." + vers[1];
            string verb = curVers[0] + "." + curVers[1];

            int vb = int.Parse(curVers[0]);
            // An installed version whose first part is 900 or more never asks for a download.
            if (vb < 900 && !string.IsNullOrEmpty(appVer) && !vera.Equals(verb))
            {
                needDown = true;
            }
            else
            {
                needDown = false;
            }
            Util.LogOnScreen("检测app版本：" + appVer + "__" + Application.version + "_" + needDown);
            return needDown;
        }
        private static void OnInitComplete()
        {
            Util.LogOnScreen("Success - OnInitComplete");
        }
        /// <summary>
        /// Skipped for socketType 3000 and 4. Otherwise it marks Bugly as initialised and turns on
        /// its exception handler.
        /// </summary>
        void InitBuglySDK()
        {
            if(AppConst.socketType == 3000 || AppConst.socketType == 4)
            {
                return;
            }
            AppConst.boolBuglyInited = true;
            BuglyAgent.InitWithAppId(BuglyAppIDForAndroid);
            BuglyAgent.EnableExceptionHandler();
        }
        /// <summary>
        /// The manager object is parented under this object and registered with AppFacade under its
        /// name. The callback object is a separate root object.
        /// </summary>
        void InitAppsflyer()
        {
            GameObject appsFlyerGo = new GameObject();
            AppsFlyerManager appsFlyerManager = appsFlyerGo.AddComponent<AppsFlyerManager>();
            appsFlyerGo.name = "AppsFlyerManager";
            appsFlyerGo.transform.SetParent(this.gameObject.transform);
            AppFacade.Instance.AddManager("AppsFlyerManager", appsFlyerManager);

            GameObject appsFlyerCallbackGo = new GameObject();
            appsFlyerCallbackGo.AddComponent<AppsFlyerTrackerCallbacks>();
            appsFlyerCallbackGo.name = "AppsFlyerTrackerCallbacks";
        }
        /// <summary>
        /// Only on Android and iOS. It picks an app ID by socketType, checking 4, 2005, 1010 and
        /// 1011 before the range 5 to 1001, with 21 and 23 handled separately inside that range. A
        /// tapdb meta value replaces any choice.
        /// </summary>
        void InitTapDB()
        {
            string resVer = "v" + Application.version + "." + AppConst.resVer;
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                string gameid = "YOUR_TAPDB_APP_ID";
                if (AppConst.socketType == 4 ||
                AppConst.socketType == 2005 ||
                AppConst.socketType == 1010 ||
                AppConst.socketType == 1011)
                {
                    gameid = "YOUR_TAPDB_APP_ID_VN";
                }
                else if (AppConst.socketType >= 5 && AppConst.socketType <= 1001)
                {
                    gameid = "YOUR_TAPDB_APP_ID_INTL";
                    if (AppConst.socketType == 21)
                    {
                        gameid = "YOUR_TAPDB_APP_ID_EU";
                    }
                    else if (AppConst.socketType == 23)
                    {
                        gameid = "YOUR_TAPDB_APP_ID_IND";
                    }
                }
                else if (AppConst.socketType == 2001)
                {
                    gameid = "YOUR_TAPDB_APP_ID_RICH";
                }
                else
                {
                    gameid = "YOUR_TAPDB_APP_ID";
                }
                string tapdb = AppConst.GetMetaValueString("tapdb");
                if (!string.IsNullOrEmpty(tapdb))
                {
                    gameid = tapdb;
                }
                // For socketType 6, the activity's channel is appended to AppConst.PLATFORM: a
                // PLATFORM "x" and channel "y" give "x_y". This happens before the platform is
                // passed to TapDB.
                if (AppConst.socketType == 6)
                {
                    using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                        {
                            string channel = jo.Call<string>("getChannelInfo");
                            if (!string.IsNullOrEmpty(channel))
                            {
                                AppConst.PLATFORM = AppConst.PLATFORM + "_"+channel;
                            }
                        }
                    }
                }
                TapDB.onStart(gameid, AppConst.PLATFORM, resVer, false);
            }
        }
        void InitTracking()
        {
        }
        void InitUCSdk()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                GameObject ucgo = new GameObject();
                ucgo.AddComponent<UCCallbackMessage>();
                ucgo.name = "UCCallbackMessage";
            }
        }
        /// <summary>
        /// A test.txt in persistent data becomes both TestAddress and HttpAddress. A set
        /// TestAddress later stops NeedDownLoadApp from asking for a download.
        /// </summary>
        public void GetTestInfo()
        {
            string hotfixUrl = Application.persistentDataPath + "/" + "test.txt";
            if (File.Exists(hotfixUrl))
            {
                Util.Log(hotfixUrl);
                AppConst.TestAddress = File.ReadAllText(hotfixUrl);
                AppConst.HttpAddress = AppConst.TestAddress;
			}
        }

        /// <summary>
        /// Escape or Home calls Lua's Game.QuitGame once Lua is ready. Before that, the app quits
        /// only when it runs the trial version.
        /// </summary>
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Home))
            {
                if (AppConst.LuaOK)
                {
                    Util.CallMethod("Game", "QuitGame");
                }
                else
                {
                    if (Application.version == AppConst.betaVer)
                    {
                        Application.Quit();
                    }
                }
            }
        }
        /// <summary>
        /// On mobile, the pause state goes to AgentManager and TapDB, then to Lua as the string
        /// "True" or "False" once Lua is ready.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                AgentManager.Pause(pauseStatus);
                if (!pauseStatus)
                {
                    TapDB.onResume();
                }
                else
                {

                    TapDB.onStop();
                }

                Util.Log("OnApplicationPause");
                if (AppConst.LuaOK)
                {
                    Util.CallMethod("Game", "OnApplicationPause", pauseStatus.ToString());
                }
            }
        }

        /// <summary>
        /// Stops the TapDB session when the app quits on mobile.
        /// </summary>
        void OnApplicationQuit()
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                TapDB.onStop();
                Util.Log("OnApplicationQuit");
            }
        }

        #region Asset加载测试
        IEnumerator TestLoad()
        {
            Resources.UnloadUnusedAssets();
            String assetName = "load";
            string abName = assetName + AppConst.ExtName;
            string loadPath = Util.AppContentPath() + abName;
            WWW www = null;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                loadPath = "file://" + loadPath;
            }

            www = new WWW(loadPath);
            Util.Log("loading路径：" + loadPath);
            yield return www;

            GameObject prefab = www.assetBundle.LoadAsset("load") as GameObject;
            www.assetBundle.Unload(false);
            Resources.UnloadUnusedAssets();
            prefab = null;
            Resources.UnloadUnusedAssets();
        }
        #endregion

        /// <summary>
        /// Resolves a fixed host and logs the address family of each result.
        /// </summary>
        void TestIp()
        {
            string host = "appz.ios.gamefive.example";
            IPAddress[] ips = Dns.GetHostAddresses(host);
            if (ips.Length == 0)
            {
                Debug.LogError("host invalid");
                return;
            }
            for (int i = 0; i < ips.Length; i++)
            {
                Util.Log("host:" + host + "  AddressFamily.type  " + ips[i].AddressFamily);
            }
        }
        #region 测试接口域名是否可访问
        /// <summary>
        /// Requests a fixed page and logs its error and text through ErrorLog.
        /// </summary>
        IEnumerator TestApi()
        {
            string testURL = AppConst.HttpAddress + "/api/v1/server/status/";
            testURL = "https://www.facebook.com";
            ErrorLog.Log(testURL);
            WWW www = new WWW(testURL);
            yield return www;
            ErrorLog.Log("www.error:" + www.error);
            ErrorLog.Log("www.text:" + www.text);
        }
        #endregion
        //FB 初始化成功回调
        private void FBInitComplete()
        {
            Util.LogOnScreen("Success - OnInitComplete");
        }

        //FB 相关 开始
        private static void OnHideUnity(bool isGameShown)
        {
            Util.LogOnScreen("Success - Check log for details");
        }
        //FB结束

        void OnDestroy()
        {
        }
    }
}
