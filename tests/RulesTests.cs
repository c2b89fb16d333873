/*
 * Checks static lookup rules without starting the game: the colour table, parsing of language
 * lines, the socketType ranges behind isLd and isOverSeas, CDN host rotation and its backup, a
 * server-sent CDN list, the Android manifest URL and beta addresses. Each case runs inside a fresh
 * Game that is disposed at the end. Most rules are reached through AppConst's static fields, which
 * each test sets before calling the rule.
 */
using LuaFramework;
using UnityEngine;
using Xunit;

public class RulesTests
{
    [Fact]
    public void ColorsGiveTableColorsAndTags()
    {
        using (new Game())
        {
            Assert.Equal("<color=#ff3b3b>", Colors.GetColorStrByColorType(Colors.ColorType.QualityRed));
            Color c = Colors.GetColorByColorType(Colors.ColorType.QualityGreen);
            // Adding 0.5 rounds the float channel back to a byte: 0x8d is 141, or about 0.553 as a
            // float.
            Assert.Equal(0x8d, (int)(c.r * 255 + 0.5f));
            Assert.Equal(0xb7, (int)(c.g * 255 + 0.5f));
            // None gives a clear colour, Count falls back to the white tag, and an empty hex
            // string gives white.
            Assert.Equal(Color.clear, Colors.GetColorByColorType(Colors.ColorType.None));
            Assert.Equal("<color=#ffffff>", Colors.GetColorStrByColorType(Colors.ColorType.Count));
            Assert.Equal(Color.white, Colors.GetColorByOxStr(""));
        }
    }

    [Fact]
    public void LangManagerReadsKeyTextLines()
    {
        using (new Game())
        {
            // Later lines for a key overwrite earlier ones, columns after the second are ignored
            // and the empty line is skipped.
            LangManager.Init(new[] { "hello|你好|extra", "", "bye|再见", "hello|您好" });
            Assert.Equal("您好", LangManager.getLang("hello"));
            Assert.Equal("再见", LangManager.getLang("bye"));
            // An unknown key gives an empty string.
            Assert.Equal(string.Empty, LangManager.getLang("missing"));
            // A line with no bar throws because its second column is read.
            Assert.Throws<System.IndexOutOfRangeException>(() => LangManager.Init(new[] { "nobar" }));
        }
    }

    [Theory]
    [InlineData(4, false, true)]
    [InlineData(2005, false, true)]
    [InlineData(5, true, false)]
    [InlineData(1001, true, false)]
    [InlineData(1002, false, false)]
    [InlineData(2001, true, false)]
    [InlineData(3000, true, false)]
    [InlineData(3, false, false)]
    public void ChannelRanges(int socketType, bool ld, bool overseas)
    {
        using (new Game())
        {
            AppConst.socketType = socketType;
            Assert.Equal(ld, AppConst.isLd());
            Assert.Equal(overseas, AppConst.isOverSeas());
        }
    }

    [Fact]
    public void CdnHostsRotateThenBackupThenGiveUp()
    {
        using (new Game())
        {
            AppConst.socketType = 4;
            AppConst.SetCdn();
            Assert.Equal("http://cdn1.gamestudio.example/assets/Release4/", AppConst.WebUrl);
            Assert.Equal(0, AppConst.cdnHostErrorCount);

            // Each successful ReGetCdnHost moves to the next host, but WebUrl only changes after
            // RefreshCdnUrl; the third move reaches the backup host.
            Assert.True(AppConst.ReGetCdnHost());
            AppConst.RefreshCdnUrl();
            Assert.Equal("http://cdn2.gamestudio.example/assets/Release4/", AppConst.WebUrl);
            Assert.True(AppConst.ReGetCdnHost());
            Assert.Equal("http://cdn3.gamestudio.example", AppConst.cdnHost);
            Assert.True(AppConst.ReGetCdnHost());
            AppConst.RefreshCdnUrl();
            Assert.Equal("http://appzworld.oldstudio.example/assets/Release4/", AppConst.WebUrl);
            // With the hosts used up, a fourth call returns false.
            Assert.False(AppConst.ReGetCdnHost());
        }
    }

    [Theory]
    [InlineData("http://a http://b http://c http://d", "http://d")]
    [InlineData("http://a http://b", "http://b")]
    public void ServerSentCdnListIsUsed(string hosts, string backup)
    {
        using (new Game())
        {
            AppConst.socketType = 1010;
            // socketType 1010 takes the server's list: the first host builds WebUrl and the last
            // becomes the backup, whether the list has four entries or two.
            AppConst.cdns = new System.Collections.Generic.List<string>(hosts.Split(' '));
            AppConst.SetCdn();
            Assert.Equal("http://a/assets/Tutu/", AppConst.WebUrl);
            Assert.Equal(backup, AppConst.cdnBakHost);
        }
    }

    [Fact]
    public void ManifestWebUrlOutlastsCdnFailuresUntilBeta()
    {
        using (new Game())
        {
            Application.platform = RuntimePlatform.Android;
            // The manifest web value matches WebUrl, so rotating hosts leaves WebUrl unchanged
            // until SetBeta replaces it.
            AndroidJavaObject.MetaData = new System.Collections.Generic.Dictionary<string, string> { { "web", "http://w/assets/x/" } };
            AppConst.socketType = 4;
            AppConst.WebUrl = "http://w/assets/x/";
            AppConst.SetCdn();
            Assert.True(AppConst.ReGetCdnHost());
            AppConst.RefreshCdnUrl();
            Assert.Equal("http://w/assets/x/", AppConst.WebUrl);
            AppConst.SetBeta();
            Assert.Equal("http://cdn3.gamestudio.example/assets/GPBeta/", AppConst.WebUrl);
        }
    }

    [Fact]
    public void NoNetworkStillUsesUpRetries()
    {
        using (new Game())
        {
            AppConst.socketType = 4;
            AppConst.SetCdn();
            Application.internetReachability = NetworkReachability.NotReachable;
            // Without a network, a retry still counts as used, yet the host stays on the first
            // one.
            Assert.True(AppConst.ReGetCdnHost());
            Assert.Equal("http://cdn1.gamestudio.example", AppConst.cdnHost);
        }
    }

    [Theory]
    [InlineData(5, "http://appz.channel5-beta.gamestudio.example", "http://cdn.appzcn.gamestudio.example/assets/ReleaseLdBeta/")]
    [InlineData(22, "http://appz.x-beta.gamestudio.example", "http://cdn.appzcn.gamestudio.example/assets/ReleaseLdBeta/")]
    [InlineData(350, "http://appz.channel37-beta-ios.gamestudio.example", "http://cdn.appzcn.gamestudio.example/assets/6KWIOSBeta/")]
    [InlineData(750, "http://appz.channel28-beta-ios.gamestudio.example", "http://cdn.appzcn.gamestudio.example/assets/ShouIOSBeta/")]
    [InlineData(500, "http://appz.x-beta.gamestudio.example", "http://cdn.appzcn.gamestudio.example/assets/ObrotixIOSBeta/")]
    [InlineData(1010, "http://203.0.113.10:8085/", "/assets/GPBeta/")]
    public void BetaAddresses(int socketType, string http, string web)
    {
        using (new Game())
        {
            AppConst.socketType = socketType;
            // For 22 and 500 the beta address is this address with -beta added to its first label;
            // for 1010 the web path has no host.
            AppConst.HttpAddress = "http://appz.x.gamestudio.example";
            AppConst.SetBeta();
            Assert.Equal(http, AppConst.HttpAddress);
            Assert.Equal(web, AppConst.WebUrl);
            // Notices are set only for socketTypes from 5 up to 300.
            Assert.Equal(socketType >= 5 && socketType < 301, !string.IsNullOrEmpty(AppConst.notices));
        }
    }
}
