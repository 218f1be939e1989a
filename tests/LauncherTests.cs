/*
 * Tests for the launcher: how it picks a language and reads its string table, how it starts
 * against a local test server, and how it parses reply strings. Each case starts with
 * Host.NewScene, which gives it a new data folder and clears the engine and the string manager's
 * static cache. Fields such as Application.systemLanguage and Application.platform are not cleared
 * this way, so a test that changes them sets them back before it ends.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class LauncherTests
{
    [Fact]
    public void LanguageComesFromUserCfgThenSystemThenDefault()
    {
        string resources = Host.NewFolder();
        Host.Write(resources + "/LanguageSet.txt", "English,French|English");
        // The id 4500001 appears twice and the later line wins ("Connexion lente"). The escaped \n
        // in the first text is never checked.
        Host.Write(resources + "/French/FontText.txt", "4500002\t\n4500001\tR\u00e9seau\\nlent\n4500001\tConnexion lente\n");

        Host.NewScene(resources);
        // German is not in LanguageSet, so the default after the bar, English, is used.
        Application.systemLanguage = SystemLanguage.German;
        Assert.Equal("English", FontTextPropertyMgr.GetLauStr());

        Host.NewScene(resources);
        Application.systemLanguage = SystemLanguage.French;
        Assert.Equal("French", FontTextPropertyMgr.GetLauStr());
        Assert.Equal("Connexion lente", FontTextPropertyMgr.GetStr(4500001));
        Assert.Null(FontTextPropertyMgr.GetStr(4509999));
        // A line with an id and no text is skipped, and the rest of the table still loads.
        Assert.Null(FontTextPropertyMgr.GetStr(4500002));

        Host.NewScene(resources);
        // The language is read from the twelfth line of user.cfg. It takes priority over the
        // system language, which is still French here.
        Host.Write(MobileGameDemo.PublicInfo.ClientUserPersistentDataPath + "/user.cfg", "1\n2\n3\n4\n5\n6\n7\n8\n9\n10\n11\nEnglish\n");
        Assert.Equal("English", FontTextPropertyMgr.GetLauStr());

        // A saved language outside LanguageSet falls back to the system's.
        Host.NewScene(resources);
        Host.Write(MobileGameDemo.PublicInfo.ClientUserPersistentDataPath + "/user.cfg", "1\n2\n3\n4\n5\n6\n7\n8\n9\n10\n11\nKlingon\n");
        Assert.Equal("French", FontTextPropertyMgr.GetLauStr());
        // NewScene does not reset the system language, so it is set back for the tests that run
        // later.
        Application.systemLanguage = SystemLanguage.English;
    }

    [Fact]
    public void MultiKeyDictionaryAddsTheInnerDictionaryOnRead()
    {
        MultiKeyDictionary<string, int, string> dic = new MultiKeyDictionary<string, int, string>();
        Assert.False(dic.ContainsKey("a", 1));
        // Reading dic["a"] creates the inner dictionary, so this assignment works without adding
        // it first.
        dic["a"][1] = "x";
        Assert.True(dic.ContainsKey("a", 1));
        Assert.False(dic.ContainsKey("a", 2));
        Assert.False(dic.ContainsKey("b", 1));
        Assert.Equal("x", dic["a"][1]);
    }
}

public class LauncherStartTests
{
    [Fact]
    public void LauncherEntersTheGameWhenTheVersionIsCurrent()
    {
        using (TestServer server = new TestServer())
        {
            // The server's fourth version field decides which background shows: "1" shows
            // BeiJingFake and "0" shows BeiJing. The local copy always uses "0".
            foreach (string fake in new string[] { "1", "0" })
            {
                Host.NewScene(Host.Resources(Host.Version(server, "1.0.0.0", "0")));
                server.Put("/Version.bytes", Host.Version(server, "1.0.0.0", fake));
                // Cleared so that the check below shows that this start set it.
                MobileGameDemo.LuaInitHelper.Lua = null;
                Host.StartLauncher();
                Transform ui = GameObject.Find("UI Root").transform;
                Assert.True(ui.FindChild("Logo").gameObject.activeSelf);

                Assert.True(Host.RunUntil(Host.EnteredGame));
                MonoBehaviour manager = GameObject.Find("GameManager").GetComponent<MonoBehaviour>();
                Assert.Equal("MobileGameDemo.GameManager", manager.GetType().FullName);
                Assert.NotNull(manager.GetType().Assembly.GetType("MobileGameDemo.LuaInitHelper").GetField("Lua").GetValue(null));
                // Local and server versions match, so both labels end in 1.0.0.0.
                Assert.Equal(FontTextPropertyMgr.GetStr(4500016) + "1.0.0.0", Host.Label("UI Root/BanBen/ZuiXing"));
                Assert.Equal(FontTextPropertyMgr.GetStr(4500006) + "1.0.0.0", Host.Label("UI Root/BanBen/DanQian"));
                Assert.Equal(fake == "1", ui.FindChild("BeiJingFake").gameObject.activeSelf);
                Assert.Equal(fake != "1", ui.FindChild("BeiJing").gameObject.activeSelf);
            }

            // The editor has no SDK to ask, so the update starts at once.
            Host.NewScene(Host.Resources(Host.Version(server, "1.0.0.0", "0")));
            Application.platform = RuntimePlatform.WindowsEditor;
            try
            {
                string log = Host.Log(delegate
                {
                    Host.StartLauncher();
                    Assert.True(Host.RunUntil(Host.EnteredGame));
                });
                Assert.DoesNotContain("SdkInit", log);
            }
            finally
            {
                // Restored in finally so that later tests run as Android even if an assertion
                // fails.
                Application.platform = RuntimePlatform.Android;
            }
        }
    }

    [Fact]
    public void SplitStringToDicReadsThePairs()
    {
        // Pairs are separated by "#&#and#&#", and each one reads key, "#=#equal#=#", value. For
        // example, "needUpdate#=#equal#=#0" maps needUpdate to "0".
        Dictionary<string, string> dic = Launcher.SplitStringToDic("isSuccess#=#equal#=#1#&#and#&#needUpdate#=#equal#=#0#&#and#&#isForce#=#equal#=#1");
        Assert.Equal(3, dic.Count);
        Assert.Equal("1", dic["isSuccess"]);
        Assert.Equal("0", dic["needUpdate"]);
        Assert.Equal("1", dic["isForce"]);
        Assert.Empty(Launcher.SplitStringToDic(string.Empty));
    }
}
