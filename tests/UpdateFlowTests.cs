/*
 * Drives the launcher end to end against a TestServer. Each test builds a scene whose resources
 * carry an installed version, has the server offer a version, starts the launcher and steps frames
 * until the UI or the server shows the expected outcome. HotUpdate builds the offer that several
 * tests share, and Field reads a value out of a posted form.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using GameResUpdate;
using MobileGameDemo;
using UnityEngine;
using Xunit;

public class UpdateFlowTests
{
    const string Res = "Client/GameRes/Resources/";

    /// <summary>
    /// A server that offers 1.0.0.1: the local MD5 list with Msg's md5 changed, plus the new
    /// entries given, each an fpath and its size. Returns the MD5 bundle that the server packs.
    /// </summary>
    static byte[] HotUpdate(TestServer server, params string[] newEntries)
    {
        MD5File local = new MD5File();
        // Reads the installed MD5 list so that the offer repeats every local entry.
        GameResUpdateMng.parseMD5File(GameResUpdateMng.OpenTextWithAssetBundle(Res + "MD5File.txt").text, ref local);
        StringBuilder xml = new StringBuilder("<files>");
        foreach (var entry in local.mPathMD5)
        {
            // Only Msg's md5 differs, so it is the one existing entry the offer marks as changed;
            // every entry claims size 3000.
            string md5 = entry.Key == Res + "Msg.bytes.bytes" ? "changed" : entry.Value;
            xml.AppendFormat("<file fpath=\"{0}\" md5=\"{1}\" size=\"3000\" />", entry.Key, md5);
        }
        // newEntries comes in pairs of fpath and size; an odd count throws on newEntries[i + 1].
        for (int i = 0; i < newEntries.Length; i += 2)
        {
            xml.AppendFormat("<file fpath=\"{0}\" md5=\"new\" size=\"{1}\" />", newEntries[i], newEntries[i + 1]);
        }
        byte[] md5Bundle = Host.Bundle("MD5File.txt", Host.Bytes(xml.Append("</files>").ToString()));
        server.Put("/Version.bytes", Host.Version(server, "1.0.0.1", "0"));
        // The MD5 list is bundled, then wrapped again in an LZAMCompressed bundle; HotUpdate
        // returns the inner bundle, which the client is expected to store.
        server.Files["/1.0.0.1/" + Res + "MD5File.txt.bytes"] = Host.Bundle("LZAMCompressed", md5Bundle);
        server.Files["/1.0.0.1/" + Res + "Msg.bytes.bytes"] = Host.Bundle("LZAMCompressed", File.ReadAllBytes(Engine.ResourcesFolder + "/" + Res + "Msg.bytes.bytes"));
        server.Files["/1.0.0.1/" + Res + "Extra.bytes"] = Host.Bundle("LZAMCompressed", Host.Bytes("extra data"));
        return md5Bundle;
    }

    static bool BadConnectShown()
    {
        // Throws if UI Root or its BadConnect child is missing.
        return GameObject.Find("UI Root").transform.FindChild("BadConnect").gameObject.activeSelf;
    }

    [Fact]
    public void HotUpdateFetchesOnlyChangedFilesThenEntersTheGame()
    {
        using (TestServer server = new TestServer())
        {
            Host.NewScene(Host.Resources(Host.Version(server, "1.0.0.0", "0")));
            byte[] md5Bundle = HotUpdate(server, Res + "Extra.bytes", "2000");
            Host.StartLauncher();

            // Msg's 3000 bytes plus Extra's 2000 make 5000 bytes, which is 4.88 KB at 1024 bytes
            // per KB and shows as 4.9KB; unchanged entries add nothing.
            string offer = string.Format(FontTextPropertyMgr.GetStr(4500017), "1.0.0.1", "4.9KB");
            Assert.True(Host.RunUntil(delegate { return Host.MessageText() == offer; }));
            Host.Confirm();
            Assert.True(Host.RunUntil(Host.EnteredGame));

            Assert.Equal(1, server.Count("/1.0.0.1/" + Res + "Msg.bytes.bytes"));
            Assert.Equal(1, server.Count("/1.0.0.1/" + Res + "Extra.bytes"));
            Assert.Equal(0, server.Count("/1.0.0.1/" + Res + "Client.bytes.bytes"));
            Assert.Equal(0, server.Count("/1.0.0.1/" + Res + "protobuf-net.bytes.bytes"));
            string abs = PublicInfo.ClientABsPersistentDataPath + "/";
            Assert.Equal(File.ReadAllBytes(Engine.ResourcesFolder + "/" + Res + "Msg.bytes.bytes"), File.ReadAllBytes(abs + Res + "Msg.bytes.bytes"));
            Assert.Equal("extra data", File.ReadAllText(abs + Res + "Extra.bytes"));
            Assert.False(File.Exists(abs + Res + "Client.bytes.bytes"));
            // The saved MD5 file equals the inner bundle, not the LZAMCompressed wrapper that the
            // server sent.
            Assert.Equal(md5Bundle, File.ReadAllBytes(abs + Res + "MD5File.txt.bytes"));
            Assert.Equal(Host.Version(server, "1.0.0.1", "0"), File.ReadAllText(abs + "Version.bytes"));
            Assert.Equal("4KB/4KB", Host.Label("UI Root/Progress/ProgressText"));

            // A later start reads the new version and finds nothing to update.
            Host.Restart();
            Host.StartLauncher();
            Assert.True(Host.RunUntil(Host.EnteredGame));
            Assert.Equal(FontTextPropertyMgr.GetStr(4500006) + "1.0.0.1", Host.Label("UI Root/BanBen/DanQian"));
            // Still one request: with the versions now equal, the second start does not fetch the
            // MD5 list.
            Assert.Equal(1, server.Count("/1.0.0.1/" + Res + "MD5File.txt.bytes"));
        }
    }

    [Fact]
    public void ForcedAppUpdateOpensTheAddressOfTheSdkChannel()
    {
        using (TestServer server = new TestServer())
        {
            // Runs once with the Official channel listed in ForceUpdate.txt and once with only
            // another channel, each time in a fresh scene.
            foreach (bool listed in new bool[] { true, false })
            {
                Host.NewScene(Host.Resources(Host.Version(server, "1.0.0.0", "0")));
                server.Put("/Version.bytes", Host.Version(server, "1.1.0.0", "0"));
                server.Put("/ForceUpdate.txt", (listed ? "# Official " + server.Url + "/official.apk\n" : "") + "# Other " + server.Url + "/other.apk\n");
                Host.StartLauncher();
                string prompt = FontTextPropertyMgr.GetStr(listed ? 4500023u : 4500024u);
                Assert.True(Host.RunUntil(delegate { return Host.MessageText() == prompt; }));
                if (listed)
                {
                    string log = Host.Log(Host.Confirm);
                    Assert.Contains("Application.OpenURL " + server.Url + "/official.apk", log);
                    Assert.Equal(FontTextPropertyMgr.GetStr(4500025), Host.MessageText());
                }
            }
        }
    }

    [Fact]
    public void DownloadsAreRetriedAndPathsOutsideClientABsAreRefused()
    {
        using (TestServer server = new TestServer())
        {
            Host.NewScene(Host.Resources(Host.Version(server, "1.0.0.0", "0")));
            // The extra pair ../x names a file outside ClientABs; the server answers it at /x,
            // which is fetched once below but must not be written to persistentDataPath/x.
            HotUpdate(server, Res + "Extra.bytes", "2000", "../x", "10");
            server.Files["/x"] = Host.Bundle("LZAMCompressed", Host.Bytes("outside"));
            // Two 500s on the version file: the first is retried, and the second is expected to
            // show BadConnect.
            server.Fail["/Version.bytes"] = 2;
            // Extra fails twice and succeeds on the third request, so it is fetched three times in
            // all.
            server.Fail["/1.0.0.1/" + Res + "Extra.bytes"] = 2;
            Host.StartLauncher();

            // The version file may fail once; the second failure shows BadConnect.
            Assert.True(Host.RunUntil(BadConnectShown));
            Assert.Equal(2, server.Count("/Version.bytes"));
            // The offer appears once a later request succeeds, and BadConnect must be hidden by
            // then.
            Assert.True(Host.RunUntil(delegate { return Host.MessageText() != null; }));
            Assert.False(BadConnectShown());
            Host.Confirm();
            Assert.True(Host.RunUntil(Host.EnteredGame));

            Assert.Equal(3, server.Count("/1.0.0.1/" + Res + "Extra.bytes"));
            Assert.Equal("extra data", File.ReadAllText(PublicInfo.ClientABsPersistentDataPath + "/" + Res + "Extra.bytes"));
            Assert.Equal(1, server.Count("/x"));
            Assert.False(File.Exists(Application.persistentDataPath + "/x"));
        }
    }

    [Fact]
    public void AFileThatCannotBeWrittenEndsTheHotUpdateAtTheDiskFullBox()
    {
        using (TestServer server = new TestServer())
        {
            Host.NewScene(Host.Resources(Host.Version(server, "1.0.0.0", "0")));
            HotUpdate(server, Res + "Extra.bytes", "2000");
            // Extra now carries 5000 zero bytes, which are written to the path that DiskFull
            // blocks.
            server.Files["/1.0.0.1/" + Res + "Extra.bytes"] = Host.Bundle("LZAMCompressed", new byte[5000]);
            string abs = PublicInfo.ClientABsPersistentDataPath + "/";
            // A UniqueCode that matches the resources, together with DecompressSuccess, makes this
            // start count as the same install, so ClientABs is not emptied first, as the last
            // start of ANewInstallEmptiesClientABsAndTheSameOneKeepsIt shows.
            Host.Write(abs + "UniqueCode.bytes", File.ReadAllText(Engine.ResourcesFolder + "/UniqueCode.bytes"));
            Host.Write(abs + "DecompressSuccess", "");
            Host.DiskFull(abs + Res + "Extra.bytes");
            Host.StartLauncher();
            Assert.True(Host.RunUntil(delegate { return Host.MessageText() != null; }));
            Host.Confirm();
            Assert.True(Host.RunUntil(delegate { return Host.MessageText() == FontTextPropertyMgr.GetStr(4500020); }));
            // The extra time lets any late write of the version file, or entry into the game, show
            // up before the checks.
            Host.RunFor(0.3);

            // The new version is not written, so the next start updates again.
            Assert.False(File.Exists(abs + "Version.bytes"));
            Assert.False(Host.EnteredGame());
        }
    }

    [Fact]
    public void ANewInstallEmptiesClientABsAndTheSameOneKeepsIt()
    {
        using (TestServer server = new TestServer())
        {
            Host.NewScene(Host.Resources(Host.Version(server, "1.0.0.0", "0")));
            server.Put("/Version.bytes", Host.Version(server, "1.0.0.0", "0"));
            string abs = PublicInfo.ClientABsPersistentDataPath;
            Host.Write(abs + "/UniqueCode.bytes", "an older install");
            Host.Write(abs + "/DecompressSuccess", "");
            Host.Write(abs + "/Client/old.bytes", "old");
            Host.StartLauncher();
            // Waits until the update manager exists; the checks below expect the install check to
            // have run by then.
            Assert.True(Host.RunUntil(delegate { return GameResUpdateMng.GetSingleton() != null; }));

            // The older UniqueCode counts as a new install: Client is deleted, the code is
            // rewritten from the resources and DecompressSuccess still exists.
            Assert.False(Directory.Exists(abs + "/Client"));
            Assert.Equal(File.ReadAllText(Engine.ResourcesFolder + "/UniqueCode.bytes"), File.ReadAllText(abs + "/UniqueCode.bytes"));
            Assert.True(File.Exists(abs + "/DecompressSuccess"));

            // Written after the first start, so the next start, now with a matching UniqueCode,
            // must keep it.
            Host.Write(abs + "/Client/kept.bytes", "kept");
            Host.Restart();
            Host.StartLauncher();
            Assert.True(Host.RunUntil(delegate { return GameResUpdateMng.GetSingleton() != null; }));
            Assert.True(File.Exists(abs + "/Client/kept.bytes"));
        }
    }

    static string Field(byte[] post, string name)
    {
        // Singleline lets . cross lines, and the lazy groups take the value between a part's blank
        // line and the next CRLF plus boundary. For name="post"\r\n\r\ntimed out\r\n--x it returns
        // timed out; with no match, Groups[1].Value is empty.
        Match m = Regex.Match(Encoding.UTF8.GetString(post), "name=\"" + name + "\".*?\r\n\r\n(.*?)\r\n--", RegexOptions.Singleline);
        return m.Groups[1].Value;
    }

    [Fact]
    public void ConnectionReportsPostOneFormEachToTheVersionFilesAddress()
    {
        using (TestServer server = new TestServer())
        {
            Host.NewScene();
            // With 0 as the last field there is no upload address, so BadConnect posts nothing.
            CommonInfoUpload.ParseUpLoadUrlFromVersionFile("a|b|1.0.0.0|0|0|f|0");
            CommonInfoUpload.BadConnect("off");
            Host.RunFor(0.3);
            Assert.Empty(server.Posts);

            CommonInfoUpload.ParseUpLoadUrlFromVersionFile("a|b|1.0.0.0|0|0|f|" + server.Url + "/log");
            CommonInfoUpload.BadConnect("timed out");
            Assert.True(Host.RunUntil(delegate { return server.Posts.Count == 1; }));
            // A second BadConnect posts nothing and LongConnect adds the second form; the extra
            // 0.3 s confirms that no third form arrives.
            CommonInfoUpload.BadConnect("timed out again");
            CommonInfoUpload.LongConnect("slow");
            Assert.True(Host.RunUntil(delegate { return server.Posts.Count == 2; }));
            Host.RunFor(0.3);

            Assert.Equal(2, server.Posts.Count);
            Assert.Equal(2, server.Count("/log"));
            Assert.StartsWith("BadConnect_Android_Official_", Field(server.Posts[0], "Name"));
            Assert.Equal("timed out", Field(server.Posts[0], "post"));
            Assert.StartsWith("LongConnect_Android_Official_", Field(server.Posts[1], "Name"));
            Assert.Equal("slow", Field(server.Posts[1], "post"));
        }
    }
}
