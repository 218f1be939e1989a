// Stand-in for the Unity engine, not Unity: time, log, application, screen and input as the
// player on an Android device gives them. The host sets what a device would.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Fed by Engine.Step.
    /// </summary>
    public static class Time
    {
        public static int captureFramerate { get; set; }
        public static float deltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; }
        public static float fixedTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float maximumDeltaTime { get; set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int renderedFrameCount { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float timeScale { get; set; }
        public static float timeSinceLevelLoad { get { return time; } }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }

        static Time()
        {
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            timeScale = 1f;
        }

        internal static void Advance(float delta)
        {
            realtimeSinceStartup += delta;
            if (captureFramerate > 0)
            {
                delta = 1f / captureFramerate;
            }
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            deltaTime = Math.Min(delta, maximumDeltaTime) * timeScale;
            time += deltaTime;
            smoothDeltaTime = frameCount == 0 ? deltaTime : smoothDeltaTime * 0.8f + deltaTime * 0.2f;
            while (fixedTime + fixedDeltaTime <= time)
            {
                fixedTime += fixedDeltaTime;
            }
            frameCount++;
            renderedFrameCount++;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor,
        WindowsEditor,
        Android,
    }

    public enum SystemLanguage
    {
        Chinese,
        English,
        French,
        German,
        Russian,
        Spanish,
        Turkish,
        Unknown,
    }

    public static class Application
    {
        static Application()
        {
            // Unity's isPlaying, platform, systemLanguage and persistentDataPath are read-only.
            // This stub gives each a setter, so the host or a test can change them.
            isPlaying = true;
            platform = RuntimePlatform.Android;
            SystemLanguage language;
            systemLanguage = Enum.TryParse(CultureInfo.CurrentUICulture.Parent.EnglishName, out language) ? language : SystemLanguage.Unknown;
        }

        /// <summary>
        /// False when the host runs the scene as the editor would, outside play mode.
        /// </summary>
        public static bool isPlaying { get; set; }

        /// <summary>
        /// The player runs as the device would, unless the host names the editor's platform.
        /// </summary>
        public static RuntimePlatform platform { get; set; }

        public static SystemLanguage systemLanguage { get; set; }

        /// <summary>
        /// A folder that the host names.
        /// </summary>
        public static string persistentDataPath { get; set; }

        public static event Action quitting;

        /// <summary>
        /// Unlike Unity, where Quit ends the player, this stub only logs the call and raises
        /// quitting, and the process keeps running.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            if (quitting != null)
            {
                quitting();
            }
        }

        /// <summary>
        /// The device would open the address in its browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL " + url);
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        static Screen()
        {
            // Unity's Screen.width and height are read-only values from the display. Here they
            // start at 1280 × 720, and the host may set them.
            width = 1280;
            height = 720;
        }

        public static int width { get; set; }
        public static int height { get; set; }
        public static int sleepTimeout { get; set; }
    }

    public static class Input
    {
        /// <summary>
        /// Set by the host as the pointer moves.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                // Unlike on a device, the identifier is the MD5 hash of the host's machine name in
                // lowercase hex, so it is the same on every run on one machine.
                byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
