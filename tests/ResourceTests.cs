/*
 * Covers resource start-up: first-run extraction of the package, the iOS zip and renamed-file
 * paths, CDN updates of changed files, and Md5Manager's lists. Serve creates a server with a
 * language pack and a version file for a given socketType; 3 by default and 301 in the iOS tests.
 * Each test lays out the package, local data under data/zworld and the served StreamingAssets
 * before Start, then checks fetches, file contents and the saved files.txt. Fetches counts log
 * lines naming a served file, Sized rewrites an entry's size field and Inited waits for
 * OnResourceInited.
 */
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using LuaFramework;
using UnityEngine;
using Xunit;

public class ResourceTests
{
    /// <summary>
    /// The extraction test expects the zh-CN text of Release_Tips followed by the percent, so that
    /// column is the one shown.
    /// </summary>
    const string Lang = "key|en|zh-CN\nVERSION_INIT|Checking version|检查版本\nRelease_Tips|Releasing |释放资源\n";

    /// <summary>Server, lang pack and version file; the caller adds package, data and CDN files before Start.</summary>
    static Game Serve(int socketType = 3)
    {
        Game game = new Game();
        game.Serve("{\"r_ver\": \"1\"}", socketType);
        game.Write("server/package/base_loading_lang.txt", Lang);
        game.Write("server/package/version.txt", "BundleVersion=1.0.0\nResVersion=1\n");
        return game;
    }

    static string Data(Game game, string name) { return Path.Combine(game.Root, "data/zworld", name); }

    /// <summary>Times DownLoadHelper started fetching this CDN file.</summary>
    static int Fetches(string name) { return EngineHost.Log.Count(l => l.Contains("/StreamingAssets/" + name + "__")); }

    /// <summary>
    /// Keeps everything up to the last bar and puts the new size after it: "d.txt|abc|5" with 99
    /// gives "d.txt|abc|99"; text with no bar becomes just the size.
    /// </summary>
    static string Sized(string entry, long size) { return entry.Substring(0, entry.LastIndexOf('|') + 1) + size; }

    static bool Inited(Game game) { return game.RunUntil(() => game.Logged("OnResourceInited")); }

    [Fact]
    public void UpdateFetchesOnlyTheChangedFileAndRecordsItsMd5()
    {
        using (Game game = Serve())
        {
            // a.txt matches on both sides and b.txt differs, so only b.txt is fetched and
            // files.txt ends with both served entries.
            game.Files("data/zworld", "a.txt", "alpha", "b.txt", "bravo");
            game.Files("server/StreamingAssets", "a.txt", "alpha", "b.txt", "bravo changed");
            game.Start();
            Assert.True(Inited(game));
            Assert.Equal(0, Fetches("a.txt"));
            Assert.Equal(1, Fetches("b.txt"));
            Assert.Equal("bravo changed", File.ReadAllText(Data(game, "b.txt")));
            string[] list = File.ReadAllLines(Data(game, "files.txt"));
            Assert.Equal(new[] { Game.Entry("a.txt", "alpha"), Game.Entry("b.txt", "bravo changed") }, list);
        }
    }

    [Fact]
    public void CarrierNetworkAsksFirstAndUpdatesOnYes()
    {
        using (Game game = Serve())
        {
            // On a carrier data network the update waits for the player; the tiny change shows as
            // 0M.
            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            game.Files("data/zworld", "a.txt", "alpha");
            game.Files("server/StreamingAssets", "a.txt", "alpha two");
            game.Start();
            Assert.True(game.Shows("Not on Wi-Fi, download 0M now?"));
            Assert.True(game.Shows("Updating resources 0%  0M"));
            game.RunUntil(() => false, 0.5f);
            // Nothing is fetched before the player answers.
            Assert.Equal(0, Fetches("a.txt"));
            Host.Click("Yes");
            Assert.True(Inited(game));
            Assert.Equal("alpha two", File.ReadAllText(Data(game, "a.txt")));
        }
    }

    [Theory]
    [InlineData(RuntimePlatform.LinuxPlayer, "ExtractHelper")]
    [InlineData(RuntimePlatform.Android, "AndroidExtractHelper")]
    public void FirstRunExtractsEveryPackageFileWithPercentAndSlider(RuntimePlatform platform, string helper)
    {
        using (Game game = Serve())
        {
            // The platform decides which extraction helper object is created.
            Application.platform = platform;
            string[] files = { "a.txt", "alpha", "b.txt", "bravo", "sub/c.txt", "charlie" };
            // Three package files, so the slider ends at 3 of 3.
            game.Files("package", files);
            game.Files("server/StreamingAssets", files);
            // A file already in the data folder is deleted by first-run extraction.
            game.Write("data/zworld/old.txt", "left from before");
            game.Start();
            Assert.True(game.Shows("释放资源100%"));
            Assert.Equal(3, StartLoading.Instance.slider.maxValue);
            Assert.Equal(3, StartLoading.Instance.slider.value);
            Assert.NotNull(GameObject.Find(helper));
            Assert.True(Inited(game));
            Assert.Equal("charlie", File.ReadAllText(Data(game, "sub/c.txt")));
            // The local files.txt is the package's list copied as is.
            Assert.Equal(File.ReadAllText(game.Root + "/package/files.txt"), File.ReadAllText(Data(game, "files.txt")));
            Assert.False(File.Exists(Data(game, "old.txt")));
            // The served list equals the package, so no CDN fetch happens at all.
            Assert.Equal(0, EngineHost.Log.Count(l => l.Contains("/StreamingAssets/") && l.Contains("__")));
        }
    }

    /// <summary>
    /// Same name and text pairs as the other helper, written straight to a zip file on disk.
    /// </summary>
    static void Zip(string path, params string[] nameAndText)
    {
        using (ZipOutputStream zs = new ZipOutputStream(File.Create(path)))
        {
            for (int i = 0; i < nameAndText.Length; i += 2)
            {
                zs.PutNextEntry(new ZipEntry(nameAndText[i]));
                byte[] bytes = Encoding.UTF8.GetBytes(nameAndText[i + 1]);
                zs.Write(bytes, 0, bytes.Length);
            }
        }
    }

    [Theory]
    [InlineData("{\"zipName\": \"res.zip\"}", true)]
    [InlineData("{\"zipName\": \"res.zip\", \"extract\": 1}", false)]
    public void IosConfigZipUnpacksThenUpdatesUnlessExtractIsOne(string config, bool unpacked)
    {
        // socketType 301 with an iPhone platform takes the path that reads
        // package/game/config.txt.
        using (Game game = Serve(301))
        {
            Application.platform = RuntimePlatform.IPhonePlayer;
            // With extract set to 1 the zip is not unpacked, and sub/c.txt is fetched from the CDN
            // instead.
            game.Write("package/game/config.txt", config);
            string list = Game.Entry("a.txt", "alpha") + "\n" + Game.Entry("sub/c.txt", "charlie") + "\n";
            // The zip also holds an entry named ../out.txt, which must not land outside the data
            // folder.
            Zip(game.Root + "/package/res.zip", "files.txt", list, "a.txt", "alpha", "sub/c.txt", "charlie", "../out.txt", "x");
            game.Files("server/StreamingAssets", "a.txt", "alpha", "sub/c.txt", "charlie");
            game.Start();
            Assert.True(Inited(game));
            Assert.Equal(unpacked, game.Logged("StartLoadZip:解压成功"));
            Assert.Equal(unpacked ? 0 : 1, Fetches("sub/c.txt"));
            Assert.Equal("charlie", File.ReadAllText(Data(game, "sub/c.txt")));
            Assert.Null(GameObject.Find("ExtractHelper"));
            Assert.False(File.Exists(game.Root + "/data/out.txt"));
        }
    }

    /// <summary>
    /// The renamed name is Util.md5 of the name plus "dat" with a .dat suffix, keeping only the
    /// first folder: "sub/c.txt" becomes "sub/" followed by md5("sub/c.txtdat") and ".dat".
    /// </summary>
    static string Renamed(string name)
    {
        string md5 = Util.md5(name + "dat");
        return (name.Contains("/") ? name.Split('/')[0] + "/" : "") + md5 + ".dat";
    }

    [Fact]
    public void RenamedResourcesAreExtractedAndUpdatedUnderTheirMd5Names()
    {
        using (Game game = Serve(301))
        {
            Application.platform = RuntimePlatform.IPhonePlayer;
            // The config's ext value turns on renamed resources.
            game.Write("package/game/config.txt", "{\"ext\": \"dat\"}");
            game.Write("package/files.txt", Game.Entry("a.txt", "alpha") + "\n" + Game.Entry("sub/c.txt", "charlie") + "\n");
            game.Write("package/" + Renamed("a.txt"), "alpha");
            game.Write("package/" + Renamed("sub/c.txt"), "charlie");
            game.Write("server/StreamingAssets/files.txt", Game.Entry("a.txt", "alpha") + "\n" + Game.Entry("sub/c.txt", "charlie 2") + "\n");
            game.Write("server/StreamingAssets/" + Renamed("a.txt"), "alpha");
            game.Write("server/StreamingAssets/" + Renamed("sub/c.txt"), "charlie 2");
            game.Start();
            Assert.True(Inited(game));
            // Only the changed file is fetched, under its renamed name.
            Assert.Equal(1, Fetches(Renamed("sub/c.txt")));
            Assert.Equal("alpha", File.ReadAllText(Data(game, Renamed("a.txt"))));
            // GetLocalPath maps the listed name to the renamed file in the data folder.
            Assert.Equal(Path.GetFullPath(Data(game, Renamed("sub/c.txt"))), Path.GetFullPath(GameManager.Instance.GetLocalPath("sub/c.txt")));
            Assert.Equal("charlie 2", File.ReadAllText(GameManager.Instance.GetLocalPath("sub/c.txt")));
        }
    }

    [Fact]
    public void EntriesOutsideDataPathAreSkipped()
    {
        using (Game game = Serve())
        {
            game.Files("data/zworld");
            game.Files("server/StreamingAssets", "ok.txt", "fine");
            // An entry that climbs out of StreamingAssets is appended after the valid list.
            File.AppendAllText(game.Root + "/server/StreamingAssets/files.txt", Game.Entry("../evil.txt", "evil") + "\n");
            game.Write("server/evil.txt", "evil");
            game.Start();
            Assert.True(Inited(game));
            Assert.True(game.Logged("skip res outside data path:../evil.txt"));
            Assert.False(File.Exists(game.Root + "/data/evil.txt"));
            // The skipped entry is left out of the saved list.
            Assert.Equal(new[] { Game.Entry("ok.txt", "fine") }, File.ReadAllLines(Data(game, "files.txt")));
        }
    }

    [Fact]
    public void WrongSizeIsFetchedOnceMoreThenRecordedOnlyIfRight()
    {
        using (Game game = Serve())
        {
            game.Files("data/zworld");
            game.Files("server/StreamingAssets", "d.txt", "delta", "e.txt", "cut");
            // d.txt is listed with size 99 but served as 5 bytes; e.txt is listed for "echo echo"
            // but served as "cut".
            game.Write("server/StreamingAssets/files.txt", Sized(Game.Entry("d.txt", "delta"), 99) + "\n" + Game.Entry("e.txt", "echo echo") + "\n");
            game.Start();
            // Waits for e.txt's first failed load before serving its right content.
            Assert.True(game.RunUntil(() => EngineHost.Log.Any(l => l.Contains("加载出错：") && l.Contains("/e.txt?v="))));
            game.Write("server/StreamingAssets/e.txt", "echo echo");
            Assert.True(Inited(game));
            Assert.Equal(2, Fetches("d.txt"));
            Assert.Equal(2, Fetches("e.txt"));
            Assert.True(game.Logged("file error"));
            // Each file is fetched twice; d.txt never matches its size, so only e.txt is recorded.
            Assert.Equal(new[] { Game.Entry("e.txt", "echo echo") }, File.ReadAllLines(Data(game, "files.txt")));
        }
    }

    [Fact]
    public void UpdateListIsAskedFourTimesThenFail()
    {
        using (Game game = Serve())
        {
            game.Files("data/zworld");
            game.Start();
            // No list is served, so the first update fails at once.
            Assert.True(game.Shows("更新失败!>"));
            game.Server.Stop();
            for (int attempt = 2; attempt <= 4; attempt++)
            {
                GameManager.Instance.StartUpdateResource();
                // Copies the loop counter so the lambda compares against a fixed count.
                int failed = attempt;
                Assert.True(game.RunUntil(() => EngineHost.Log.Count(l => l.Contains("UpdateMessage:更新失败")) == failed));
            }
            GameManager.Instance.StartUpdateResource();
            // The fifth call starts no update and shows the final failure text; four updates were
            // started and the CDN error count reached 3.
            Assert.True(game.Shows("Checking resources Fail"));
            Assert.Equal(4, EngineHost.Log.Count(l => l.Contains("开始更新：")));
            Assert.Equal(3, AppConst.cdnHostErrorCount);
            Assert.False(game.Logged("OnResourceInited"));
        }
    }

    [Fact]
    public void Md5ManagerComparesListsRefreshesSizesAndSaves()
    {
        using (Game game = new Game())
        {
            string a = Game.Entry("a.txt", "alpha"), b = Game.Entry("b.txt", "bravo");
            // gone.txt is listed but has no file on disk; b.txt's file no longer matches its
            // listed text.
            game.Write("data/zworld/files.txt", a + "\n" + b + "\ngone.txt|0123|9\n");
            game.Write("data/zworld/a.txt", "alpha");
            game.Write("data/zworld/b.txt", "bravo, longer now");
            game.Write("data/zworld/local.txt", "only here");
            Md5Manager.InitLocal();
            foreach (string line in new[] { a, b, Game.Entry("c.txt", "c") })
            {
                string[] f = line.Split('|');
                // Arguments are the name, MD5 and size, then the name again.
                Md5Manager.AddServer(f[0], f[1], f[2], f[0]);
            }
            Assert.True(Md5Manager.IsCorrect("a.txt"));
            Assert.True(Md5Manager.IsCorrect("b.txt"));
            // c.txt exists only on the server list and local.txt only on disk, so neither counts
            // as correct.
            Assert.False(Md5Manager.IsCorrect("c.txt"));
            Assert.False(Md5Manager.IsCorrect("local.txt"));

            // After the disk is re-read, b.txt no longer matches its server entry.
            Md5Manager.GetLocalMd5();
            Assert.True(Md5Manager.IsCorrect("a.txt"));
            Assert.False(Md5Manager.IsCorrect("b.txt"));

            Md5Manager.SaveLocal();
            // The saved list keeps b.txt's old MD5 with its new size of 17 bytes ("bravo, longer
            // now") and records the missing gone.txt with size 0.
            Assert.Equal(new[] { a, Sized(b, 17), "gone.txt|0123|0" }, File.ReadAllLines(Data(game, "files.txt")));
        }
    }
}
