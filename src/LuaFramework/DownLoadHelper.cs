/*
 * Downloads a list of resource files from the current CDN host into local paths. By default it
 * runs up to five UnityWebRequest downloads at once from Unity's Update loop; a WebClient path
 * through LoadThreadList is used instead when isThreadLoad is set. StartLoad turns each file
 * description into a LoadInfo, sorts them and arms the helper. Update then moves items from the
 * pending queue into the active list and ticks each one, and LoadInfo reports back through
 * LoadInfoFinish, LoadInfoError and UpdateTotalLoadSize. Finished files are recorded through
 * Md5Manager, which is saved periodically and at the end; once every file has finished, the
 * completion callback runs and the component disables itself.
 */
using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using System.ComponentModel;
using MsgPack;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace LuaFramework
{
    class DownLoadHelper : MonoBehaviour
    {
        /// <summary>
        /// Pending queue, sorted once in StartLoad and consumed from index 0; LoadInfoError appends
        /// a failed item to its end, so retries run after everything still waiting.
        /// </summary>
        List<LoadInfo> allLoadInfos;
        /// <summary>
        /// Requests in flight; Update tops it up to five entries, and LoadInfoFinish or
        /// LoadInfoError remove entries as they end.
        /// </summary>
        List<LoadInfo> loadingList;
        public int totalCount;
        /// <summary>
        /// Counts every finished file, failed ones included, so completion is reached once each of
        /// totalCount files has finished either way.
        /// </summary>
        public int loadCount;
        /// <summary>
        /// Set by StartLoad and cleared on completion; in normal mode Update does nothing while it
        /// is false.
        /// </summary>
        bool isStart;

        System.Action loadUpdate;
        System.Action loadComplete;
        public bool ShowLog;
        public float totalByteLoad = 0f;//已经加载的数据字节数

        /// <summary>
        /// 加载是否发生错误
        /// </summary>
        public bool isError = false;

        float saveTime;//存储md5上一个存储时间

        /// <summary>
        /// Zero means no host switch is pending; otherwise the Time.time at which Update switches
        /// the CDN host, and no new requests start until then.
        /// </summary>
        public float changeHostTime = 0f;
        public List<string> errorCdnList;

        /// <summary>
        /// Value of loadCount at the last Md5Manager save, used to skip saves when nothing new has
        /// finished.
        /// </summary>
        public int countWhenSave = 0;
        public int errorCount;//错误总次数
        /// <summary>
        /// Successful finishes only; it drives the progress events and the completion bucket.
        /// </summary>
        public int correctCount;

        /// <summary>
        /// Time and byte total of the last speed sample; see Update.
        /// </summary>
        float speedCheckTime;
        float speedCheckSize;

        /// <summary>
        /// Download speed in KB per second over the last sample interval.
        /// </summary>
        public int speed;

        /// <summary>
        /// Next progress percentage to report; it moves from 5 to 50 to 100 and then stays at 100.
        /// </summary>
        int proTrack = 5;
        float startTime;

        /// <summary>
        /// 用多线程的方式启动下载
        /// </summary>
        bool isThreadLoad = false;
        List<LoadThreadList> ths;
        /// <summary>
        /// Names of the first-priority files, removed as each one finishes.
        /// </summary>
        List<string> mustBeLoads;

        /// <summary>
        /// Creates a GameObject carrying this component; nothing downloads until StartLoad is
        /// called, because Update is idle while isStart is false.
        /// </summary>
        public static DownLoadHelper GetLoadHelper()
        {
            GameObject go = new GameObject();
            go.name = "DownLoadHelper";
            DownLoadHelper helper = go.AddComponent<DownLoadHelper>();
            return helper;
        }

        /// <summary>
        /// Kept in PlayerPrefs, so it counts StartLoad calls across sessions; here it is only
        /// logged.
        /// </summary>
        int UserStartLoadCount;
        /// <summary>
        /// Each entry needs six strings: resource name, URL, local path, md5, size as integer text
        /// and source name. A non-integer size makes int.Parse throw. The URL is handed to
        /// LoadInfo, but LoadInfo.StartLoad builds its own from AppConst.WebUrl.
        /// </summary>
        public void StartLoad(List<string[]> files, System.Action loadUpdate, System.Action loadComplete)
        {
            UserStartLoadCount = PlayerPrefs.GetInt("UserStartLoadCount");
            UserStartLoadCount += 1;
            PlayerPrefs.SetInt("UserStartLoadCount", UserStartLoadCount);

            startTime = Time.time;
            AppsFlyerManager.Instance.TrackEvent("ag_res_start_load", null);
            if (AppConst.open_gameload == 1 && GameManager.Instance.isExtractRes)
            {
                AppsFlyerManager.Instance.TrackEvent("ag_res_start_load_1", null);
            }
            this.loadUpdate = loadUpdate;
            this.loadComplete = loadComplete;

            allLoadInfos = new List<LoadInfo>();
            loadingList = new List<LoadInfo>();
            errorCdnList = new List<string>();
            mustBeLoads = new List<string>();
            for (int i = 0; i < files.Count; i++)
            {
                LoadInfo info = new LoadInfo(files[i][0], files[i][1], files[i][2], files[i][3], int.Parse(files[i][4]), this);
                info.sourceName = files[i][5];
                info.index = i;
                // basedata.txt and game_lua get order 1, 3dmodel/ paths get 9 and all else 2. Sort
                // uses LoadInfo.CompareTo: lower order first, and larger files first within one
                // order, so two order-2 files of 500 and 100 bytes start with the 500-byte one.
                if (info.resName.IndexOf("basedata.txt") >= 0 || info.resName.IndexOf("game_lua") >= 0)
                {
                    mustBeLoads.Add(info.resName);
                    info.order = 1;
                }
                else if (info.resName.IndexOf("3dmodel/") >= 0)
                {
                    info.order = 9;
                }
                else
                {
                    info.order = 2;
                }
                allLoadInfos.Add(info);
            }

            allLoadInfos.Sort();

            // With an empty list, the first Update sees 0 >= 0 and completes at once; proc is then
            // 0/0 = NaN, every comparison fails and the name stays "_1.0".
            totalCount = files.Count;

            isStart = true;
            saveTime = Time.time;
            Util.Log("allLoadInfos:" + allLoadInfos.Count+"__"+ UserStartLoadCount);
            // Items are dealt round-robin by index, e.g. seven items give indices 0,3,6 / 1,4 /
            // 2,5; only list1 is handed to a LoadThreadList here.
            if (isThreadLoad)
            {
                int oneCount = (int)((float)allLoadInfos.Count / 3);
                List<LoadInfo> list1 = new List<LoadInfo>();
                List<LoadInfo> list2 = new List<LoadInfo>();
                List<LoadInfo> list3 = new List<LoadInfo>();
                for (int i = 0; i < allLoadInfos.Count; i++)
                {
                    if (i % 3 == 0)
                    {
                        list1.Add(allLoadInfos[i]);
                    }
                    else if (i % 3 == 1)
                    {
                        list2.Add(allLoadInfos[i]);
                    }
                    else
                    {
                        list3.Add(allLoadInfos[i]);
                    }
                }

                ths = new List<LoadThreadList>();
                if (list1.Count > 0 )
                {
                    ths.Add(new LoadThreadList(list1, 1));
                }

                for (int i = 0; i < ths.Count; i++)
                {
                    ths[i].StartLoad();
                }
            }
        }

        void Update()
        {
            if (isThreadLoad)
            {
                UpdateThreadLoad();
                return;
            }
          
            // Normal mode runs only after StartLoad and while no disk error is flagged.
            if (isStart && !isError)
            {
                int count = 0;
                if (changeHostTime == 0)
                {
                    // Scheduling runs only while no host switch is pending; the count check stops
                    // the loop after 1000 starts in one frame.
                    while (loadingList.Count < 5 && allLoadInfos.Count > 0)
                    {
                        LoadInfo info = allLoadInfos[0];
                        allLoadInfos.Remove(allLoadInfos[0]);
                        loadingList.Add(info);
                        info.StartLoad();
                        count++;
                        if (count > 1000)
                        {
                            break;
                        }
                    }
                }
                else if(Time.time>changeHostTime)
                {
                    changeHostTime = 0;
                    AppConst.ReGetCdnHost();
                    AppConst.RefreshCdnUrl();
                    Util.LogOnScreen("切换域名："+ AppConst.cdnHost+"__"+Time.time);
                }

                // A LoadInfo.Update can remove its own entry through LoadInfoFinish or
                // LoadInfoError, shifting later entries down; an entry moved into the current slot
                // is ticked on the next frame.
                for (int i = 0; i < loadingList.Count; i++)
                {
                    loadingList[i].Update();
                }

                if (loadUpdate != null)
                {
                    loadUpdate();
                }

                float t = Time.time;
                // Samples at most once a second; the first sample with bytes only sets a baseline.
                // Example: 2,048,000 new bytes over 2 s gives 2048000/1024/2 = 1000 KB/s.
                if (t - speedCheckTime > 1)
                {
                    if (speedCheckSize == 0)
                    {
                        speedCheckSize = totalByteLoad;
                    }
                    else
                    {
                        speed = (int)((totalByteLoad - speedCheckSize) / 1024 / (t - speedCheckTime));
                        speedCheckSize = totalByteLoad;
                    }
                    speedCheckTime = t;
                }

                // Saves at most every six seconds, and only when loadCount has changed since the
                // last save.
                if (t - saveTime > 6 && countWhenSave != loadCount)
                {
                    countWhenSave = loadCount;
                    Md5Manager.SaveLocal();
                    saveTime = t;
                }

                // proc is the share of files that finished correctly. Example: 90 of 100 gives 0.9
                // and the "_0.8" name; 30 of 100 gives "_0.2". The name is only shown on screen
                // here.
                if (loadCount >= totalCount)
                {
                    Md5Manager.SaveLocal();
                    float proc = (float)correctCount / totalCount;
                    string progName = "ag_update_res_complete_1.0";
                    if (proc >= 0.8f && proc < 1.0f)
                    {
                        progName = "ag_update_res_complete_0.8";
                    }
                    else if (proc >= 0.6f && proc < 0.8f)
                    {
                        progName = "ag_update_res_complete_0.6";
                    }
                    else if (proc >= 0.4f && proc < 0.6f)
                    {
                        progName = "ag_update_res_complete_0.4";
                    }
                    else if (proc < 0.4f)
                    {
                        progName = "ag_update_res_complete_0.2";
                    }
                    else if (proc >= 1)
                    {
                        progName = "ag_update_res_complete_1.0";
                    }
                    Util.LogOnScreen("更新完成:" + progName+"__"+(Time.time-startTime));

                    // loadComplete runs before the component is disabled, after which Update is no
                    // longer called.
                    isStart = false;
                    if (loadComplete != null)
                    {
                        loadComplete();
                    }
                    enabled = false;
                }
            }
        }

        /// <summary>
        /// Threaded-mode frame: totalByteLoad is replaced by the sum of the workers' byte counts,
        /// not added to. CheckState may restart a stalled worker. Completion needs every worker to
        /// report isComplete, and this path records nothing in Md5Manager.
        /// </summary>
        public void UpdateThreadLoad()
        {
            float sum = 0;
            bool allComplete = true;
            for (int i = 0; i < ths.Count; i++)
            {
                sum += ths[i].totalLength;
                ths[i].CheckState();
                if (!ths[i].isComplete)
                {
                    allComplete = false;
                }
            }
            totalByteLoad = sum;

            if (loadUpdate != null)
            {
                loadUpdate();
            }

            //判断线程是否结束
            if (allComplete)
            {
                enabled = false;
                if (loadComplete != null)
                {
                    loadComplete();
                    Util.Log("loadComplete:" + (Time.time - startTime));
                }
            }
        }

        /// <summary>
        /// Called by LoadInfo when a file ends, well or badly; loadCount always rises. Only a
        /// correct finish counts toward correctCount and is recorded in Md5Manager. The md5 is cut
        /// at the first '-', which removes the suffix LoadInfo adds after a size mismatch. Example:
        /// with 200 files, the 10th correct finish reaches 5%, reports it and moves proTrack to 50.
        /// </summary>
        public void LoadInfoFinish(LoadInfo info, bool isCorrect = true)
        {
            if (loadingList.Contains(info))
            {
                loadingList.Remove(info);
            }
            info.Dispose();
            if (mustBeLoads.Contains(info.resName))
            {
                mustBeLoads.Remove(info.resName);
            }

            loadCount++;
            if (isCorrect)
            {
                correctCount++;
                float percent = 100f * correctCount / totalCount;
                if (percent >= proTrack)
                {
                    Util.Log("ag_download_progress" + proTrack);
                    if (GameManager.Instance.isExtractRes)
                    {
                        AppsFlyerManager.Instance.TrackEvent("ag_download_progress" + proTrack, null);
                    }
                    if (proTrack == 5)
                    {
                        proTrack = 50;
                    }
                    else if (proTrack == 50)
                    {
                        proTrack = 100;
                    }
                }
                Md5Manager.UpdateLocalRes(info.resName, info.md5.Split('-')[0], info.size.ToString(), info.sourceName);
            }            
        }

        /// <summary>
        /// Requeues the file at the end of the pending list unless it is already there, and
        /// releases its request; Update restarts it once a slot is free.
        /// </summary>
        public void LoadInfoError(LoadInfo info)
        {
            info.startTime = 0;
            if (loadingList.Contains(info))
            {
                loadingList.Remove(info);
            }
            if (!allLoadInfos.Contains(info))
            {
                allLoadInfos.Add(info);
            }
            info.Dispose();
        }

        /// <summary>
        /// dt is the number of bytes a LoadInfo received since its previous tick.
        /// </summary>
        public void UpdateTotalLoadSize(float dt)
        {
            totalByteLoad += dt;
        }

        void OnApplicationPause(bool pauseStatus)
        {

        }

        void OnApplicationQuit()
        {

            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                if (this.enabled)
                {                   
                    if (GameManager.Instance.isExtractRes)
                    {//有要解压的资源  
                    }
                }
            }

        }

        /// <summary>
        /// Releases in-flight requests and worker WebClients when the GameObject is destroyed.
        /// </summary>
        void OnDestroy()
        {
            for (int i = 0; loadingList != null && i < loadingList.Count; i++)
            {
                loadingList[i].Dispose();
            }
            if (ths != null)
            {
                for (int i = 0; i < ths.Count; i++)
                {
                    ths[i].Dispose();
                }
            }
        }

    }

    /// <summary>
    /// State of one file's download; CompareTo sets its place in the pending queue.
    /// </summary>
    class LoadInfo : IComparable<LoadInfo>
    {
        public string fileUrl;
        public string cdnUrl;
        public string localFile;
        private WebClient client;
        private DownLoadHelper helper;
        public bool isLoad;
        public int index;
        public int order;
        /// <summary>
        /// downloadedBytes at the previous tick, used to work out the new bytes each frame.
        /// </summary>
        float lastReceived;

        public UnityWebRequest www;   //www加载对象   
        /// <summary>
        /// Failures of this file; the error and size-mismatch paths give up on the second failure,
        /// the stall path on the third.
        /// </summary>
        public int errorCount;
        public string md5;
        public int size;
        public string resName;
        /// <summary>
        /// Size in 20 KB units rounded up, e.g. 50,000 bytes gives ceil(2.44) = 3; Update's stall
        /// check uses a fixed 15 seconds rather than this value.
        /// </summary>
        public int timeout;
        public float timeoutProgress;//最近1秒内下载进度是否有变化
        public float startTime;
        public float stopTime;

        float dtUpdateTime;//上次更新字节数的时间
        public string sourceName;

        public LoadInfo(string resName, string fileUrl, string localFile, string md5, int size, DownLoadHelper helper)
        {
            this.resName = resName;
            this.localFile = localFile;
            this.md5 = md5;
            this.size = size;
            this.helper = helper;
            timeout = (int)Mathf.Ceil((float)this.size / (20 * 1024));
        }

        /// <summary>
        /// A null other returns 1, which sorts null first. Otherwise a lower order comes first, and
        /// within the same order sizes are compared in reverse, so the larger file comes first.
        /// </summary>
        public int CompareTo(LoadInfo other)
        {
            if (other == null)
            {
                return 1;
            }
            if (other.order == this.order)
            {
                return other.size.CompareTo(this.size);
            }
            else
            {
                return this.order.CompareTo(other.order);
            }
        }

        /// <summary>
        /// Can be called again for a retry: the old request is disposed and counters reset. The URL
        /// is rebuilt from the current host, and "?v=" plus md5 ties it to the content version;
        /// after a size mismatch the md5 carries "-" plus the server version, so the retry URL
        /// differs too.
        /// </summary>
        public void StartLoad()
        {
            isLoad = true;
            stopTime = 0;
            lastReceived = 0;
            startTime = Time.time;
            dtUpdateTime = startTime;

            if (www != null)
            {
                www.Dispose();
                www = null;
            }

            cdnUrl = AppConst.WebUrl;
            fileUrl = AppConst.WebUrl + "StreamingAssets/" + resName;
            Util.Log(fileUrl + "__" + timeout + "____" + Time.time);
            fileUrl = fileUrl + "?v=" + md5;
            www = UnityWebRequest.Get(fileUrl);
            www.Send();
        }

        /// <summary>
        /// Replaces the local file with the downloaded bytes. Exceptions are only logged, except a
        /// message containing "Disk full", which sets helper.isError and halts all downloads. The
        /// notice is shown once, because isError is checked before it is set.
        /// </summary>
        public void SaveFile()
        {
            try
            {
                if (File.Exists(localFile))
                {
                    File.Delete(localFile);
                }
                File.WriteAllBytes(localFile, www.downloadHandler.data);
            }
            catch (Exception e)
            {
                Util.Log(e.Message);
                if (e.Message.IndexOf("Disk full") >= 0)
                {
                    if (!helper.isError)
                    {
                        StartLoading.Instance.ClientDisable("Disk full,Please Clear Disk");
                    }
                    helper.isError = true;
                }
            }
        }

        /// <summary>
        /// Order per tick: stall check, byte accounting, request error, then completion. After
        /// LoadInfoError disposes www it is null, so the early return holds until StartLoad runs
        /// again.
        /// </summary>
        public void Update()
        {
            if (!isLoad || helper.isError || www == null)
            {
                return;
            }

            float t = Time.time;
            float dt = www.downloadedBytes - lastReceived;
            lastReceived = www.downloadedBytes;

            if (dt > 0)
            {
                dtUpdateTime = t;
            }

            // A stall is more than 15 s without new bytes. errorCount is checked before it is
            // raised, so stalls go 0 to requeue, 1 to requeue, then 2 to fail, giving three
            // attempts; a requeue also adds the bytes received so far to
            // GameManager.updateMaxSize.
            if (t - dtUpdateTime > 15)
            {
                Util.Log(resName+"_"+www.downloadProgress + "______________________22222222222222222222222"+ errorCount);
                if (errorCount > 1)
                {
                    helper.LoadInfoFinish(this,false);
                }
                else
                {
                    GameManager.Instance.updateMaxSize += www.downloadedBytes;
                    helper.LoadInfoError(this);
                }
                errorCount++;
                return;
            }
            helper.UpdateTotalLoadSize(dt);

            // A request error schedules a host switch two seconds ahead, unless one is already
            // pending or AppConst.cdnHostErrorCount has reached 3. errorCount is raised before the
            // check here, so the second error fails the file.
            if (!string.IsNullOrEmpty(www.error))
            {
                Util.Log(fileUrl+"_"+www.error);
                helper.errorCount += 1;
                if (helper.changeHostTime == 0 && AppConst.cdnHostErrorCount<3)
                {
                    helper.changeHostTime = Time.time + 2;
                }

                isLoad = false;                
                errorCount++;
                if (errorCount > 1)
                {                   
                    Debug.LogError(fileUrl + "__" + www.error+"____"+Application.internetReachability);
                    AppsFlyerManager.Instance.TrackEvent("ag_load_error", null);
                    helper.LoadInfoFinish(this,false);
                }
                else
                {
                    helper.LoadInfoError(this);
                }

            }
            else if (www.isDone)
            {
                isLoad = false;
                //save
                string dir = Path.GetDirectoryName(localFile);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                SaveFile();

                long size = Util.sizefile(localFile);
                if (size != this.size)
                {
                    // The md5 suffix changes the retry URL through the "?v=" parameter, and
                    // LoadInfoFinish removes it again before recording.
                    md5 = md5 + "-" + Main.serverVersion;
                    if (resName == "basedata.txt")
                    {
                        Debug.LogError("basedata.txt load error");
                    }
                    Util.Log("加载出错：" + fileUrl + "_" + size);
                    // The host is refreshed right away here, rather than through the helper's
                    // delayed switch.
                    if (AppConst.ReGetCdnHost())//这里做检测，对于selfCdn。也同样可行
                    {
                        AppConst.RefreshCdnUrl();
                    }
                    errorCount++;

                    if (errorCount > 1)
                    {              
                        Debug.LogError("file error");
                        if (localFile.IndexOf("game_lua.unity3d") >= 0)
                        {
                            Debug.LogError("game_lua file error");
                        }
                        else
                        {
                            Debug.LogError("file error"); 
                        }
                        AppsFlyerManager.Instance.TrackEvent("ag_load_md5_error", null);
                        helper.LoadInfoFinish(this,false);
                    }
                    else
                    {
                        helper.LoadInfoError(this);
                    }
                }
                else
                {
                    AppConst.cdnHostErrorCount = 0;
                    helper.LoadInfoFinish(this);
                }
            }
        }

        /// <summary>
        /// Safe to call repeatedly; www is nulled after disposal.
        /// </summary>
        public void Dispose()
        {
            if (www != null)
            {
                www.Dispose();
                www = null;
            }
        }
    }

    /// <summary>
    /// 线程加载资源
    /// </summary>
    class LoadThreadList
    {
        /// <summary>
        /// Files left for this worker, taken from the front; a timed-out file goes back to the end.
        /// </summary>
        public List<LoadInfo> list;
        WebClient client;
        LoadInfo currentLoadInfo;

        /// <summary>
        /// Bytes received across every file of this worker; it only grows and is summed by
        /// UpdateThreadLoad.
        /// </summary>
        public float totalLength = 0;
        public float lastReceive;
        public float loadCount;
        public bool isComplete;
        float lastTotalLen;
        float lastUpdateTime;
        public int idx = 0;

        /// <summary>
        /// Handlers are attached once here; each finished download triggers the next through
        /// DownLoadComplete.
        /// </summary>
        public LoadThreadList(List<LoadInfo> list, int idx)
        {
            this.list = list;
            this.idx = idx;
            Util.Log("LoadThreadList" + idx+":"+list.Count+"__"+ GetTotalBytes());
            client = new WebClient();
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(DownLoadComplete);
        }

        /// <summary>
        /// Takes the next file, or marks the worker complete when none remain. The URL is built the
        /// same way as in LoadInfo.StartLoad, and WebClient writes straight to localFile.
        /// </summary>
        public void StartLoad()
        {
            if (list.Count == 0)
            {
                isComplete = true;
                Util.Log("DownLoadComplete" + idx+":"+loadCount);
                return;
            }
            currentLoadInfo = list[0];
            lastTotalLen = 0;
            lastUpdateTime = GetSecond();
            lastReceive = 0;
            list.RemoveAt(0);
            currentLoadInfo.fileUrl = AppConst.WebUrl + "StreamingAssets/" + currentLoadInfo.resName + "?v=" + currentLoadInfo.md5;
            client.CancelAsync();
            client.Dispose();
            client.DownloadFileAsync(new Uri(currentLoadInfo.fileUrl), currentLoadInfo.localFile);
        }

        /// <summary>
        /// Raised by WebClient during a download; only the increase over lastReceive is added, and
        /// lastReceive is reset for each file in StartLoad.
        /// </summary>
        public void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Util.Log(e.BytesReceived);
            if (e.BytesReceived > lastReceive)
            {
                totalLength += (e.BytesReceived - lastReceive);
                lastReceive = e.BytesReceived;
            }
        }

        /// <summary>
        /// Moves on to the next file whatever e reports, so a failed or cancelled download still
        /// counts toward loadCount.
        /// </summary>
        public void DownLoadComplete(object sender, AsyncCompletedEventArgs e)
        {
            loadCount++;
            StartLoad();
        }

        public float GetTotalBytes()
        {
            float f = 0f;
            for (int i = 0; i < this.list.Count; i++)
            {
                f += list[i].size;
            }
            return f;
        }

        /// <summary>
        /// Called each frame by UpdateThreadLoad; if totalLength has not changed for more than 10
        /// seconds, the current file is requeued at the end and the next one is started.
        /// </summary>
        public void CheckState()
        {
            float s = GetSecond();
            if (lastTotalLen != totalLength)
            {
                lastTotalLen = totalLength;
                lastUpdateTime = s;
            }
            else
            {
                if (s - lastUpdateTime > 10)
                {
                    Debug.LogError(idx+":timeout for res:" + currentLoadInfo.resName);
                    list.Add(currentLoadInfo);
                    StartLoad();
                }
            }
        }

        /// <summary>
        /// Seconds since local midnight, e.g. 01:02:03 gives 3600 + 120 + 3 = 3723.
        /// </summary>
        int GetSecond()
        {
            int h = DateTime.Now.Hour;
            int m = DateTime.Now.Minute;
            int s = DateTime.Now.Second;
            return h * 3600 + m * 60 + s;
        }

        public void Stop()
        { }

        public void Dispose()
        {
            if (client != null)
            {
                Util.Log("client" + "..........." + "dispose");
                client.Dispose();
                client = null;
            }
        }

    }
}
