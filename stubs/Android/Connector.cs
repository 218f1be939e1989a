// Stand-in for the game's Android SDK connector, which Launcher and the updaters reach through
// AndroidJavaClass("com.obvatra.sdkconnector.Connector"). Not the SDK: it has no store to ask.
using UnityEngine;

namespace com.obvatra.sdkconnector
{
    public class Connector
    {
        /// <summary>
        /// The channel that the build was made for; the host may set it.
        /// </summary>
        public static string Channel = "Official";

        /// <summary>
        /// Answers CBCheckUpdateFinish to "Launcher" a frame later: the check succeeded, and no
        /// app update is needed.
        /// </summary>
        public static void SdkInit()
        {
            new GameObject("SdkConnector").AddComponent<CheckUpdateAnswer>();
        }

        public static string GetSdkInfo()
        {
            return "SdkName#=#equal#=#" + Channel;
        }

        /// <summary>
        /// The device would restart the game.
        /// </summary>
        public static void RestartGame()
        {
            Debug.Log("Connector.RestartGame");
        }

        class CheckUpdateAnswer : MonoBehaviour
        {
            void Update()
            {
                GameObject.Find("Launcher").SendMessage("CBCheckUpdateFinish", "isSuccess#=#equal#=#1#&#and#&#needUpdate#=#equal#=#0#&#and#&#isForce#=#equal#=#0");
                Destroy(gameObject);
            }
        }
    }
}
