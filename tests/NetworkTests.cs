/*
 * Exercises the TestSocket scene's login rounds, first through the gateway and then the game
 * server, and NetworkManager's event queue. Scene starts that scene and points it at the HTTP port
 * and a TCP port, which defaults to the game server's own. ClosedPort supplies a loopback port
 * with no listener. Answering starts a one-connection listener that reads one length-prefixed
 * frame and replies with a fixed MessagePack frame. Each test clicks the scene's Button and then
 * reads the log and the screen text. The last test queues events before Lua exists and checks they
 * are delivered once Lua starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LuaFramework;
using MessagePack;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    /// <summary>The TestSocket scene against the server stand-in; its zones' socket at tcpPort (default the stand-in's).</summary>
    static Game Scene(int tcpPort = 0)
    {
        Game game = new Game();
        game.Serve("{}");
        game.Start("TestSocket");
        EngineHost.Step();
        // A tcpPort of 0 means the server's own TCP port.
        Host.PointTestSocketHere(game.Server.HttpPort, tcpPort == 0 ? game.Server.TcpPort : tcpPort);
        return game;
    }

    /// <summary>
    /// Binding to port 0 lets the OS pick a free port; once the listener stops, connecting to it is
    /// refused unless another process takes it meanwhile.
    /// </summary>
    static int ClosedPort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>A game socket that answers the first frame with this JSON (framed as NetworkManager reads it).</summary>
    static int Answering(string json)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The reply body is the JSON converted to MessagePack bytes.
        byte[] body = MessagePackSerializer.ConvertFromJson(json);
        // Four-byte header with bytes 0 and 1 left zero and the length big-endian in bytes 2 and
        // 3, so the body must stay under 65536 bytes; a 20-byte body gives 00 00 00 14.
        byte[] frame = new byte[body.Length + 4];
        frame[2] = (byte)(body.Length >> 8);
        frame[3] = (byte)body.Length;
        body.CopyTo(frame, 4);
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Task.Run(() =>
        {
            // Only one connection is accepted; stopping the listener right away refuses any second
            // one.
            using (TcpClient c = listener.AcceptTcpClient())
            {
                listener.Stop();
                NetworkStream ns = c.GetStream();
                byte[] head = new byte[4];
                // Reads the client's big-endian length header, then reads and discards that many
                // bytes before answering.
                ns.ReadExactly(head);
                ns.ReadExactly(new byte[head[0] << 24 | head[1] << 16 | head[2] << 8 | head[3]]);
                ns.Write(frame, 0, frame.Length);
                // After replying, waits up to 5 seconds for more data so the client is not closed
                // at once; the timeout's IOException is swallowed.
                c.ReceiveTimeout = 5000;
                try { ns.Read(head, 0, 4); } catch (IOException) { }
            }
        });
        // The listener is already started, so a connection made before the task reaches
        // AcceptTcpClient waits in the backlog.
        return port;
    }

    [Fact]
    public void ClickLogsEveryTokenIntoGatewayThenGameServer()
    {
        using (Game game = Scene())
        {
            Host.Click("Button");
            // A second click is ignored while a run is under way.
            Host.Click("Button"); // ignored: the run is under way
            Assert.True(game.Shows("测试完毕", 90));
            string[] log = EngineHost.Log.ToArray();
            // A full run logs 36 token logins and 36 replies with message 10202, while
            // serverData:1| appears once.
            Assert.Equal(36, log.Count(l => l.StartsWith("[Log] login-")));
            Assert.Equal(36, log.Count(l => l.StartsWith("[Log] {\"m\":10202,\"e\":null")));
            Assert.Single(log, l => l.Contains("serverData:1|"));
            Assert.DoesNotContain(log, l => l.StartsWith("[Error]"));
            // startTest is cleared once the run finishes.
            Assert.False(TestSocket.Instance.startTest);
        }
    }

    [Fact]
    public void RefusedConnectionLogsAnErrorAndNeverCallsBack()
    {
        using (Game game = Scene(ClosedPort()))
        {
            Host.Click("Button");
            Assert.True(game.RunUntil(() => game.Logged("[Error] SendConnect 127.0.0.1:")));
            // A predicate that is never true just advances the game by one second.
            game.RunUntil(() => false, 1);
            Assert.Contains("登录网关服务器成功", EngineHost.Screen());
            Assert.DoesNotContain("服务器连接成功", EngineHost.Screen());
            Assert.False(game.Logged("StartLoginGame"));
            // With the game socket refused, the run never finishes, so startTest stays set.
            Assert.True(TestSocket.Instance.startTest);
        }
    }

    [Fact]
    public void ReplyOtherThan10202IsNoLoginAndTheRoundGoesOn()
    {
        using (Game game = Scene(Answering("{\"m\":10203,\"e\":null}")))
        {
            Host.Click("Button");
            Assert.True(game.RunUntil(() => game.Logged("[Log] {\"m\":10203")));
            game.RunUntil(() => false, 1.5f);
            Assert.Contains("服务器连接成功", EngineHost.Screen());
            Assert.DoesNotContain("登录游戏服务器成功", EngineHost.Screen());
            // A 10203 reply is logged but not taken as a login, so no second server entry is
            // logged and the round is not marked over.
            Assert.False(game.Logged("serverData:2|"));
            Assert.False(TestSocket.Instance.roundOver);
        }
    }

    [Fact]
    public void AddEventWaitsForLuaThenReachesNetworkOnSocketInOrder()
    {
        using (Game game = new Game())
        {
            LuaManager lua = AppFacade.Instance.AddManager<LuaManager>("LuaManager");
            AppFacade.Instance.AddManager<NetworkManager>("NetworkManager");
            // Both events are queued while only the managers exist and no Lua is running.
            NetworkManager.AddEvent(101, "first");
            NetworkManager.AddEvent(102, "second");
            game.RunUntil(() => false, 0.5f);
            // Half a second passes with nothing delivered, because Lua has not been started.
            Assert.DoesNotContain("Network.OnSocket", game.LogText);

            lua.InitStart(() => lua.DoFile("Logic/Game"));
            Assert.True(game.RunUntil(() => game.LogText.Contains("Network.OnSocket 102"), 2));
            // After Lua starts, the queued events reach Network.OnSocket in the order they were
            // added, each with its data.
            Assert.Contains("Network.OnSocket 101 first\n[Log] Network.OnSocket 102 second", game.LogText);
        }
    }
}
