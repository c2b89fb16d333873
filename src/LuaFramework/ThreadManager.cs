/*
 * Runs file downloads on thread-pool threads and hands the results back for callbacks. AddEvent
 * downloads evParams[0] to the path in evParams[1]. It then enqueues a NotiData of the event key
 * and file path, with its callback, in the static doneEvents queue under m_lockObj. Update drains
 * that queue and runs each callback. A failed download is logged and never queued, so its callback
 * does not run.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace LuaFramework
{
    public class ThreadEvent
    {
        public string Key;
        public List<object> evParams = new List<object>();
    }

    public class NotiData
    {
        public string evName;
        public object evParam;

        public NotiData(string name, object param)
        {
            this.evName = name;
            this.evParam = param;
        }
    }

    public class NotiConst
    {
        public const string UPDATE_EXTRACT = "UpdateExtract";      //解压
        public const string UPDATE_DOWNLOAD = "UpdateDownload";    //下载
    }

    /// <summary>
    /// 线程下载：文件在后台线程下载，完成回调在主线程(Update)里执行
    /// </summary>
    public class ThreadManager : Manager
    {
        static readonly object m_lockObj = new object();
        /// <summary>
        /// Shared by all instances and all worker threads; it is only touched while holding
        /// m_lockObj.
        /// </summary>
        static Queue<KeyValuePair<NotiData, Action<NotiData>>> doneEvents = new Queue<KeyValuePair<NotiData, Action<NotiData>>>();

        /// <summary>
        /// evParams[0]为url，evParams[1]为本地文件
        /// </summary>
        public static void AddEvent(ThreadEvent ev, Action<NotiData> func)
        {
            ThreadPool.QueueUserWorkItem(delegate (object state)
            {
                string url = ev.evParams[0].ToString();
                string file = ev.evParams[1].ToString();
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(url, file);
                    }
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError("download " + url + " failed: " + e.Message);
                    return;
                }
                lock (m_lockObj)
                {
                    doneEvents.Enqueue(new KeyValuePair<NotiData, Action<NotiData>>(new NotiData(ev.Key, file), func));
                }
            });
        }

        void Update()
        {
            while (true)
            {
                KeyValuePair<NotiData, Action<NotiData>> done;
                lock (m_lockObj)
                {
                    // The lock is held only to dequeue, so callbacks run without blocking workers
                    // that finish meanwhile. The loop ends once the queue is empty.
                    if (doneEvents.Count == 0) return;
                    done = doneEvents.Dequeue();
                }
                if (done.Value != null) done.Value(done.Key);
            }
        }
    }
}
