using System;
using UnityEngine;

namespace MobileGameDemo
{
    /// <summary>
    /// Paths and values that the launcher shares with the client.
    /// </summary>
    public class PublicInfo
    {
        public delegate string GetLauncherStr(UInt32 key);

        /// <summary>
        /// Launcher points it at FontTextPropertyMgr.GetStr.
        /// </summary>
        public static GetLauncherStr GetLauncherStrHandle;

        /// <summary>
        /// Set from the version file: true shows the review build's background.
        /// </summary>
        public static bool IOSFake;

        /// <summary>
        /// Downloaded and unpacked resources. Its parent holds the OBB and first-pack marks.
        /// </summary>
        public static string ClientABsPersistentDataPath
        {
            get { return Application.persistentDataPath + "/ClientABs"; }
        }

        /// <summary>
        /// The player's own files, such as user.cfg.
        /// </summary>
        public static string ClientUserPersistentDataPath
        {
            get { return Application.persistentDataPath + "/ClientUser"; }
        }
    }
}
