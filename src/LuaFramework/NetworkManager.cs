/*
 * Runs a TCP connection and HTTP POST requests on background threads and hands their results to
 * the main thread through two locked queues. Update first drains mActions, which holds callbacks.
 * It then passes mEvents, holding (id, JSON) pairs, to the Lua Network.OnSocket function, but only
 * while AppConst.LuaOK is set; until then, events stay queued. Socket frames are a 4-byte
 * big-endian length followed by a MessagePack body, converted to and from JSON. The client field
 * marks the current connection, so a replaced socket's errors are not reported.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;

namespace LuaFramework
{
    /// <summary>
    /// 网络管理：TCP长连接和HTTP请求在后台线程收发，结果在主线程(Update)派发。
    /// 长连接帧格式：4字节大端长度 + msgpack包体
    /// </summary>
    public class NetworkManager : Manager
    {
        static readonly object m_lockObject = new object();
        /// <summary>
        /// Static and shared by the socket reader, HTTP tasks and Update, so every access takes
        /// m_lockObject.
        /// </summary>
        static Queue<KeyValuePair<int, string>> mEvents = new Queue<KeyValuePair<int, string>>();
        static readonly HttpClient httpClient = new HttpClient();

        readonly Queue<Action> mActions = new Queue<Action>();  //等主线程执行的回调
        /// <summary>
        /// Marked volatile so that background threads see the newest connection when comparing
        /// their own socket against it.
        /// </summary>
        volatile TcpClient client;
        Action connectCall;

        /// <summary>
        /// 事件进队列，Lua启动后在Update里交给Network.OnSocket
        /// </summary>
        public static void AddEvent(int id, string text)
        {
            lock (m_lockObject)
            {
                mEvents.Enqueue(new KeyValuePair<int, string>(id, text));
            }
        }

        void RunOnMain(Action action)
        {
            lock (mActions)
            {
                mActions.Enqueue(action);
            }
        }

        void Update()
        {
            while (true)
            {
                Action action;
                lock (mActions)
                {
                    // The lock is released before the action runs, so an action can queue more
                    // work; actions queued during the drain run in the same frame.
                    if (mActions.Count == 0) break;
                    action = mActions.Dequeue();
                }
                action();
            }
            while (AppConst.LuaOK)
            {
                KeyValuePair<int, string> ev;
                lock (m_lockObject)
                {
                    if (mEvents.Count == 0) break;
                    ev = mEvents.Dequeue();
                }
                Util.CallMethod("Network", "OnSocket", ev.Key, ev.Value);
            }
        }

        public void SetConnectCall(Action call)
        {
            connectCall = call;
        }

        /// <summary>
        /// 连接AppConst.SocketAddress:SocketPort，连上后在主线程调用连接回调
        /// </summary>
        public void SendConnect()
        {
            // Closing first means the old reader no longer matches client, so its failure is not
            // logged.
            Close();
            string host = AppConst.SocketAddress;
            int port = AppConst.SocketPort;
            TcpClient tcp = new TcpClient();
            client = tcp;
            // Host and port are read before the thread starts, so later changes to AppConst do not
            // affect this attempt.
            Thread thread = new Thread(() => Connect(tcp, host, port));
            thread.IsBackground = true;
            thread.Start();
        }

        void Connect(TcpClient tcp, string host, int port)
        {
            try
            {
                tcp.Connect(host, port);
            }
            catch (Exception e)
            {
                if (client == tcp) RunOnMain(() => Debug.LogError("SendConnect " + host + ":" + port + " failed: " + e.Message));
                return;
            }
            // Runs the connect callback on the main thread; this thread then becomes the reader.
            RunOnMain(() => { if (connectCall != null) connectCall(); });
            Receive(tcp);
        }

        //读线程：每帧转成JSON，m进Lua事件队列，并交给TestSocket
        void Receive(TcpClient tcp)
        {
            try
            {
                NetworkStream ns = tcp.GetStream();
                byte[] head = new byte[4];
                while (ReadFull(ns, head))
                {
                    // Example: header 00 00 01 02 gives 258 bytes. A set top bit makes len
                    // negative and ends reading.
                    int len = head[0] << 24 | head[1] << 16 | head[2] << 8 | head[3];
                    if (len < 0) break;
                    byte[] body = new byte[len];
                    if (!ReadFull(ns, body)) break;
                    string json = MessagePackSerializer.ConvertToJson(body);
                    MyJson.IJsonNode m = MyJson.Parse(json).Get("m");
                    // A frame without an m field is queued with id 0; otherwise its integer value
                    // is the event id.
                    AddEvent(m == null ? 0 : m.AsInt(), json);
                    RunOnMain(() => TestSocket.SocketBack(json));
                }
                // Reached when the peer ends the stream, or after a negative length or a short
                // body.
                if (client == tcp) RunOnMain(() => Util.Log("socket closed by server"));
            }
            catch (Exception e)
            {
                if (client == tcp) RunOnMain(() => Debug.LogError("socket receive failed: " + e.Message));
            }
        }

        static bool ReadFull(NetworkStream ns, byte[] buf)
        {
            int read = 0;
            while (read < buf.Length)
            {
                int n = ns.Read(buf, read, buf.Length - read);
                // Zero means end of stream, so a partial header or body reports failure.
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        /// <summary>
        /// 把JSON转成msgpack发出去（前面加4字节大端长度）
        /// </summary>
        public void SendMsgPack(string json)
        {
            TcpClient tcp = client;
            // The socket is read once into a local, so the check and the write use the same
            // object.
            if (tcp == null || !tcp.Connected)
            {
                Debug.LogError("SendMsgPack: socket not connected");
                return;
            }
            byte[] body = MessagePackSerializer.ConvertFromJson(json);
            byte[] buf = new byte[body.Length + 4];
            // Example: a 300-byte body gets the prefix 00 00 01 2C.
            buf[0] = (byte)(body.Length >> 24);
            buf[1] = (byte)(body.Length >> 16);
            buf[2] = (byte)(body.Length >> 8);
            buf[3] = (byte)body.Length;
            Buffer.BlockCopy(body, 0, buf, 4, body.Length);
            try
            {
                tcp.GetStream().Write(buf, 0, buf.Length);
            }
            catch (Exception e)
            {
                Debug.LogError("SendMsgPack failed: " + e.Message);
            }
        }

        /// <summary>
        /// POST到AppConst.HttpAddress + url。flag为true时包体是JSON文本，false时是msgpack。
        /// 回应(msgpack)转成JSON交给TestSocket.HttpBack，并以id进事件队列
        /// </summary>
        public void ReqHttp(string url, int id, string json, bool flag)
        {
            string address = AppConst.HttpAddress + url;
            Task.Run(async () =>
            {
                try
                {
                    HttpContent content;
                    if (flag)
                    {
                        content = new StringContent(json, Encoding.UTF8, "application/json");
                    }
                    else
                    {
                        content = new ByteArrayContent(MessagePackSerializer.ConvertFromJson(json));
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/x-msgpack");
                    }
                    HttpResponseMessage res = await httpClient.PostAsync(address, content);
                    // The body is read before the status check. A failed status goes to the catch
                    // and is logged with its code, and no event is queued.
                    byte[] bytes = await res.Content.ReadAsByteArrayAsync();
                    if (!res.IsSuccessStatusCode) throw new Exception("HTTP " + (int)res.StatusCode);
                    string back = MessagePackSerializer.ConvertToJson(bytes);
                    AddEvent(id, back);
                    RunOnMain(() => TestSocket.HttpBack(back));
                }
                catch (Exception e)
                {
                    RunOnMain(() => Debug.LogError("ReqHttp " + address + " failed: " + e.Message));
                }
            });
        }

        void Close()
        {
            TcpClient tcp = client;
            // Cleared before closing, so the reader thread, which fails once its socket closes,
            // sees it is no longer current and logs nothing.
            client = null;
            if (tcp != null) tcp.Close();
        }

        public void Unload()
        {
            Close();
        }

        void OnDestroy()
        {
            Close();
            Debug.Log("~NetworkManager was destroy");
        }
    }
}
