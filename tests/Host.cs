using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's part for the tests: a fresh scene and its folders.
/// </summary>
static class Host
{
    /// <summary>
    /// Clears the scene and the launcher's cached strings, and names a new persistent data
    /// folder. Resources are the build's unless the test gives its own folder.
    /// </summary>
    public static void NewScene(string resources = null)
    {
        Application.persistentDataPath = NewFolder();
        Engine.ResourcesFolder = resources ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
        Restart();
    }

    /// <summary>
    /// Starts over with the same folders, as a later start of the game would.
    /// </summary>
    public static void Restart()
    {
        Engine.Clear();
        SetStatic(typeof(FontTextPropertyMgr), "propertyCfgList", null);
        SetStatic(typeof(FontTextPropertyMgr), "mCheckUserCfg", false);
    }

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static void SetStatic(Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
    }

    public static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// A copy of the build's resources, with a Version of the test's own.
    /// </summary>
    public static string Resources(string version)
    {
        string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
        string copy = NewFolder();
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            string target = copy + file.Substring(source.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        File.WriteAllText(copy + "/Version.bytes", version);
        return copy;
    }

    /// <summary>
    /// A version file that points at the server, with the dotted version and the 4th field.
    /// </summary>
    public static string Version(TestServer server, string version, string fake)
    {
        return server.Url + "|" + server.Url + "|" + version + "|" + fake + "|0|" + server.Url + "/ForceUpdate.txt|0";
    }

    /// <summary>
    /// The scene as the example makes it.
    /// </summary>
    public static void StartLauncher()
    {
        new GameObject("Launcher").AddComponent<Launcher>();
        new GameObject("GameManager");
    }

    /// <summary>
    /// Steps frames in real time until the condition holds, for 30 seconds at the most.
    /// </summary>
    public static bool RunUntil(Func<bool> condition)
    {
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (clock.Elapsed.TotalSeconds < 30)
        {
            Thread.Sleep(5);
            double now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)(now - last));
            last = now;
            if (condition()) return true;
        }
        return false;
    }

    public static bool EnteredGame()
    {
        GameObject manager = GameObject.Find("GameManager");
        return manager != null && manager.GetComponent<MonoBehaviour>() != null;
    }

    public static string Label(string path)
    {
        return GameObject.Find(path).GetComponent<UILabel>().text;
    }

    /// <summary>
    /// The newest open message box.
    /// </summary>
    public static GameObject MessageBox()
    {
        UIPanel[] boxes = UnityEngine.Object.FindObjectsOfType<UIPanel>();
        return boxes.Length == 0 ? null : boxes[boxes.Length - 1].gameObject;
    }

    public static string MessageText()
    {
        GameObject box = MessageBox();
        return box == null ? null : box.transform.FindChild("Msg").GetComponent<UILabel>().text;
    }

    /// <summary>
    /// Taps the confirm button of the newest open message box.
    /// </summary>
    public static void Confirm()
    {
        MessageBox().transform.FindChild("Button3/Background").gameObject.SendMessage("OnClick");
    }

    [DllImport("libc")]
    static extern int symlink(string target, string link);

    /// <summary>
    /// Puts the file on a disk with no room left: it becomes a link to /dev/full, so a write of
    /// more than the 4 KB that a FileStream buffers fails with "Disk full".
    /// </summary>
    public static void DiskFull(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        Assert.Equal(0, symlink("/dev/full", path));
    }

    public static void RunFor(double seconds)
    {
        Stopwatch clock = Stopwatch.StartNew();
        RunUntil(delegate { return clock.Elapsed.TotalSeconds > seconds; });
    }

    /// <summary>
    /// A bundle: a zip file with one entry.
    /// </summary>
    public static byte[] Bundle(string entry, byte[] data)
    {
        MemoryStream zip = new MemoryStream();
        using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create))
        using (Stream s = archive.CreateEntry(entry).Open())
        {
            s.Write(data, 0, data.Length);
        }
        return zip.ToArray();
    }

    public static byte[] Bytes(string text)
    {
        return Encoding.UTF8.GetBytes(text);
    }

    /// <summary>
    /// What Debug writes while the action runs.
    /// </summary>
    public static string Log(Action action)
    {
        TextWriter output = Console.Out, error = Console.Error;
        StringWriter text = new StringWriter();
        TextWriter log = TextWriter.Synchronized(text);
        Console.SetOut(log);
        Console.SetError(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(output);
            Console.SetError(error);
        }
        return text.ToString();
    }
}
