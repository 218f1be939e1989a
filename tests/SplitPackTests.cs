using System;
using System.IO;
using System.Linq;
using System.Reflection;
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

    /// <summary>
    /// Resources that hold the flag and the name's Server.txt, and a server with the same version and
    /// the name's Server and Size files.
    /// </summary>
    static string SplitResources(TestServer server, string flag, string name, string info, string sizes)
    {
        string resources = Host.Resources(Host.Version(server, "1.0.0.0", "0"));
        Host.Write(resources + "/" + flag + ".txt", "");
        Host.Write(resources + "/" + name + "Server.txt", info);
        server.Put("/Version.bytes", Host.Version(server, "1.0.0.0", "0"));
        server.Put("/" + name + "Server.txt.bytes", info);
        server.Put("/" + name + "Size.txt.bytes", sizes);
        return resources;
    }

    /// <summary>
    /// Resources that ask for the split OBB, and a server that offers it in three parts.
    /// </summary>
    static string ObbResources(TestServer server)
    {
        string resources = SplitResources(server, "USESPLITOBB", "OBBFile", server.Url + "|main.obb|com.demo.game|guid-6",
            "<files><file fpath=\"c.part\" size=\"5\" /><file fpath=\"a.part\" size=\"6\" /><file fpath=\"b.part\" size=\"5\" /></files>");
        server.Put("/c.part", "first");
        server.Put("/a.part", "second");
        server.Put("/b.part", "third");
        return resources;
    }

    /// <summary>
    /// Starts the launcher, confirms the download of the size given, and waits for the disk-full box.
    /// </summary>
    static void ConfirmUntilDiskFull(string size)
    {
        Host.StartLauncher();
        Assert.True(Host.RunUntil(delegate { return Host.MessageText() == string.Format(FontTextPropertyMgr.GetStr(4500047), size); }));
        Host.Confirm();
        Assert.True(Host.RunUntil(delegate { return Host.MessageText() == FontTextPropertyMgr.GetStr(4500020); }));
        Host.RunFor(0.3);
    }

    [Fact]
    public void SplitObbIsDownloadedJoinedInListOrderThenRestarts()
    {
        using (TestServer server = new TestServer())
        {
            string resources = ObbResources(server);
            Host.NewScene(resources);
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

    [Fact]
    public void SplitObbEndsAtTheDiskFullBoxWhenAPartCannotBeSaved()
    {
        using (TestServer server = new TestServer())
        {
            Host.NewScene(ObbResources(server));
            server.Files["/a.part"] = new byte[5000];
            string abs = PublicInfo.ClientABsPersistentDataPath + "/";
            Host.DiskFull(abs + "a.part");
            ConfirmUntilDiskFull("16b");

            // The part is not marked saved, so the next start fetches it again, and nothing more is fetched now.
            Assert.True(File.Exists(abs + "c.part_complete"));
            Assert.False(File.Exists(abs + "a.part_complete"));
            Assert.Equal(0, server.Count("/b.part"));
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

    /// <summary>
    /// Resources that ask for the first AB pack, and a server that offers it in two packs.
    /// </summary>
    static string FirstPackResources(TestServer server, byte[] pack1, byte[] pack2)
    {
        string resources = SplitResources(server, "USEFIRSTABPACK", "FirstABPack", server.Url + "|guid-7",
            "<files><file fpath=\"pack1\" size=\"1000\" /><file fpath=\"pack2\" size=\"2000\" /></files>");
        server.Files["/pack1"] = pack1;
        server.Files["/pack2"] = pack2;
        return resources;
    }

    /// <summary>
    /// The decompress threads only end once the pack is built, so after a failure the test ends them.
    /// </summary>
    static void StopDecompressThreads()
    {
        typeof(FirstABPackResUpdate.GameResUpdateMng).GetField("mBuildFirstABPackExcute", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(Updater<FirstABPackResUpdate.GameResUpdateMng>(), true);
    }

    [Fact]
    public void FirstAbPackIsDecompressedAndUnpackedThenTheMainUpdaterGoesOn()
    {
        using (TestServer server = new TestServer())
        {
            byte[] pack1 = Lzma(Pack("a-|+b.txt", "bbb", "c.txt", "cccc"));
            byte[] pack2 = Lzma(Pack("d-|+e-|+f.txt", "fff"));
            string resources = FirstPackResources(server, pack1, pack2);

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

    [Fact]
    public void FirstAbPackEndsAtTheDiskFullBoxWhenAPackIsNotSavedOrNotUnpacked()
    {
        using (TestServer server = new TestServer())
        {
            string resources = FirstPackResources(server, new byte[5000], Lzma(Encoding.ASCII.GetBytes("not a pack")));
            Host.NewScene(resources);
            string abs = PublicInfo.ClientABsPersistentDataPath + "/";
            Host.Write(abs + "UniqueCode.bytes", File.ReadAllText(resources + "/UniqueCode.bytes"));
            Host.Write(abs + "DecompressSuccess", "");

            // pack1 can't be saved: it is not marked downloaded, and pack2 is not fetched.
            Host.DiskFull(abs + "pack1CompressTemp");
            ConfirmUntilDiskFull("2.9KB");
            Assert.False(File.Exists(abs + "pack1_DownLoadComplete"));
            Assert.Equal(0, server.Count("/pack2"));
            StopDecompressThreads();

            // pack2 fails on its decompress thread: the box shows all the same, and nothing is built.
            Host.Restart();
            File.Delete(abs + "pack1CompressTemp");
            server.Files["/pack1"] = Lzma(Pack("c.txt", "cccc"));
            ConfirmUntilDiskFull("2.9KB");
            Assert.Equal("cccc", File.ReadAllText(abs + "c.txt"));
            Assert.True(File.Exists(abs + "pack2_DownLoadComplete"));
            Assert.False(File.Exists(Application.persistentDataPath + "/FirstABPackComplete.txt"));
            StopDecompressThreads();
        }
    }
}
