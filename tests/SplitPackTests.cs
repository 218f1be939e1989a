using System;
using System.IO;
using System.Linq;
using System.Text;
using MobileGameDemo;
using SharpCompress.Compressors.LZMA;
using UnityEngine;
using Xunit;

public class SplitPackTests
{
    static T Updater<T>() where T : Component
    {
        return GameObject.Find("Launcher").GetComponent<T>();
    }

    [Fact]
    public void SplitObbIsDownloadedJoinedInListOrderThenRestarts()
    {
        using (TestServer server = new TestServer())
        {
            string resources = Host.Resources(Host.Version(server, "1.0.0.0", "0"));
            Host.Write(resources + "/USESPLITOBB.txt", "");
            Host.Write(resources + "/OBBFileServer.txt", server.Url + "|main.obb|com.demo.game|guid-6");
            Host.NewScene(resources);
            server.Put("/Version.bytes", Host.Version(server, "1.0.0.0", "0"));
            server.Put("/OBBFileServer.txt.bytes", server.Url + "|main.obb|com.demo.game|guid-6");
            server.Put("/OBBFileSize.txt.bytes", "<files><file fpath=\"c.part\" size=\"5\" /><file fpath=\"a.part\" size=\"6\" /><file fpath=\"b.part\" size=\"5\" /></files>");
            server.Put("/c.part", "first");
            server.Put("/a.part", "second");
            server.Put("/b.part", "third");
            Host.StartLauncher();

            Assert.True(Host.RunUntil(delegate { return Host.MessageText() == string.Format(FontTextPropertyMgr.GetStr(4500047), "16b"); }));
            Host.Confirm();
            string abs = PublicInfo.ClientABsPersistentDataPath + "/";
            Assert.True(Host.RunUntil(delegate { return File.Exists(abs + "a.part_complete") && File.Exists(abs + "b.part_complete") && File.Exists(abs + "c.part_complete"); }));

            // A part that is gone when the join reads it fails the join as a full disk does: it ends at the
            // disk-full box, the rest stays, and nothing is marked complete.
            File.Delete(abs + "c.part");
            Assert.True(Host.RunUntil(delegate { return Host.MessageText() == FontTextPropertyMgr.GetStr(4500020); }));
            Host.RunFor(0.2);
            Assert.False(File.Exists(Application.persistentDataPath + "/OBBFileComplete.txt"));
            Assert.Equal(new string[] { "a.part", "a.part_complete", "b.part", "b.part_complete", "c.part_complete" },
                Array.ConvertAll(Directory.GetFiles(abs), Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));

            // The next start fetches the missing part and joins again.
            Host.Restart();
            Host.StartLauncher();
            Assert.True(Host.RunUntil(delegate { return Host.MessageText() == string.Format(FontTextPropertyMgr.GetStr(4500047), "5b"); }));
            Host.Confirm();
            Assert.True(Host.RunUntil(delegate { return Host.MessageText() == string.Format(FontTextPropertyMgr.GetStr(4500044), "5b"); }));

            Assert.Equal("firstsecondthird", File.ReadAllText(Application.persistentDataPath + "/sdcard/Android/obb/com.demo.game/main.obb"));
            Assert.Empty(Directory.GetFiles(abs));
            Assert.Equal("guid-6", File.ReadAllText(Application.persistentDataPath + "/OBBFileComplete.txt"));
            Assert.Contains("Connector.RestartGame", Host.Log(Host.Confirm));

            // With the OBB in place, the next start goes to the main updater.
            Host.Restart();
            Host.StartLauncher();
            Assert.True(Host.RunUntil(Host.EnteredGame));
            Assert.Null(Updater<OBBResUpdate.GameResUpdateMng>());

            // A server with another guid means a new app, and nothing is downloaded.
            Host.NewScene(resources);
            server.Put("/OBBFileServer.txt.bytes", server.Url + "|main.obb|com.demo.game|guid-7");
            Host.StartLauncher();
            Assert.True(Host.RunUntil(delegate
            {
                OBBResUpdate.GameResUpdateMng obb = Updater<OBBResUpdate.GameResUpdateMng>();
                return obb != null && obb.mflag == OBBResUpdate.GameResUpdateMng.EUpdateFlag.eUpdateApk;
            }));
            Host.RunFor(0.3);
            Assert.Equal(2, server.Count("/OBBFileSize.txt.bytes"));
            Assert.Equal(1, server.Count("/a.part"));
        }
    }

    /// <summary>
    /// An AllText pack: 10 ASCII digits of header length, the header, then the data.
    /// </summary>
    static byte[] Pack(params string[] nameAndText)
    {
        StringBuilder header = new StringBuilder("<AllText>");
        StringBuilder data = new StringBuilder();
        for (int i = 0; i < nameAndText.Length; i += 2)
        {
            header.AppendFormat("<File Name=\"{0}\" StartPos=\"{1}\" Length=\"{2}\"/>", nameAndText[i], data.Length, nameAndText[i + 1].Length);
            data.Append(nameAndText[i + 1]);
        }
        header.Append("</AllText>");
        return Encoding.ASCII.GetBytes(header.Length.ToString("D10") + header + data);
    }

    /// <summary>
    /// The LZMA-alone layout: properties, the 8-byte size, then the data.
    /// </summary>
    static byte[] Lzma(byte[] data)
    {
        MemoryStream packed = new MemoryStream();
        MemoryStream file = new MemoryStream();
        using (LzmaStream lzma = new LzmaStream(new LzmaEncoderProperties(), false, packed))
        {
            file.Write(lzma.Properties, 0, 5);
            lzma.Write(data, 0, data.Length);
        }
        file.Write(BitConverter.GetBytes((long)data.Length), 0, 8);
        byte[] compressed = packed.ToArray();
        file.Write(compressed, 0, compressed.Length);
        return file.ToArray();
    }

    [Fact]
    public void FirstAbPackIsDecompressedAndUnpackedThenTheMainUpdaterGoesOn()
    {
        using (TestServer server = new TestServer())
        {
            byte[] pack1 = Lzma(Pack("a-|+b.txt", "bbb", "c.txt", "cccc"));
            byte[] pack2 = Lzma(Pack("d-|+e-|+f.txt", "fff"));
            string resources = Host.Resources(Host.Version(server, "1.0.0.0", "0"));
            Host.Write(resources + "/USEFIRSTABPACK.txt", "");
            Host.Write(resources + "/FirstABPackServer.txt", server.Url + "|guid-7");
            server.Put("/Version.bytes", Host.Version(server, "1.0.0.0", "0"));
            server.Put("/FirstABPackServer.txt.bytes", server.Url + "|guid-7");
            server.Put("/FirstABPackSize.txt.bytes", "<files><file fpath=\"pack1\" size=\"1000\" /><file fpath=\"pack2\" size=\"2000\" /></files>");
            server.Files["/pack1"] = pack1;
            server.Files["/pack2"] = pack2;

            foreach (bool pack1Downloaded in new bool[] { false, true })
            {
                Host.NewScene(resources);
                string abs = PublicInfo.ClientABsPersistentDataPath + "/";
                string size = pack1Downloaded ? "2KB" : "2.9KB";
                if (pack1Downloaded)
                {
                    // An earlier run fetched pack1 but did not unpack it.
                    Host.Write(abs + "UniqueCode.bytes", File.ReadAllText(resources + "/UniqueCode.bytes"));
                    Host.Write(abs + "DecompressSuccess", "");
                    File.WriteAllBytes(abs + "pack1CompressTemp", pack1);
                    Host.Write(abs + "pack1_DownLoadComplete", "");
                }
                int fetched = server.Count("/pack1");
                Host.StartLauncher();
                Assert.True(Host.RunUntil(delegate { return Host.MessageText() == string.Format(FontTextPropertyMgr.GetStr(4500047), size); }));
                Host.Confirm();
                Assert.True(Host.RunUntil(Host.EnteredGame));

                Assert.Equal("bbb", File.ReadAllText(abs + "a/b.txt"));
                Assert.Equal("cccc", File.ReadAllText(abs + "c.txt"));
                Assert.Equal("fff", File.ReadAllText(abs + "d/e/f.txt"));
                foreach (string pack in new string[] { "pack1", "pack2" })
                {
                    foreach (string suffix in new string[] { "", "CompressTemp", "_DownLoadComplete", "_DecompressComplete" })
                    {
                        Assert.False(File.Exists(abs + pack + suffix), pack + suffix);
                    }
                }
                Assert.Equal("guid-7", File.ReadAllText(Application.persistentDataPath + "/FirstABPackComplete.txt"));
                Assert.True(Updater<GameResUpdate.GameResUpdateMng>().enabled);
                Assert.Equal(pack1Downloaded ? fetched : fetched + 1, server.Count("/pack1"));
            }
        }
    }
}
