/*
 * Drives game start-up through the project's Lua and checks what reaches C# from it. Boot lays out
 * a local package and an identical served copy holding Game.lua, a probe script, a manifest, font
 * asset text and a zipped basedata file. Its files.txt line carries the zip's MD5 and length, and
 * Boot then starts the game. The first test waits for Game.PrepareLoad in the log, then checks
 * three things: the Start, ShowLoad and PrepareLoad order, that basedata was unpacked under
 * Util.DataPath, and that fonts were indexed by language. The second loads the probe through
 * LuaManager, calls it with Util.CallMethod and checks what GameManager and PlayerPrefs received,
 * then sends Escape.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using LuaFramework;
using LuaInterface;
using UnityEngine;
using Xunit;

public class LuaTests
{
    /// <summary>
    /// A header row of key and language columns followed by one key row, served as the base loading
    /// language pack.
    /// </summary>
    const string Lang = "key|en|zh-CN\nVERSION_INIT|Checking version|检查版本\n";
    /// <summary>
    /// An indented outline of one FontSet asset with en and zh groups, each holding Bold and
    /// Regular text objects; the first test expects the font table keyed en then zh, and zh's
    /// Regular entry named "Regular".
    /// </summary>
    const string Fonts = "asset FontSet\n  obj en\n    obj Bold Text\n    obj Regular Text\n  obj zh\n    obj Bold Text\n    obj Regular Text\n";
    // A Lua file only the package holds: loading it shows Lua is read from DataPath/lua/.
    const string Probe = "Probe = {}\n"
        + "function Probe.Tips(n, total)\n  GameManager:CreateLoad()\n  GameManager:SetPreLoadTips(n, total)\n  return n / total\nend\n"
        + "function Probe.Token(token)\n  GameManager:SaveAuthTokenToLocal(token)\nend\n";

    /// <summary>
    /// Takes alternating entry names and texts, so an odd argument count reads past the array at i
    /// + 1.
    /// </summary>
    static byte[] Zip(params string[] nameAndText)
    {
        MemoryStream ms = new MemoryStream();
        using (ZipOutputStream zip = new ZipOutputStream(ms))
        {
            for (int i = 0; i < nameAndText.Length; i += 2)
            {
                zip.PutNextEntry(new ZipEntry(nameAndText[i]));
                byte[] data = Encoding.UTF8.GetBytes(nameAndText[i + 1]);
                zip.Write(data, 0, data.Length);
            }
        }
        // ToArray runs after the using block so the zip's closing records are already written;
        // MemoryStream.ToArray still returns the bytes once the stream is closed.
        return ms.ToArray();
    }

    /// <summary>The package and the CDN: the project's Game.lua, the probe, the manifest, fonts and a basedata zip.</summary>
    static Game Boot()
    {
        Game game = new Game();
        game.Serve("{\"ver\": \"1.0.0\", \"r_ver\": \"1\"}");
        game.Write("server/package/base_loading_lang.txt", Lang);
        game.Write("server/package/version.txt", "BundleVersion=1.0.0\nResVersion=1\n");
        // Reads Game.lua from the test output folder, so the project's Lua must be copied next to
        // the test binaries.
        string gameLua = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Lua/Logic/Game.lua"));
        byte[] baseData = Zip("config/hero.json", "{\"hero\": 1}", "item.txt", "item=2");
        // Lower-case hex, to match the name|md5|size lines of files.txt.
        string md5 = Convert.ToHexString(MD5.HashData(baseData)).ToLower();
        // The package and the served StreamingAssets get the same content and the same basedata
        // line.
        foreach (string folder in new[] { "package", "server/StreamingAssets" })
        {
            // Pairs of relative path and text; the file named StreamingAssets holds the dependency
            // manifest and common.unity3d holds the font outline.
            game.Files(folder, "lua/Logic/Game.lua", gameLua, "lua/Logic/Probe.lua", Probe,
                "StreamingAssets", "dep common.unity3d\n", "common.unity3d", Fonts);
            File.WriteAllBytes(Path.Combine(game.Root, folder, "basedata.txt"), baseData);
            // AppendAllText creates files.txt if it is absent; the line is name, MD5 and byte
            // length joined by bars.
            File.AppendAllText(Path.Combine(game.Root, folder, "files.txt"), "basedata.txt|" + md5 + "|" + baseData.Length + "\n");
        }
        game.Start();
        return game;
    }

    [Fact]
    public void MainStartUpRunsGameLuaUnpacksBaseDataAndLoadsFontsThenPrepares()
    {
        using (Game game = Boot())
        {
            // RunUntil gives up after 20 seconds and returns false.
            Assert.True(game.RunUntil(() => game.LogText.Contains("Game.PrepareLoad"), 20));
            string lua = game.LogText;
            // IndexOf gives -1 for a missing marker; requiring start >= 0 with start < show <
            // PrepareLoad proves all three were logged, in that order.
            int start = lua.IndexOf("Game.Start"), show = lua.IndexOf("Game.ShowLoad");
            Assert.True(start >= 0 && start < show && show < lua.IndexOf("Game.PrepareLoad"));
            Assert.True(AppConst.LuaOK);
            Assert.Equal("{\"hero\": 1}", File.ReadAllText(Util.DataPath + "config/hero.json"));
            Assert.Equal("item=2", File.ReadAllText(Util.DataPath + "item.txt"));
            Assert.Equal(new[] { "en", "zh" }, LuaBehaviour.fonts.Keys);
            Assert.Equal("Regular", LuaBehaviour.fonts["zh"]["Regular"].name);
            Assert.True(game.Logged("SelfTrackEvent:game_lua_ok"));
            Assert.DoesNotContain("ForwardCamera/Load", EngineHost.Screen());
        }
    }

    [Fact]
    public void LuaCallsCarryArgumentsToGameManagerAndMainReachesLua()
    {
        using (Game game = Boot())
        {
            Assert.True(game.RunUntil(() => game.LogText.Contains("Game.PrepareLoad"), 20));
            LuaManager lua = AppFacade.Instance.GetManager<LuaManager>("LuaManager");

            // A missing Lua file surfaces as a LuaException whose message names the requested
            // path.
            LuaException missing = Assert.Throws<LuaException>(() => lua.DoFile("Logic/Missing"));
            Assert.Contains("Logic/Missing", missing.Message);
            lua.DoFile("Logic/Probe");

            // Integer percent of 1 of 3, on a loading screen made again from Lua.
            object[] result = Util.CallMethod("Probe", "Tips", 1, 3);
            // Lua numbers come back as double; the comparison is to six decimals.
            Assert.Equal(1.0 / 3, (double)result[0], 6);
            Assert.True(game.Shows("\"Loading 33%\""));
            // Calling a function the Lua table lacks returns null instead of throwing.
            Assert.Null(Util.CallMethod("Probe", "Nothing"));

            Util.CallMethod("Probe", "Token", "tok-1");
            Assert.Equal("tok-1", PlayerPrefs.GetString(ClientSettings.AUTH_TOKEN));
            // An empty token makes SaveAuthTokenToLocal raise an error inside Lua, which reaches
            // C# as a LuaException.
            LuaException empty = Assert.Throws<LuaException>(() => Util.CallMethod("Probe", "Token", ""));
            Assert.Contains("token is Null or Empty", empty.ToString());
            // The failed call left the earlier token in place.
            Assert.Equal("tok-1", AppConst.auth_token);

            EngineHost.QueueKey(KeyCode.Escape);
            // The RunUntil result is ignored here; QuitRequested is asserted on its own below.
            game.RunUntil(() => EngineHost.QuitRequested, 2);
            Assert.Contains("Game.QuitGame", game.LogText);
            Assert.True(EngineHost.QuitRequested);
        }
    }
}
