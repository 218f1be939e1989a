// Stand-in for the Android player's Java side, which the OBB code reaches through
// AndroidJavaClass("com.unity3d.player.UnityPlayer"). Not Android: its external storage root is
// the folder "sdcard" under Application.persistentDataPath.
using UnityEngine;

namespace com.unity3d.player
{
    public class UnityPlayer
    {
        public static Activity currentActivity = new Activity();
    }

    public class Activity
    {
        public string packageName = "com.demo.game";

        /// <summary>
        /// The app's folder on external storage: root/Android/data/package/files.
        /// </summary>
        public File getExternalFilesDir(string type)
        {
            return new File(Application.persistentDataPath + "/sdcard/Android/data/" + packageName + "/files");
        }
    }

    public class File
    {
        readonly string mPath;

        public File(string path)
        {
            mPath = path;
        }

        public string getPath()
        {
            return mPath;
        }
    }
}
