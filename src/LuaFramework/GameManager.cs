/*
 * Brings the client from launch to a running Lua game. Init reads the saved auth token and then
 * picks one of three routes: copy the packaged files into the data directory, unzip a bundled
 * archive there, or go straight to comparing local files with the server's files.txt. Missing or
 * changed files are passed to DownLoadHelper. Once they are fetched, or when none are needed,
 * OnResourceInited starts ResManager, then Lua, then base data and fonts, and ends by calling the
 * Lua Game module. StartUpdateResource, its watchdog coroutine and OnUpdateResource share
 * updateResCount and isUpdateRes, which together allow up to four attempts at fetching the list.
 * The class also parses JSON strings from Android handlers, keeps a saved order list in
 * PlayerPrefs and maps resource names to md5-based file names.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Collections;
using System;
using System.IO;
using LuaFramework;
using Bases;

namespace LuaFramework {
public class GameManager : Manager {
    string localVersion;
    /// <summary>
    /// Total server-side bytes of the files queued for download; it is the denominator of the
    /// download progress.
    /// </summary>
    public float updateMaxSize;
    /// <summary>
    /// Set when OnExtractResource runs. OnUpdateResource then queues only the priority 3D models
    /// from 3dmodel/ when open_gameload is 1.
    /// </summary>
    public bool isExtractRes = false;
    /// <summary>
    /// Becomes true once a files.txt request succeeds. Later OnUpdateResource runs then exit, and
    /// the watchdog stops starting new attempts.
    /// </summary>
    private bool isUpdateRes = false;

    /// <summary>
    /// Number of StartUpdateResource attempts. When a call finds it at 4 or more, that call shows a
    /// failure tip and starts nothing.
    /// </summary>
    int updateResCount = 0;
    /// <summary>
    /// Assigned in Init rather than Awake, so it is null until Init has run.
    /// </summary>
    public static GameManager Instance;
    bool prepareEnter = false;
    /// <summary>
    /// Filled by OnThreadCompleted when a threaded download reports back; IsDownOK searches it.
    /// </summary>
    List<string> downloadFiles = new List<string>();
    int prepareTickCount = 0;

    AssetBundle assetObj;
    GameObject go;
    GameObject goInstance;
    /// <summary>
    /// Cache for GetResNameByMd5 so each name is hashed only once.
    /// </summary>
    Dictionary<string, string> resNameByMd5Dict = new Dictionary<string, string>();
    /// <summary>
    /// Maps a local resource name to its absolute path. OnUpdateResource writes the first path seen
    /// for a name, and GetLocalPath fills in names that are missing.
    /// </summary>
    Dictionary<String, String> localPathDict = new Dictionary<String, String>();
    //优先加载3d模型资源 
    private string priorityModelStr = "r101|r102|r103|r104|r105|r106|r107|r108|r109|r110|r111|r112|r201|r202|r203|r204|r205|r206|r207|r208|r209|r210|r211|r212|r213|r214|r215|r216|r301|r302|r303|r304|r305|r306|r307|r308|r309|r310|r311|r312|r313|r314|r315|r316|r317|r318|r319|r320|r445|r503|r10301|r10403|r20301|r401|r402|r403|r407|r410|r411|r413|r414|r415|r416|r417|r422|r423|r424|r427|r430|r431|r487|r10402|r10404|r20402|r20403|r20404|r507|r508|r509|r510|r511|r512|r572";

    /// <summary>
    /// Used instead of priorityModelStr when AppConst.isOverSeas() is false. Each entry becomes
    /// 3dmodel/&lt;entry&gt;.unity3d in OnUpdateResource.
    /// </summary>
    private string priorityModelStrZn = "r101zh|r102zh|r103zh|r104|r105|r106|r107zh|r108|r109|r110|r111|r112|r201zh|r202zh|r203zh|r204zh|r205|r206|r207|r208|r209|r210zh|r211|r212|r213|r214|r215|r216|r301|r302zh|r303|r304zh|r305|r306|r307zh|r308|r309|r310|r311zh|r312|r313|r314|r315|r316|r317|r318|r319|r320zh|r445|r503|r10301|r10403|r20301|r401|r402|r403zh|r407zh|r410|r411|r413|r414|r415|r416|r417|r422|r423|r424|r427zh|r430|r431|r487|r10402|r10404zh|r20402|r20403|r20404|r507zh|r508|r509|r510|r511zh|r512|r572";

    //预处理加载的步数
    int prepareTotal = 90;

    void Awake() {
    }

    /// <summary>
    /// 初始化游戏管理器
    /// </summary>
    public void Init() {
        // Set before anything else runs, because LoadBaseData reaches GetResNameByMd5 through
        // Instance.
        GameManager.Instance = this;
        // Stores the platform language enum as its integer value.
        AppConst.systemLanguage = (int)Application.systemLanguage;
        Util.LogOnScreen("systemLanguage:" + AppConst.systemLanguage);
        // The token is read first so that OnExtractResource can write it back after it rebuilds
        // the data directory.
        GetLocalData();

        DontDestroyOnLoad(gameObject);  //防止销毁自己
        CheckExtractResource();          //释放资源
    }

    private void GetLocalData() {
        AppConst.auth_token = PlayerPrefs.GetString(ClientSettings.AUTH_TOKEN);
    }

    /// <summary>
    /// Updates both AppConst.auth_token and PlayerPrefs. A null or empty token throws before either
    /// is touched.
    /// </summary>
    public void SaveAuthTokenToLocal(string token) {
        if (string.IsNullOrEmpty(token)) {
            throw new Exception("token is Null or Empty:");
        }
        AppConst.auth_token = token;
        PlayerPrefs.SetString(ClientSettings.AUTH_TOKEN, AppConst.auth_token);
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    public void CheckExtractResource() {
        // Local data counts as present only when both the data directory and its files.txt exist.
        bool isExists = Directory.Exists(Util.DataPath) && File.Exists(Util.DataPath + "files.txt");
        Util.Log("gamelog:本地路径：" + Util.DataPath);
        Util.Log("gamelog:检测本地是否有路径" + isExists);

        if (AppConst.socketType == 1100) {      //研发的Mac平台，兼容测试
            isExists = true;
        }

        // For socketType from 301 up to 999, values from the build metadata can override the local
        // check.
        if (AppConst.socketType >= 301 && AppConst.socketType < 1000) {



            // On the beta version the local check is discarded, so the zip route is taken unless
            // zipclose is 1.
            if (Application.version == AppConst.betaVer) {
                isExists = false;

                int zipClose = AppConst.GetMetaValueInt("zipclose");
                if (zipClose == 1) {     //关闭使用zip
                    isExists = true;
                    // Returns straight after scheduling; the update check starts one second later
                    // from OnZipCloseHandler.
                    StartCoroutine(OnZipCloseHandler());
                    return;
                }

                StartLoading.Release_Tips = "正在进入游戏";

                string zipName = AppConst.GetMetaValueString("zipName");

                if (!string.IsNullOrEmpty(zipName) && !isExists) {     //使用zip
                    StartLoadZip(zipName);
                    return;
                }

            } else {
                // On other versions, extract equal to 1 skips copying. Otherwise the zip is used
                // only when no local data exists.
                int extract = AppConst.GetMetaValueInt("extract");
                if (extract == 1) {     //不需要释放
                    isExists = true;
                } else {
                    string zipName = AppConst.GetMetaValueString("zipName");
                    if (!string.IsNullOrEmpty(zipName) && !isExists) {     //直接用zip解压缩
                        StartLoadZip(zipName);
                        return;
                    }
                }
            }
        }

        // Local data is reused as it is, and only the comparison with the server list follows.
        if (isExists) {     //不做释放
            StartUpdateResource();
            return;
        }

        bool useEditorResource = false;      //editor用 Assets/StreamingAssets模拟用release解压后的资源
        if (!Application.isEditor && AppConst.socketType <= 4) {
            useEditorResource = true;
        }
        //Debug打包直接用inhouse解压后的资源
        useEditorResource = false;
        if (useEditorResource) {
            AssetLibLoadHelper.StartLoad();
        } else {
            // Fresh copy of the packaged files into the data directory; ExtractHelper or
            // AndroidExtractHelper continues the work.
            StartCoroutine(OnExtractResource());       //启动释放协成 
        }
    }

    IEnumerator OnZipCloseHandler() {
        yield return new WaitForSeconds(1f);
        StartUpdateResource();
    }

    /// <summary>
    /// 释放资源 to persistentDataPath
    /// </summary>
    IEnumerator OnExtractResource() {
        print("OnExtractResource");
        // Marks this run as a fresh extraction, which limits the later download to priority models
        // when open_gameload is 1.
        isExtractRes = true;
        AppsFlyerManager.Instance.TrackEvent("ag_release_res", null);
        Util.SelfTrackEvent("game_release_res");
        string dataPath = Util.DataPath;  //数据目录
        string resPath = Util.AppContentPath(); //游戏包资源目录

        Util.LogOnScreen("开始释放资源.." + dataPath);

        StartLoading.Instance.SetLoadTips(StartLoading.Release_Tips, 0, 100);
        StartLoading.Instance.PercentTxt.text = string.Empty;

        // The whole data directory is deleted and recreated, so every earlier download or
        // extracted file there is lost.
        if (Directory.Exists(dataPath)) {
            Directory.Delete(dataPath, true);
        }
        Directory.CreateDirectory(dataPath);

        // Writes the token read in GetLocalData back through SaveAuthTokenToLocal after the wipe.
        if (!string.IsNullOrEmpty(AppConst.auth_token)) {     //将token释放到本地数据,以便导出成新包方便girl登录
            SaveAuthTokenToLocal(AppConst.auth_token);
        }

        string infile = resPath + "files.txt";
        string outfile = dataPath + "files.txt";

        if (File.Exists(outfile)) {
            File.Delete(outfile);
        }

        string message = "正在解包文件:>files.txt";
        Util.Log(infile);
        Util.Log(outfile);
        // On Android the packaged files sit inside the APK and cannot be read with File, so WWW
        // reads them instead.
        if (Application.platform == RuntimePlatform.Android) {
            //android下解包
            WWW www = new WWW(infile);
            yield return www;
            if (www.isDone) {
                try {
                    File.WriteAllBytes(outfile, www.bytes);
                } catch (Exception ex) {
                    // Only a write error whose message contains "Disk full" disables the client.
                    // Other write exceptions are caught and nothing more happens.
                    if (ex.Message.IndexOf("Disk full") >= 0) {
                        StartLoading.Instance.ClientDisable("Disk is full,Please Clear Disk");
                    }
                }

            }
            yield return 0;
        } else {
            File.Copy(infile, outfile, true);
        }

        yield return new WaitForEndOfFrame();

        // Each line of the copied list is one packaged file. The slider maximum equals the line
        // count, e.g. 300 lines gives a range of 0–300.
        string[] files = File.ReadAllLines(outfile);

        StartLoading.Instance.slider.minValue = 0;
        StartLoading.Instance.slider.maxValue = files.Length;

        if (Application.platform == RuntimePlatform.Android) {
            AndroidExtractHelper.StartExtracter(files);
        } else {
            ExtractHelper.StartExtracter(files);
        }
    }

    //开始资源
    public void StartUpdateResource() {

        // The iOS beta check skips the server list entirely and goes straight to resource
        // initialisation.
        if (AppConst.IsquaveRelIOSBeta()) {
            OnResourceInited();
            return;
        }

        string sltip = StartLoading.Check_Loading;
        // Attempts are capped at four. Once the cap is reached, the tip ends with " Fail" and no
        // further attempt is started.
        if (updateResCount >= 4) {
            StartLoading.Instance.SetLoadTips(sltip + " Fail", 0, 100);
            return;
        }
        // The tracking events fire only on the first attempt.
        if (updateResCount == 0) {
            Util.SelfTrackEvent("game_update_res");
            AppsFlyerManager.Instance.TrackEvent("ag_update_res2", null);
        }

        updateResCount++;

        // From the second attempt on, the CDN host may be refreshed and the attempt number is
        // appended, e.g. the tip followed by "  2".
        if (updateResCount > 1) {
            if (AppConst.ReGetCdnHost()) {
                AppConst.RefreshCdnUrl();
            }
            sltip = sltip + "  " + updateResCount;
        }

        if (AppConst.IsquaveRelIOSBeta()) {
            sltip = "正在进入游戏";
        }

        StartLoading.Instance.SetLoadTips(sltip, 0, 100);
        StartLoading.Instance.PercentTxt.text = string.Empty;

        // The watchdog and the actual update run side by side. If the list has not arrived when
        // the watchdog wakes, a new attempt begins, and the isUpdateRes checks let only the first
        // run that gets the list carry on.
        StartCoroutine(CheckUpdateResource());
        StartCoroutine(OnUpdateResource());
    }

    /// <summary>
    /// Waits 12 seconds, or 30 on the fourth attempt. Traced: attempts 1–4 each get a watchdog, and
    /// the fifth call, made after the 30-second wait, finds the count at 4 and shows the failure
    /// tip.
    /// </summary>
    IEnumerator CheckUpdateResource() {
        float sec = 12;
        if (updateResCount == 4) {
            sec = 30;
        }
        yield return new WaitForSeconds(sec);
        if (!isUpdateRes) {
            StartUpdateResource();
        }
    }

    /// <summary>
    /// 启动更新资源
    /// </summary>
    /// 
    public IEnumerator OnUpdateResource() {
        // Another run has already received the list.
        if (isUpdateRes) {
            yield break;
        }
        string dataPath = Util.DataPath;  //数据目录
        string url = AppConst.WebUrl + "StreamingAssets/";

        string message = string.Empty;
        // The server version goes in the query string so that cached lists change with each
        // version. Beta builds and socketType 2 use a timestamp instead.
        string listUrl = url + "files.txt?v=" + Main.serverVersion;
        if (AppConst.betaVer == Application.version || AppConst.socketType == 2) {
            listUrl = url + "files.txt?v=" + DateTime.Now.ToString("yyyymmddhhmmss");
        }

        Util.Log("开始更新：" + listUrl);
        WWW www = new WWW(listUrl);
        yield return www;

        // Checked again after the wait, because a parallel run started by the watchdog may have
        // received the list in the meantime.
        if (isUpdateRes) {
            yield break;
        }

        // isUpdateRes stays false here, so the pending watchdog starts another attempt.
        if (!string.IsNullOrEmpty(www.error)) {
            Util.Log(www.error);
            OnUpdateFailed(string.Empty);
            yield break;
        }

        if (!Directory.Exists(dataPath))
            Directory.CreateDirectory(dataPath);

        // Set before parsing so that parallel runs and the watchdog stop at once.
        isUpdateRes = true;

        // Local md5 records have to be loaded before GetLocalRes is called below.
        Md5Manager.InitLocal();

        string filesText = www.text;
        string[] files = filesText.Split('\n');
        int i = 0;
        List<string[]> updateFiles = new List<string[]>();
        updateMaxSize = 0;

        List<String> priorityModels = null;


        for (i = 0; i < files.Length; i++) {
            if (string.IsNullOrEmpty(files[i])) continue;
            // Each non-empty line has the form name|md5|size.
            string[] keyValue = files[i].Split('|');            //文件|md5|大小


            string f = keyValue[0];     //r001_md5.unity3d


            // When names are changed, files are stored under the md5-derived name. keyValue[0],
            // the listed name, is still passed to Md5Manager and to the download entry.
            if (AppConst.IsChangeResName()) {
                f = GetResNameByMd5(keyValue[0]);
            }

            string path = (dataPath + f).Trim();
            // Entries whose full path falls outside dataPath, such as ones containing "../", are
            // skipped.
            if (!IsInsideFolder(dataPath, path)) {
                Util.Log("skip res outside data path:" + f);
                continue;
            }
            if (!localPathDict.ContainsKey(f)) {
                localPathDict.Add(f, path);
            }

            string dir = Path.GetDirectoryName(path);

            if (!Directory.Exists(dir)) {
                Directory.CreateDirectory(dir);
            }

            string fileUrl = url + f;

            // A missing file is always queued. An existing file is queued when its md5 or size
            // differs from the server's. With no local record, localMd5 is empty and locSize is 0,
            // so e.g. md5 "abc" with size 1024 is queued.
            bool canUpdate = !File.Exists(path);
            int serSize =  int.Parse(keyValue[2]);
            string serverMd5 = keyValue[1].Trim();
            Md5Manager.AddServer(f, serverMd5, serSize.ToString(), keyValue[0]);
            if (!canUpdate) {
                string localMd5 = string.Empty;
                int locSize = 0;
                UpdateResInfo info = Md5Manager.GetLocalRes(f);
                if(info!= null) {
                    localMd5 = info.md5;
                    locSize = (int)Util.sizefile(path);
                }
                canUpdate = !serverMd5.Equals(localMd5) || !(serSize == locSize);
            }

            // On a fresh extraction with open_gameload 1, any file under 3dmodel/ that is not in
            // the priority list stays unqueued, even if it is missing.
            if(AppConst.open_gameload == 1 && isExtractRes && f.IndexOf("3dmodel/") >= 0) {
                // The priority list is built once per run, on the first 3dmodel/ entry, and mapped
                // to md5 names when renaming is on.
                if(priorityModels == null) {
                    priorityModels = new List<String>();
                    string[] priorityArray = null;
                    if(AppConst.isOverSeas()) {
                        priorityArray = priorityModelStr.Split('|');
                    } else {
                        priorityArray = priorityModelStrZn.Split('|');
                    }
                    string each = string.Empty;
                    for(int c = 0; c < priorityArray.Length; c++) {
                        each = "3dmodel/"+ priorityArray[c] + ".unity3d";
                        if (AppConst.IsChangeResName()) {
                            each = GetResNameByMd5(each);
                        }
                        priorityModels.Add(each);
                    }
                }
                if(priorityModels.Contains(f) == false) {
                    canUpdate = false;
                }
            }

            if (canUpdate) {
                // Field order is local name, URL, local path, md5, size text and listed name; the
                // download entry is built in this order.
                updateFiles.Add(new string[] { f, fileUrl, path, keyValue[1].Trim(), keyValue[2], keyValue[0]});
                updateMaxSize += serSize;
            }
        }

        Util.Log("maxSize:" + updateMaxSize + "_count:" + updateFiles.Count + "_" + AppConst.UpdateMode);

        // With UpdateMode off, nothing is downloaded, but Md5Manager still holds the server
        // entries compared above.
        if (AppConst.UpdateMode == false) {
            OnResourceInited();
            yield break;
        }

        if (updateFiles.Count == 0) {
            OnResourceInited();
            yield break;
        }

        // Converts bytes to megabytes rounded to two places, e.g. 1572864 becomes 1.5.
        float maxSize = (float)Math.Round(updateMaxSize / 1048576.0f, 2);

        if (!AppConst.IsquaveRelIOSBeta()) {
            StartLoading.Instance.SetLoadTips(StartLoading.UpdateRes_Tips + 0 + "%  " + maxSize + "M", 0f, updateMaxSize);
        }

        // Wrapped in a delegate so that NoWifi can receive it instead of running it at once.
        Action DoUpdateLoad = delegate()
        {
            Util.Log("DoUpdateLoad");
            DownLoadHelper loadHelper = DownLoadHelper.GetLoadHelper();

            System.Action onProgress = delegate()
            {
                // Percent of bytes loaded, capped at 100; e.g. 2621440 of 5242880 shows "50.00%".
                // Both slider values are divided by 100, which keeps their ratio.
                float pp = 100 * loadHelper.totalByteLoad / updateMaxSize;
                if (pp > 100)
                    pp = 100;
                string speedStr = pp.ToString("#0.00");
                if (!AppConst.IsquaveRelIOSBeta()) {
                    StartLoading.Instance.SetLoadTips(StartLoading.UpdateRes_Tips + speedStr + "%  "
                        + maxSize + "M    "
                        + loadHelper.speed + "KB/S", loadHelper.totalByteLoad / 100f, updateMaxSize / 100);
                }
            };
            // Resets the preload bar, moves on to resource initialisation and removes the helper's
            // GameObject.
            System.Action onComplete = delegate()
            {
                SetPreLoadTips(0f, 1.0f);
                OnResourceInited();
                Destroy(loadHelper.gameObject);
            };
            loadHelper.StartLoad(updateFiles, onProgress, onComplete);
        };

        // If NoWifi returns true, it has been given DoUpdateLoad and this coroutine ends here;
        // otherwise the download starts at once.
        if (StartLoading.Instance.NoWifi(DoUpdateLoad, maxSize)) {
            yield break;
        }
        DoUpdateLoad();
    }

    /// <summary>
    /// Resolves both paths to full form and compares them as an ordinal prefix. A separator is
    /// appended to the root so that "/data/res" does not match "/data/resX/a". An empty base means
    /// the current directory, and any exception from path resolution returns false.
    /// </summary>
    private static bool IsInsideFolder(string baseDir, string path) {
        try {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString())) {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.Ordinal);
        } catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// Returns false only when the exception message contains "Disk full". Other write errors are
    /// logged, and the method still returns true.
    /// </summary>
    public bool SaveFile(string path, byte[] bytes) {
        bool isSuccess = true;
        try {
            File.WriteAllBytes(path, bytes);
        }
        catch (Exception ex) {
            Util.Log(ex.Message);
            if (ex.Message.IndexOf("Disk full") >= 0) {
                isSuccess = false;
                StartLoading.Instance.ClientDisable("Disk is full,Please Clear Disk");
            }
        }

        return isSuccess;
    }

    void OnUpdateFailed(string file) {
        // OnUpdateResource passes an empty file, so the message then ends with ">".
        string message = "更新失败!>" + file;
        facade.SendMessageCommand("UpdateMessage", message);
    }

    bool IsDownOK(string file) {
        return downloadFiles.Contains(file);
    }

    /// <summary>
    /// Queues a thread event carrying the URL and file. Its completion is reported to
    /// OnThreadCompleted, which records the file so that IsDownOK can find it.
    /// </summary>
    void BeginDownload(string url, string file) {     //线程下载
        

        object[] param = new object[] { url, file };

        ThreadEvent ev = new ThreadEvent();
        ev.Key = NotiConst.UPDATE_DOWNLOAD;
        ev.evParams.AddRange(param);
        ThreadManager.AddEvent(ev, OnThreadCompleted);   //线程下载
    }



    /// <summary>
    /// 线程完成
    /// </summary>
    /// <param name="data"></param>
    void OnThreadCompleted(NotiData data) {
        switch (data.evName) {
            // Extraction completions are ignored; only finished downloads are recorded.
            case NotiConst.UPDATE_EXTRACT:  //解压一个完成
                break;
            case NotiConst.UPDATE_DOWNLOAD:
                downloadFiles.Add(data.evParam.ToString());
                break;
        }
    }
    

    /// <summary>
    /// Unzips the packaged archive into the data directory on the main thread and saves each entry.
    /// Success is judged only by whether files.txt exists afterwards, and on failure startup goes
    /// no further from here.
    /// </summary>
    void StartLoadZip(string zipName) {
        StartLoading.Instance.SetLoadTips("正在解压资源，请稍等...", 0, 100);
        string srcPath = Util.AppContentPath()+ zipName;
        string endPath = Util.DataPath;  //数据目录
        List<ZipFileInfo> files = ZipHelper.UnZipResFile(srcPath, endPath, null);
        Debug.Log("StartLoadZip:files.Count:" + files.Count);
        for (int i = 0; i < files.Count; i++) {
            files[i].Save();
        }

        if (File.Exists(Util.DataPath + "files.txt")) {
            Util.Log("StartLoadZip:解压成功");
            StartUpdateResource();
        } else {
            Util.Log("StartLoadZip:解压失败");
        }
    }

    public void OnResourceInited() {
        Util.Log("OnResourceInited");
        // Continues in OnInitialize once ResManager has loaded "StreamingAssets".
        ResManager.Initialize("StreamingAssets", delegate () {
            OnInitialize();
        });
    }

    void OnInitialize() {
        if (AppConst.socketType == 1100) {
            // For socketType 1100, zip entry names are decoded as UTF-8.
            ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = System.Text.Encoding.UTF8.CodePage;
        }

        prepareEnter = true;
        AppsFlyerManager.Instance.TrackEvent("ag_lua_start", null);
        Util.SelfTrackEvent("game_lua_start");
        StartLoading.Instance.SetLoadTips(ClientSettings.getMessageByLang("LUA_INIT", string.Empty), 0, 100);
        Md5Manager.GetLocalMd5();
        // Once Lua is ready: run the Game script, initialise the SDK and call Game.Start. When Lua
        // does not load base data itself, C# loads it and then the font set.
        LuaManager.InitStart(delegate () {
            LuaManager.DoFile("Logic/Game");			//加载游戏
            SDKManager.InitSDK();
            Util.CallMethod("Game", "Start"); 			//初始化完成
            if (AppConst.loadBaseDataInLua == false) {
                LoadBaseData(delegate () {
                    LoadFontSet();
                });
            }
            // The static initialize flag turns true only after this Lua startup callback has run.
            initialize = true;
        });
    }

    void OnPoolGetElement(TestObjectClass obj) {
        Util.Log("OnPoolGetElement--->>>" + obj);
    }

    void OnPoolPushElement(TestObjectClass obj) {
        Util.Log("OnPoolPushElement--->>>" + obj);
    }

    public void UnZipBaseData(string fileName) {
        ZipHelper.UnZipBaseData(Util.DataPath + fileName);
    }

    /// <summary>
    /// 载入配置数据
    /// </summary>
    void LoadBaseData(System.Action loadBack) {
        // These cases fetch base data over HTTP; every other case unzips a local basedata file.
        if (AppConst.socketType == 1 || Application.isEditor || AppConst.socketType == 2010 || AppConst.WebUrl.IndexOf("http://192.168.1.147/appz/cdn/assets/Zworld/") >= 0) {
            StartCoroutine(LoadBaseDataFromCdn(loadBack));
        } else {
            string basedataName = "basedata.txt";

            // The file name goes through the same md5 renaming as the downloaded files, or the
            // beta name mapping.
            if (AppConst.IsChangeResName()) {
                basedataName = Instance.GetResNameByMd5(basedataName);
            } else if(AppConst.IsquaveRelIOSBeta()) {
                basedataName = Main.Instance.GetBetaRes(basedataName);
            }
            string path = Util.DataPath + basedataName;
            if (Application.platform == RuntimePlatform.WindowsPlayer) {
                path = Util.GetRelativePath() + basedataName;
                path = path.Replace("file://", string.Empty);
            }
            Util.LogOnScreen("basedataPath:" + path);
            ZipHelper.UnZipBaseData(path);
            if (loadBack != null) {
                loadBack();
            }
        }
    }

    /// <summary>
    /// Chooses the download source from socketType, writes the file to the data directory and
    /// unzips it. On a request error nothing is written, but the unzip and loadBack still run on
    /// whatever file is already there.
    /// </summary>
    IEnumerator LoadBaseDataFromCdn(System.Action loadBack) {
        string path = "http://192.168.1.147/appz/cdn/assets/Zworld/basedata.txt";
        if (AppConst.socketType == 4) {
            path = "http://192.168.1.147/appz/cdn/assets/Zworld/basedata.txt";
        } else if (AppConst.socketType >= 5 && AppConst.socketType <= 1001) {    //Android release
            path = "http://cdn.game-release.example/assets/ReleaseLd/StreamingAssets/basedata.txt";
        } else if (AppConst.socketType == 2001) {    //MhtIOS正式
            path = "http://cdn.game-release.example/assets/MhtIOS/StreamingAssets/basedata.txt";
        } else if (AppConst.socketType == 2005) {    //oversesIOS正式
            path = "http://cdn.game-release.example/assets/OverseasIOS/StreamingAssets/basedata.txt";
        }

        if (AppConst.WebUrl.IndexOf("http://192.168.1.147/appz/cdn/assets/Zworld/") >= 0) {
            path = "http://192.168.1.147/appz/cdn/assets/Zworld/basedata.txt";
        }
        Util.Log("LoadBaseDataFromCdn:" + path);
        WWW request = new WWW(path);
        yield return request;
        string basedataPath = Util.DataPath + "basedata.txt";
        if (Application.platform == RuntimePlatform.WindowsPlayer) {
            basedataPath = Util.GetRelativePath() + "basedata.txt";
            basedataPath = basedataPath.Replace("file://", string.Empty);
        }
        Util.LogOnScreen("basedataPath:" + basedataPath);
        if (!string.IsNullOrEmpty(request.error)) {
            Util.LogOnScreen("加载配置数据错误");
        } else {
            File.WriteAllBytes(basedataPath, request.bytes);
        }
        // Waits briefly between writing the file and unzipping it.
        yield return new WaitForSeconds(0.1f);
        ZipHelper.UnZipBaseData(basedataPath);

        Util.LogOnScreen("加载配置数据完成");
        if (loadBack != null) {
            loadBack();
        }
    }

    /// <summary>
    /// A timestamp query avoids cached copies. On success AppConst.notices holds the text; errors
    /// leave it unchanged.
    /// </summary>
    IEnumerator LoadNotices() {

        string url = AppConst.WebUrl + "package/notices.txt";
        string random = DateTime.Now.ToString("yyyymmddhhmmss");
        string noticesUrl = url + "?v=" + random;
        WWW request = new WWW(noticesUrl);
        yield return request;
        if (!string.IsNullOrEmpty(request.error)) {
            yield break;
        } else {
            AppConst.notices = request.text;
        }
    }

    /// <summary>
    /// The parameters shadow the fields of the same name. Example: 45 of 90 gives 50%. On the iOS
    /// beta a second call replaces the text with one that has no percent.
    /// </summary>
    public void SetPreLoadTips(float prepareTickCount, float prepareTotal) {
        int cent = (int)((prepareTickCount / prepareTotal) * 100);
        StartLoading.Instance.SetLoadTips(StartLoading.Loading_Tips + cent + "%", prepareTickCount, prepareTotal);
        if(AppConst.IsquaveRelIOSBeta()) {
            StartLoading.Instance.SetLoadTips(StartLoading.Loading_Tips, prepareTickCount, prepareTotal);
        }
    }

    void PrepareLoad() {
    }

    public void LoadFontSet() {
        // Each child of the FontSet prefab is one set with Bold and Regular Text children. Its
        // fonts are stored under the set's name, keyed by each Text object's name. A set name
        // already present is left unchanged, and FontSetComplete then hands control to Lua.
        ResManager.LoadPrefab("common", "FontSet", delegate (UnityEngine.Object[] objs) {
            GameObject fonts = objs[0] as GameObject;
            int num = fonts.transform.childCount;
            for (int i = 0; i < num; i++) {
                Transform sp = fonts.transform.GetChild(i);
                Text bold = Util.Child(sp, "Bold").GetComponent<Text>();
                Text regular = Util.Child(sp, "Regular").GetComponent<Text>();
                if (!LuaBehaviour.fonts.ContainsKey(sp.name)) {
                    LuaBehaviour.fonts[sp.name] = new Dictionary<string, Font>();
                    LuaBehaviour.fonts[sp.name][bold.name] = bold.font;
                    LuaBehaviour.fonts[sp.name][regular.name] = regular.font;
                }
                Util.Log(sp.name + "__" + bold.name + "__" + regular.name);
            }
            
            FontSetComplete();
        });
    }

    public void FontSetComplete() {
        Util.SelfTrackEvent("game_lua_ok");

        // Lua's Game.ShowLoad and Game.PrepareLoad run in this order once fonts are registered.
        Util.CallMethod("Game", "ShowLoad");
        Util.CallMethod("Game", "PrepareLoad");          
    }

    public void PrepareEnd() {
        StartLoading.Instance.HidLoadTips();
    }

    public void CreateLoad() {
        // Clears loadDisposed, then builds the StartLoading view from the "Load" and "SystemTips"
        // children of the object tagged ForwardCamera.
        StartLoading.loadDisposed = false;
        GameObject loading = Util.Child(GameObject.FindWithTag("ForwardCamera"), "Load");
        GameObject systemTips = Util.Child(GameObject.FindWithTag("ForwardCamera"), "SystemTips");
        new StartLoading(loading, systemTips);
    }

    public void LoadDispose() {
        if (StartLoading.Instance != null) {
            StartLoading.Instance.Dispose();
        }
    }

    void AndroidMessage(string msg) {
        //提示消息
        Util.LogOnScreen(msg);
    }

    void AndroidJsonData(string msg) {
        // The integer "event" field picks the NetworkManager event, and the raw JSON is passed
        // along with it.
        MyJson.IJsonNode jRoot = MyJson.Parse(msg);
        int evid = jRoot.Get("event").AsInt();
        NetworkManager.AddEvent(evid, msg);
    }

    void AndroidToLua(string msg) {
        MyJson.IJsonNode jRoot = MyJson.Parse(msg);
        string cmd = jRoot.Get("cmd").AsString();
        // Verify messages are saved before the raw message goes to Lua.
        if (!string.IsNullOrEmpty(cmd) && cmd.Equals("ANDROID_MESSAGE_VERIFY")) {
            SaveGoogleOrder(msg);
        }
        Util.CallMethod("AndroidManager", "ReceiveMsg", msg);
        
    }

    void GoogleLoginBack(string msg) {
        PlayGames.NewSignCallback(msg);
    }

    /// <summary>
    /// Keeps a JSON array of order messages under the PlayerPrefs key "GoogleOrder". A message
    /// whose orderId is already stored is dropped; e.g. saving order "A" twice leaves one entry.
    /// </summary>
    void SaveGoogleOrder(string msg) {
        string saveOrderStr = PlayerPrefs.GetString("GoogleOrder");
        MyJson.IJsonNode jRoot = MyJson.Parse(msg);
        string orderId = jRoot.Get("orderId").AsString();
        MyJson.JsonNode_Array jarr;
        if (string.IsNullOrEmpty(saveOrderStr)) {
            jarr = new MyJson.JsonNode_Array();
        } else {
            jarr = MyJson.Parse(saveOrderStr) as MyJson.JsonNode_Array;
            foreach (MyJson.IJsonNode node in jarr) {
                string cbId = node.Get("orderId").AsString();
                if (!string.IsNullOrEmpty(cbId) && cbId.Equals(orderId)) {
                    return;
                }
            }

        }

        jarr.AddArrayValue(jRoot);
        string saveStr = jarr.ToString();
        PlayerPrefs.SetString("GoogleOrder", saveStr);
        Util.Log("c#GoogleOrder Save:" + saveStr);
    }

    /// <summary>
    /// With renaming on, "3dmodel/r101.unity3d" becomes "3dmodel/" + md5 of the name plus extNew +
    /// "." + extNew. Only the first path segment is kept, and results are cached.
    /// </summary>
    public string GetResNameByMd5(string resName) {
        if (!AppConst.IsChangeResName()) {
            return resName;
        }

        if (!resNameByMd5Dict.ContainsKey(resName)) {
            if (resName.IndexOf("/") >= 0) {
                string[] arr = resName.Split('/');
                resNameByMd5Dict[resName] = arr[0] + "/" + Util.md5(resName + AppConst.extNew) + "." + AppConst.extNew;
            } else {
                resNameByMd5Dict[resName] = Util.md5(resName + AppConst.extNew) + "." + AppConst.extNew;
            }
        }

        return resNameByMd5Dict[resName];
    }

    /// <summary>
    /// A path already stored by OnUpdateResource is returned as is. Otherwise DataPath + "/" + the
    /// mapped name is cached and returned.
    /// </summary>
    public string GetLocalPath(string resName) {
        string resMd5 = GetResNameByMd5(resName);
        if (!localPathDict.ContainsKey(resMd5)) {
            localPathDict[resMd5] = Util.DataPath +"/"+ resMd5;
        }
        return localPathDict[resMd5];
    }

    void Update() {
        // Advances TickManager once per frame.
        TickManager.Update();
    }

    public void ReLoad() {
        ErrorLog.Instance.Clear();
        Main.Instance.Begin();
    }

    void OnDestroy() {
        // Releases the network and Lua managers when this object is destroyed.
        if (NetManager != null) {
            NetManager.Unload();
        }
        if (LuaManager != null) {
            LuaManager.Close();
        }

        Util.Log("~GameManager was destroyed");
    }

    void OnGUI() {
    }

    /// <summary>
    /// Loads the "heroteam" bundle from the relative path and instantiates its HeroTeamPanel prefab
    /// when the bundle loads.
    /// </summary>
    IEnumerator StartLoad() {
        string url = Util.GetRelativePath() + ResManager.GetRealAssetPath("heroteam");
        Util.Log(url);
        UnityWebRequest request = UnityWebRequest.GetAssetBundle(url);
        yield return request.Send();

        assetObj = DownloadHandlerAssetBundle.GetContent(request);

        if (assetObj != null) {
            go = assetObj.LoadAsset("HeroTeamPanel") as GameObject;
            goInstance = Instantiate(go);
        }
    }

    public void goComment() {
    }

    protected static bool initialize = false;
}
}
