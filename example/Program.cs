using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// The host's part, as Unity would do it for the launcher's scene: it names the folders, makes
/// "Launcher" and "GameManager", and steps frames. It prints the texts of the active labels as
/// they change. Each line typed taps the confirm button of the newest open message box.
/// Arguments: [resources folder] [persistent data folder].
/// </summary>
static class Program
{
    const float FrameSeconds = 1f / 30f;

    static int Main(string[] args)
    {
        string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        Engine.ResourcesFolder = args.Length > 0 ? args[0] : Path.Combine(baseDir, "Resources");
        Application.persistentDataPath = args.Length > 1 ? args[1] : Path.Combine(baseDir, "PersistentData");
        Directory.CreateDirectory(Application.persistentDataPath);

        bool quit = false;
        Application.quitting += delegate { quit = true; };
        int taps = 0;
        bool inputEnded = false;
        Thread input = new Thread(delegate()
        {
            while (Console.ReadLine() != null)
            {
                Interlocked.Increment(ref taps);
            }
            inputEnded = true;
        });
        input.IsBackground = true;
        input.Start();

        new GameObject("Launcher").AddComponent<Launcher>();
        new GameObject("GameManager");

        Dictionary<UILabel, string> shown = new Dictionary<UILabel, string>();
        while (!quit && !inputEnded)
        {
            Engine.Step(FrameSeconds);
            foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
            {
                string old;
                if (label.gameObject.name == "Shadow" || (shown.TryGetValue(label, out old) && old == label.text)) continue;
                shown[label] = label.text;
                if (label.text.Length > 0)
                {
                    Console.WriteLine("[" + label.gameObject.name + "] " + label.text);
                }
            }
            for (; taps > 0; Interlocked.Decrement(ref taps))
            {
                UIPanel[] boxes = UnityEngine.Object.FindObjectsOfType<UIPanel>();
                if (boxes.Length == 0)
                {
                    Console.WriteLine("(no message box is open)");
                    continue;
                }
                boxes[boxes.Length - 1].transform.FindChild("Button3/Background").gameObject.SendMessage("OnClick");
            }
            Thread.Sleep((int)(FrameSeconds * 1000));
        }
        return 0;
    }
}
