using System;
using System.IO;
using System.Reflection;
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
        Engine.Clear();
        Application.persistentDataPath = NewFolder();
        Engine.ResourcesFolder = resources ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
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
}
