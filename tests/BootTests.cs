using System.Collections.Generic;
using LuaFramework;
using UnityEngine;
using Xunit;

public class BootTests
{
    /// <summary>
    /// Pipe-separated table with a key column, then English, then zh-CN. The first test expects the
    /// zh-CN text for VERSION_INIT in the log.
    /// </summary>
    const string Lang = "key|en|zh-CN\nVERSION_INIT|Checking version|检查版本\nServer_Maintain|Maintenance|服务器维护中\nCheck_Loading|Checking|检查资源\n";

    static Game Boot(string status, string version = "BundleVersion=1.0.0\nResVersion=7\n")
    {
        Game game = new Game();
        game.Serve(status);
        game.Write("server/package/base_loading_lang.txt", Lang);
        game.Write("server/package/version.txt", version);
        game.Files("package");
        game.Files("server/StreamingAssets");
        game.Start();
        return game;
    }

    [Fact]
    public void StartsThroughStatusLangAndVersionToGameManager()
    {
        using (Game game = Boot("{\"ver\": \"1.0.0\", \"r_ver\": \"5\"}"))
        {
            Assert.True(game.RunUntil(() => GameManager.Instance != null));
            Assert.True(game.Logged("StartLoadAppVer:检查版本"));
            // The version joins BundleVersion 1.0.0 with ResVersion 7 from version.txt, giving
            // v1.0.0.7. The server version comes from r_ver.
            Assert.Equal("v1.0.0.7", AppConst.version);
            Assert.Equal("5", Main.serverVersion);
            Assert.True(AppFacade.isStarted);
            Assert.NotNull(AppFacade.Instance.GetManager<ResourceManager>("ResourceManager"));
        }
    }

    [Fact]
    public void StatusLoadingTextAndResVerSkipTheCdnFiles()
    {
        // res_ver sets resVer to 9 and the version file is never asked for, so its Error line goes
        // unseen. The loading entry replaces the zh-CN text for Check_Loading.
        string status = "{\"res_ver\": 9, \"loading\": {\"Check_Loading\": {\"zh-CN\": \"正在检查\"}}}";
        using (Game game = Boot(status, "Error=unused"))
        {
            Assert.True(game.Shows("正在检查"));
            Assert.Equal("9", AppConst.resVer);
            Assert.False(game.Logged("加载version"));
        }
    }

    [Fact]
    public void AndroidChannelFromMetaDataStartsAgainstItsAddresses()
    {
        using (Game game = Boot("{}"))
        {
            string host = "http://127.0.0.1:" + game.Server.HttpPort;
            // Changed after the scene is built but before the first step, so the boot still reads
            // the Android meta-data.
            Application.platform = RuntimePlatform.Android;
            AndroidJavaObject.MetaData = new Dictionary<string, string> { { "apptype", "4" }, { "address", host }, { "web", host + "/" } };
            Assert.True(game.RunUntil(() => game.Logged("appsflyer event：ag_lua_start")));
            Assert.Equal(4, AppConst.socketType);
            Assert.Equal(host, AppConst.HttpAddress);
            Assert.True(game.Logged(host + "/StreamingAssets/files.txt"));
        }
    }

    [Theory]
    [InlineData("{\"error\": \"closed for today\"}", "closed for today")]
    [InlineData("{\"loading\": {\"Server_Maintain\": {\"zh-CN\": \"服务器维护中\"}}, \"cdn_status\": 1}", "服务器维护中")]
    [InlineData("{\"ver\": \"2.0.0\"}", "new version")]
    public void StatusErrorsStopOnTheirText(string status, string shown)
    {
        // The status ver 2.0.0 is newer than Application.version 1.0.0, so the third case asks for
        // a new version.
        using (Game game = Boot(status, "BundleVersion=2.0.0\nResVersion=1\n"))
        {
            Assert.True(game.Shows(shown));
            Assert.False(AppFacade.isStarted);
        }
    }

    [Fact]
    public void VersionFileErrorDisablesTheClient()
    {
        using (Game game = Boot("{}", "Error=store only\n"))
        {
            Assert.True(game.Shows("store only"));
            Assert.False(AppFacade.isStarted);
        }
    }

    [Fact]
    public void NoNetworkShowsItsTipAndAsksNothing()
    {
        using (Game game = Boot("{}"))
        {
            // Set before the first step, so the status request is never made.
            Application.internetReachability = NetworkReachability.NotReachable;
            Assert.True(game.Shows("Network unavailable"));
            Assert.False(game.Logged("/api/v1/server/status/"));
        }
    }

    [Fact]
    public void FailedUpdateListShowsUpdateMessage()
    {
        using (Game game = Boot("{}"))
        {
            // Removing the CDN's list makes the update fail.
            System.IO.File.Delete(game.Root + "/server/StreamingAssets/files.txt");
            Assert.True(game.Shows("更新失败!>"));
        }
    }
}
