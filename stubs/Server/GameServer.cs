// Stand-in for the game server: the gateway (server status, auth), the CDN (files of a data folder)
// and the game socket (4-byte big-endian length + msgpack body, as NetworkManager frames it),
// all on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using MessagePack;

public class GameServer : IDisposable
{
    readonly string dataDir;
    HttpListener http;
    TcpListener tcp;
    readonly List<TcpClient> clients = new List<TcpClient>();

    public int HttpPort { get; private set; }
    public int TcpPort { get; private set; }

    // Port 0 picks a free port; the chosen ones are in HttpPort and TcpPort after Start().
    public GameServer(string dataDir, int httpPort, int tcpPort)
    {
        this.dataDir = Path.GetFullPath(dataDir);
        HttpPort = httpPort;
        TcpPort = tcpPort;
    }

    public void Start()
    {
        if (HttpPort == 0)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            HttpPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:" + HttpPort + "/");
        http.Start();
        tcp = new TcpListener(IPAddress.Loopback, TcpPort);
        tcp.Start();
        TcpPort = ((IPEndPoint)tcp.LocalEndpoint).Port;
        Background(HttpLoop);
        Background(TcpLoop);
    }

    public void Stop()
    {
        if (http != null) http.Close();
        if (tcp != null) tcp.Stop();
        lock (clients)
        {
            foreach (TcpClient c in clients) c.Close();
            clients.Clear();
        }
        http = null;
        tcp = null;
    }

    public void Dispose() { Stop(); }

    static void Background(ThreadStart run)
    {
        Thread t = new Thread(run);
        t.IsBackground = true;
        t.Start();
    }

    void HttpLoop()
    {
        HttpListener listener = http;
        try
        {
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }
        catch (Exception) { } // listener closed
    }

    void Handle(HttpListenerContext ctx)
    {
        int status = 200;
        byte[] body;
        try
        {
            string path = Uri.UnescapeDataString(ctx.Request.RawUrl.Split('?')[0]);
            while (path.Contains("//")) path = path.Replace("//", "/");
            if (path.TrimEnd('/') == "/api/v1/server/status")
            {
                string file = Path.Combine(dataDir, "status.json");
                body = File.Exists(file) ? Pack("{\"d\":" + File.ReadAllText(file) + "}") : null;
            }
            else if (path.TrimEnd('/') == "/api/v1/server/auth")
            {
                string token = AuthToken(ctx.Request);
                body = token == null ? null : Pack(new JsonObject { ["d"] = new JsonObject { ["login_token"] = "login-" + Hash(token) } }.ToJsonString());
                if (body == null) status = 400;
            }
            else
            {
                string full = Path.GetFullPath(Path.Combine(dataDir, path.TrimStart('/')));
                if (!(full + Path.DirectorySeparatorChar).StartsWith(dataDir + Path.DirectorySeparatorChar)) status = 403;
                body = status == 200 && File.Exists(full) ? File.ReadAllBytes(full) : null;
            }
            if (body == null && status == 200) status = 404;
        }
        catch (Exception e)
        {
            status = 500;
            body = Encoding.UTF8.GetBytes(e.Message);
        }
        if (body == null) body = Encoding.UTF8.GetBytes(status == 400 ? "auth_token missing" : status == 403 ? "forbidden" : "not found");
        Console.WriteLine("HTTP " + ctx.Request.HttpMethod + " " + ctx.Request.RawUrl + " -> " + status);
        try
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
        catch (Exception) { } // client went away
    }

    // auth_token from the body (msgpack, or JSON when sent as application/json), else from the query.
    static string AuthToken(HttpListenerRequest req)
    {
        MemoryStream ms = new MemoryStream();
        req.InputStream.CopyTo(ms);
        string token = null;
        if (ms.Length > 0)
        {
            bool json = req.ContentType != null && req.ContentType.Contains("json");
            string text = json ? Encoding.UTF8.GetString(ms.ToArray()) : MessagePackSerializer.ConvertToJson(ms.ToArray());
            JsonObject obj = JsonNode.Parse(text) as JsonObject;
            JsonNode node = obj == null ? null : obj["auth_token"];
            if (node != null) token = node.ToString();
        }
        if (string.IsNullOrEmpty(token)) token = req.QueryString["auth_token"];
        return string.IsNullOrEmpty(token) ? null : token;
    }

    static string Hash(string text)
    {
        byte[] h = SHA256.HashData(Encoding.UTF8.GetBytes(text));
        return Convert.ToHexString(h, 0, 8).ToLowerInvariant();
    }

    static byte[] Pack(string json) { return MessagePackSerializer.ConvertFromJson(json); }

    void TcpLoop()
    {
        TcpListener listener = tcp;
        try
        {
            while (true)
            {
                TcpClient c = listener.AcceptTcpClient();
                lock (clients) clients.Add(c);
                Background(() => Serve(c));
            }
        }
        catch (Exception) { } // listener stopped
    }

    void Serve(TcpClient c)
    {
        try
        {
            NetworkStream ns = c.GetStream();
            byte[] head = new byte[4];
            while (ReadFull(ns, head))
            {
                int len = head[0] << 24 | head[1] << 16 | head[2] << 8 | head[3];
                if (len < 0) break;
                byte[] msg = new byte[len];
                if (!ReadFull(ns, msg)) break;
                string json = MessagePackSerializer.ConvertToJson(msg);
                Console.WriteLine("TCP " + json);
                byte[] reply = Pack(Reply(JsonNode.Parse(json) as JsonObject).ToJsonString());
                byte[] frame = new byte[reply.Length + 4];
                frame[0] = (byte)(reply.Length >> 24);
                frame[1] = (byte)(reply.Length >> 16);
                frame[2] = (byte)(reply.Length >> 8);
                frame[3] = (byte)reply.Length;
                Buffer.BlockCopy(reply, 0, frame, 4, reply.Length);
                ns.Write(frame, 0, frame.Length);
            }
        }
        catch (Exception) { } // connection dropped
        lock (clients) clients.Remove(c);
        c.Close();
    }

    // 10201 (game login) → 10202 with no error; anything else → c+1 (or 0) with "unknown command".
    static JsonObject Reply(JsonObject req)
    {
        string c = req == null || req["c"] == null ? "" : req["c"].ToString();
        if (c == "10201")
        {
            JsonNode token = req["login_token"];
            return new JsonObject { ["m"] = 10202, ["e"] = null, ["login_token"] = token == null ? null : token.ToString() };
        }
        int n;
        return new JsonObject { ["m"] = int.TryParse(c, out n) ? n + 1 : 0, ["e"] = "unknown command" };
    }

    static bool ReadFull(NetworkStream ns, byte[] buf)
    {
        int read = 0;
        while (read < buf.Length)
        {
            int n = ns.Read(buf, read, buf.Length - read);
            if (n <= 0) return false;
            read += n;
        }
        return true;
    }
}

public static class Program
{
    // --data DIR --http PORT --tcp PORT (ports default to 0: free ones, printed at start)
    public static void Main(string[] args)
    {
        string data = ".";
        int httpPort = 0, tcpPort = 0;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") data = args[i + 1];
            else if (args[i] == "--http") httpPort = int.Parse(args[i + 1]);
            else if (args[i] == "--tcp") tcpPort = int.Parse(args[i + 1]);
            else throw new ArgumentException("unknown option " + args[i]);
        }
        GameServer server = new GameServer(data, httpPort, tcpPort);
        server.Start();
        Console.WriteLine("GameServer data=" + Path.GetFullPath(data) + " http=127.0.0.1:" + server.HttpPort + " tcp=127.0.0.1:" + server.TcpPort);
        Thread.Sleep(Timeout.Infinite);
    }
}
