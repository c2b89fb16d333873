/*
 * Downloads one resource over HTTP and writes it under the local data path, reporting back to the
 * LoadTaskList that owns it. The constructor resolves the name and builds both URLs, Start sends
 * the request, and the owning list calls Update each frame until the request errors or finishes.
 * Either way, LoadComplete asks the list to drop the task from its running set. The request is
 * kept after completion so its progress still counts, and only Dispose releases it.
 */
using UnityEngine;
using System;
using LuaInterface;
using System.IO;
using UnityEngine.Networking;

namespace LuaFramework
{
    public class LoadTask
    {
        public string resName;

        public string webUrl;
        public string localUrl;

        public UnityWebRequest request;
        public float startTime;
        float lastProgress;
        public LoadTaskList taskList;

        public bool isComplete = false;

        public LoadTask(string _resName)
        {
            // The incoming name is first mapped through GameManager, so resName and both URLs use
            // the mapped name while the log shows both.
            resName = GameManager.Instance.GetResNameByMd5(_resName);
            Util.Log("LoadTask:"+_resName+"_"+resName);
            UpdateResInfo info = Md5Manager.GetServerRes(resName);
            // Without server info the URL has no query. With it, the md5 is appended as a version
            // query: name a.unity3d with md5 x1 gives WebUrl + StreamingAssets/a.unity3d?v=x1.
            if (info == null)
            {
                webUrl = AppConst.WebUrl + "StreamingAssets/" + resName;
            }
            else
            {
                webUrl = AppConst.WebUrl + "StreamingAssets/" + resName + "?v=" + info.md5;
            }
            localUrl = Util.DataPath + resName;
            localUrl = localUrl.Trim();
        }

        public void Start()
        {
            startTime = Time.time;
            Util.Log(webUrl);
            this.request = UnityWebRequest.Get(webUrl);
            request.Send();


        }

        public void Update()
        {
            if (request == null)
            {
                return;
            }
            // The error is checked first, so a failed download is marked complete without anything
            // being saved.
            if (!string.IsNullOrEmpty(request.error))
            {
                LoadComplete();
            }
            else if (request.isDone)
            {
                SaveFile();
                LoadComplete();

            }

        }

        public void SaveFile()
        {
            // Any exception is logged and swallowed, so Update still calls LoadComplete after a
            // failed write.
            try
            {
                if (File.Exists(localUrl)) {
                    File.Delete(localUrl);
                }
                string dir = Path.GetDirectoryName(localUrl);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                
                File.WriteAllBytes(localUrl, request.downloadHandler.data);
            }catch(Exception e)
            {
                Util.Log("SaveFile:" + e.Message);
            }
        }

        public float GetProgress()
        {
            if (request != null)
            {
                return request.downloadProgress;
            }
            return 0;
        }

        public void LoadComplete()
        {
            

            Util.Log(resName + "_LoadComplete");
            taskList.Finish(this);
            isComplete = true;

        }

        public void Dispose()
        {
            if (request != null)
            {
                request.Dispose();
                request = null;
            }
        }
    }
}
