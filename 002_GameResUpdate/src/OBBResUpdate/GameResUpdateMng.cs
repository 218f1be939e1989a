/*
 * Downloads the pieces of an Android OBB expansion file from a server, joins them into the OBB
 * file under the device's obb folder, and drives the launcher's progress and message-box UI while
 * doing so. Start runs UpdateResource, which downloads a server info file and compares its GUID
 * with the bundled one; if they match it downloads an XML size list and queues every piece that is
 * missing locally or lacks its "_complete" marker. After the user confirms, downLoadAssets fetches
 * the queued pieces one after another through _downLoad. Update watches the current WWW,
 * restarting stalled or failed requests. Once every piece is present it runs BuildOBBFile, which
 * writes the OBB file, deletes the pieces and records the GUID as done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System;
using MobileGameDemo;

namespace OBBResUpdate
{
    public class GameResUpdateMng : MonoBehaviour
    {
        /// <summary>
        /// Suffix added to the server info file names and to local text paths read by OpenDeskText
        /// and OpenTextWithAssetBundle.
        /// </summary>
        private static string mServerFileSuffix = ".bytes";
        /// <summary>
        /// Filled in Awake from field 0 of the bundled OBBFileServer text; every download URL
        /// starts with it.
        /// </summary>
        private string ServerRootPahtCareVersion = string.Empty;
        private string OBBFileName = string.Empty;
        private string OBBFolderName = string.Empty;
        /// <summary>
        /// Field 3 of the bundled OBBFileServer text; it must equal field 3 of the server copy
        /// before any piece is downloaded.
        /// </summary>
        private string OBBGuid = string.Empty;
        /// <summary>
        /// Seconds of unchanged WWW progress that Update allows before restarting the download.
        /// SubUpdateResource sets it to 6 for the server info file, and the finish callback raises
        /// it to 150 for the pieces.
        /// </summary>
        private float mWaitSingleBytesDownLoadLimit = 150.0f;
        /// <summary>
        /// The bad-connection label is shown when the consecutive retry count passes this value; it
        /// is 1 while the server info file downloads and 100 afterwards.
        /// </summary>
        private int mContinueDownloadFailCount = 100;
        /// <summary>
        /// Animated suffix for the downloading prompt; Update cycles it through one, two and three
        /// dots.
        /// </summary>
        private string mPointStr = ".  ";  //正在下载 点点点
        private int mDownPointCount = 1;
        private float mDownPointTimeDelta = 0.0f;

        private string mState = "UI Root/ZhuangTai";   //状态
        private string mNewestVersion = "UI Root/BanBen/ZuiXing";     //最新版本
        private string mCurVersion = "UI Root/BanBen/DanQian";  //当前版本
        /// <summary>
        /// Only declared here; nothing in this class reads or writes it.
        /// </summary>
        private string mCurDownLoadFile;

        private const string SZFileSizeFileName = "OBBFileSize.txt";
        private const string OBBFileServerName = "OBBFileServer.txt";

        private delegate void HandleFinishDownload();
        private static  GameResUpdateMng mInstance;
        private FileSize mServerFileSize = new FileSize();

        // store updated files' location
        private static string mCurError;
        /// <summary>
        /// Relative paths of the pieces still to download; kept index-aligned with
        /// mUpdateAssetsSize, and downLoadAssets removes the head of both together.
        /// </summary>
        private List<string> mUpdateAssets = new List<string>();
        private List<int> mUpdateAssetsSize = new List<int>();
        private int mAllNeedDownLoadCount = 0;
        private int mCurrentDownLoadCount = 0;
        /// <summary>
        /// Sum of the sizes of all queued pieces, built by GetNeedDownLoadSubOBBFile; it is the
        /// denominator of Prograss.
        /// </summary>
        private int mAllNeedDownLoadBytes = 0;
        /// <summary>
        /// Bytes of pieces already written to disk, increased only after ReplaceLocalRes succeeds.
        /// </summary>
        private int mCurrentDownLoadBytes = 0;
        private bool mDownLoadComplete = false;
        private bool mBuildOBBFileExcute = false;
        private bool mForceTermination = false;
        /// <summary>
        /// Consecutive restarts of the same request; a download that completes or a change in
        /// progress resets it to 0.
        /// </summary>
        private int mContinueDownLoadSameAssetTime = 0;
        private bool mNeedRetryDownLoad = false;
        /// <summary>
        /// Seconds accumulated by Update while the current WWW progress stays unchanged.
        /// </summary>
        private float mYieldReturnWWWWaitTimeDelta = 0.0f;
        private bool mCountYieldReturnWWW = false;
        /// <summary>
        /// Set when a forced stop has shown the retry message box; the confirm handler then reruns
        /// SubUpdateResource and clears it.
        /// </summary>
        private bool mRetring = false;

        public enum EUpdateFlag { eUpdateAsset = 0, eUpdateApk, eNeedRestart, eNotNeedUpdate, eNone };
        public EUpdateFlag mflag = EUpdateFlag.eNone;
        private int mAllNeedDecompressAssetCount = 0;
        private int mCurrentDecompressAssetCount = 0;
        private bool mFinishDelayOper = false;

        private GameObject mStateObj = null;
        private GameObject mProgreeObj = null;
        private UISlider mProgressSlider = null;
        private UILabel mProgressLabel = null;
        private string mProgress = "Progress";
        private string mProgressText = "ProgressText";
        private string mProgressPrompt = "TiShi";
        /// <summary>
        /// Progress of the current WWW, 0 to 1, copied from the request each frame by Update.
        /// </summary>
        private float mCurDownLoadAssetProgress = 0.0f;
        private float mLastCurDownLoadAssetProgress = 0.0f;
        /// <summary>
        /// Size from the size list of the piece now downloading; the progress maths uses it to add
        /// the partial download.
        /// </summary>
        private int mCurDownLoadAssetBytes = 0;

        /// <summary>
        /// True while a server info file downloads, so Update shows a percentage prompt instead of
        /// byte totals.
        /// </summary>
        private bool mDownLoadServerMD5 = false;
        private bool mDownLoadServerMD5Finish = false;

        private GameObject mMsgBoxObj = null;
        private string mMsgBoxConfirmButton = "Button3/Background";
        private string mMsgBoxConfirmButtonLebel = "Button3/Background/Label";
        public static string mMsgBoxPrefab = "MsgBox_Laun";
        public static string mMsgBoxMsg = "Msg";

        private GameObject mBadConnectObj = null;

        private bool mDiskFullOperHandle = false;
        private bool mGameErrorOperHandle = false;

        /// <summary>
        /// The [url, callback] list of the running request, kept so Update can restart _downLoad
        /// with the same arguments after a stall or error.
        /// </summary>
        private object mCurrentDownLoadParam = null;
        /// <summary>
        /// Shared by _downLoad, Update and the finish callbacks; each callback reads its text or
        /// bytes before disposing it and setting it to null.
        /// </summary>
        private WWW mCurWWW = null;

 
        public static string compressedKey = "LZAMCompressed";
        /// <summary>
        /// Returns the instance registered in Awake, or null before any Awake has run.
        /// </summary>
        public static GameResUpdateMng GetSingleton()
        {
            return mInstance;
        }

        void Awake()
        {
            // The first instance to wake registers itself; a later instance destroys its own
            // GameObject.
            if (mInstance == null)
            {
                mInstance = this;
            }
            else if (mInstance != this)
            {
                GameObject.Destroy(gameObject);
            }

            // Keeps the screen awake so a long download is not interrupted by the device sleeping.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            mProgreeObj = GameObject.Find("UI Root").transform.FindChild(mProgress).gameObject;
            mProgressSlider = mProgreeObj.GetComponent<UISlider>();
            mProgressLabel = mProgreeObj.transform.FindChild(mProgressText).GetComponent<UILabel>();
            mProgreeObj.SetActive(false);

            // One shared message box serves the confirm, retry and restart prompts; its confirm
            // button is rewired later by BuildOBBFile.
            mMsgBoxObj = Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;
            AddChild(GameObject.Find("UI Root"), mMsgBoxObj);
            UIEventListener uiEvt = UIEventListener.Get(mMsgBoxObj.transform.FindChild(mMsgBoxConfirmButton).gameObject);
            uiEvt.onClick = MsgBoxConfirmButtonOnClick;
            mMsgBoxObj.SetActive(false);

            mBadConnectObj = GameObject.Find("UI Root").transform.FindChild("BadConnect").gameObject;
            mBadConnectObj.GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500001);
            SetLableWhitShadow(mMsgBoxObj, "Title", "Shadow", FontTextPropertyMgr.GetStr(4500002));
            SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500003));


            // The bundled text is '|'-separated: server root, OBB file name, OBB folder name and
            // GUID, in that order; fewer than four fields makes this throw.
            TextAsset info = Resources.Load("OBBFileServer") as TextAsset;
            string[] textBlock = info.text.Split('|');
            ServerRootPahtCareVersion = textBlock[0];
            OBBFileName = textBlock[1];
            OBBFolderName = textBlock[2];
            OBBGuid = textBlock[3];
            Resources.UnloadAsset(info);
        }

        /// <summary>
        /// Handles the shared message box confirm button. On the first prompt it shows the progress
        /// bar and starts the piece downloads; after a forced stop (mRetring) it reruns the whole
        /// server check instead.
        /// </summary>
        private void MsgBoxConfirmButtonOnClick(GameObject obj)
        {
            mDownLoadServerMD5Finish = false;

            if (!mRetring)
            {
                mProgreeObj.SetActive(true);
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500004));
                downLoadAssets();
            }
            else
            {
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500005));
                StartCoroutine(SubUpdateResource());
                mRetring = false;
            }
            mMsgBoxObj.SetActive(false);
        }

        private void Restar(GameObject obj)
        {
            Launcher.callSdkApi("RestartGame");
        }
		
		/// <summary>
		/// Drops the last path segment of the persistent data path, e.g. "/a/b/c" gives "/a/b"; the
		/// completion marker lives there so it is outside the folder the pieces are written to.
		/// </summary>
		public static string GetOBBFileCompleteRootPath()
        {
            return PublicInfo.ClientABsPersistentDataPath.Substring(0, PublicInfo.ClientABsPersistentDataPath.LastIndexOf('/'));
        }
		
		/// <summary>
		/// Reports whether the OBB was fully built for the bundled GUID: true only when
		/// OBBFileComplete.txt exists and its whole content equals field 3 of the bundled
		/// OBBFileServer text.
		/// </summary>
		public static bool OBBFileComplete()
        {
            bool complete = false;

            TextAsset info = Resources.Load("OBBFileServer") as TextAsset;
            string OBBGuid = info.text.Split('|')[3];
            string OBBCompletePath = string.Format("{0}/{1}", GetOBBFileCompleteRootPath(), "OBBFileComplete.txt");
            if (File.Exists(OBBCompletePath))
            {
                var completeFile = File.Open(OBBCompletePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] guidbyte = new byte[completeFile.Length];
                completeFile.Read(guidbyte, 0, (int)completeFile.Length);
                StreamReader sr = new StreamReader(new MemoryStream(guidbyte), System.Text.Encoding.Default);
                string guid = sr.ReadToEnd();
                sr.Close();
                completeFile.Close();
                if (guid.Equals(OBBGuid))
                {
                    complete = true;
                }
            }

            return complete;
        }

        /// <summary>
        /// Writes the current GUID into OBBFileComplete.txt, replacing any earlier content, so
        /// OBBFileComplete returns true for this build.
        /// </summary>
        void MarkOBBFileComplete()
        {
            FileStream f = new FileStream(string.Format("{0}/{1}", GetOBBFileCompleteRootPath(), "OBBFileComplete.txt"), FileMode.Create);
            StreamWriter sw = new StreamWriter(f);
            sw.Write(OBBGuid);
            sw.Close();
            f.Close();
        }

        /// <summary>
        /// Percent of bytes done, counting finished pieces plus the current piece scaled by its WWW
        /// progress. Example: 400 of 1000 bytes done and a 200-byte piece at 0.5 gives (400 + 100)
        /// / 1000 * 100 = 50. Returns 0 when nothing is queued.
        /// </summary>
        public int Prograss
        {
            get
            {
                if (mDownLoadComplete)
                {
                    return 100;
                }
                else
                {
                    return mAllNeedDownLoadBytes != 0 ? (int)(((mCurrentDownLoadBytes + mCurDownLoadAssetBytes * mCurDownLoadAssetProgress) / mAllNeedDownLoadBytes) * 100) : 0; 
                }
            }
        }

        /// <summary>
        /// Same sum as Prograss shown as kilobytes, truncated by integer division; once complete
        /// both sides show the total.
        /// </summary>
        public string ProgressStr
        {
            get
            {
                if (mDownLoadComplete)
                {
                    return string.Format("{0}KB/{1}KB", mAllNeedDownLoadBytes / 1024, mAllNeedDownLoadBytes / 1024);
                }
                else
                {
                    return string.Format("{0}KB/{1}KB", (int)((mCurrentDownLoadBytes + mCurDownLoadAssetBytes * mCurDownLoadAssetProgress) / 1024), mAllNeedDownLoadBytes / 1024);
                }
            }
        }
        /// <summary>
        /// Percent of decompressed assets, or 0 when the total count is 0.
        /// </summary>
        public int DecompressPrograss
        {
            get
            {
                return (int)(mAllNeedDecompressAssetCount != 0 ? ((float)mCurrentDecompressAssetCount / mAllNeedDecompressAssetCount) * 100 : 0);
            }
        }

        // Use this for initialization
        public void Start()
        {
            StartCoroutine(UpdateResource());
        }

        // Update is called once per frame     
        public void Update()
        {
            // Once every piece is present, BuildOBBFile is started once, guarded by
            // mBuildOBBFileExcute, and the rest of the frame logic is skipped.
            if (mDownLoadComplete)
            {
                mBadConnectObj.SetActive(false);

                if (!mBuildOBBFileExcute)
                {
                    StartCoroutine(BuildOBBFile());
                    mBuildOBBFileExcute = true;
                }
                return;
            }

            // An error seen while the request is still running makes Update drop the request and
            // schedule a retry instead of waiting for _downLoad to resume.
            if (mCurWWW != null)
            {
                if (mCurWWW.error != null && !string.IsNullOrEmpty(mCurWWW.error))
                {
                    mCurError = mCurWWW.error;

                    UnityEngine.Debug.LogWarning(mCurError + " and the url is : " + mCurWWW.url);

                    mCurWWW.Dispose();
                    mCurWWW = null;
                    mNeedRetryDownLoad = true;
                    EndCount_yield_return_www_Time();
                }
                else
                {
                    mCurDownLoadAssetProgress = mCurWWW.progress;
                }
            }

            // Stall watchdog: time builds up only while _downLoad is waiting on a WWW and progress
            // has not moved since the last frame; any change resets both the timer and the
            // consecutive retry count.
            if (!mForceTermination && mCountYieldReturnWWW)
            {
                if (mLastCurDownLoadAssetProgress == mCurDownLoadAssetProgress)
                {
                    mYieldReturnWWWWaitTimeDelta += Time.unscaledDeltaTime;
                    if (mYieldReturnWWWWaitTimeDelta > mWaitSingleBytesDownLoadLimit)
                    {
                        mNeedRetryDownLoad = true;
                        mYieldReturnWWWWaitTimeDelta = 0;
                        mCountYieldReturnWWW = false;
                    }
                }
                else
                {
                    mLastCurDownLoadAssetProgress = mCurDownLoadAssetProgress;
                    mYieldReturnWWWWaitTimeDelta = 0;
                    mContinueDownLoadSameAssetTime = 0;
                }
            }

            // Restarts the current request from scratch with the saved [url, callback] list.
            // _downLoad is always started by name so that StopCoroutine by name can stop the old
            // copy first.
            if (!mForceTermination && mNeedRetryDownLoad)
            {
                mCurDownLoadAssetProgress = 0;
                mContinueDownLoadSameAssetTime++;

                if (mCurWWW != null)
                {
                    mCurWWW.Dispose();
                    mCurWWW = null;
                }
                StopCoroutine("_downLoad");
                StartCoroutine("_downLoad", mCurrentDownLoadParam);
                mNeedRetryDownLoad = false;
            }
            // A forced stop halts every coroutine, resets all state and shows the retry box;
            // mRetring keeps this from repeating each frame.
            if (mForceTermination && !mRetring)
            {
                StopAllCoroutines();
                ClearState();

                mRetring = true;
                mMsgBoxObj.SetActive(true);
                mMsgBoxObj.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500008);
                SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));
            }
            switch (mflag)
            {
                // While pieces download, the dots step every second (1 -> ". ", 2 -> "..", 3 ->
                // "...", then back to 1) and the byte label and slider are refreshed.
                case EUpdateFlag.eUpdateAsset:
                    mDownPointTimeDelta += Time.unscaledDeltaTime;
                    if (mDownPointTimeDelta > 1.0f)
                    {
                        if (mDownPointCount == 1)
                        {
                            mPointStr = ".  ";
                        }
                        else if (mDownPointCount == 2)
                        {
                            mPointStr = ".. ";
                        }
                        else if (mDownPointCount == 3)
                        {
                            mPointStr = "...";
                        }

                        mDownPointCount++;
                        if (mDownPointCount > 3)
                        {
                            mDownPointCount = 1;
                        }
                        mDownPointTimeDelta = 0;
                    }

                    SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500004) + mPointStr);
                    mProgressLabel.text = ProgressStr;
                    mProgressSlider.value = Prograss / 100.0f;
                    break;
                case EUpdateFlag.eUpdateApk:
                    SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500011));
                    break;
                default:
                    break;
            }

            if (mDownLoadServerMD5)
            {
                SetLableWhitShadow(mProgressPrompt, "Shadow", string.Format(FontTextPropertyMgr.GetStr(4500013), (mCurDownLoadAssetProgress * 100).ToString("F1")));
            }

            if (mDownLoadServerMD5Finish)
            {
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500014));
            }

            // Shown only after more consecutive restarts of one request than
            // mContinueDownloadFailCount allows, e.g. a second restart while the server info file
            // downloads.
            mBadConnectObj.SetActive(mContinueDownLoadSameAssetTime > mContinueDownloadFailCount);

            if (mRetring)
            {
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500015));
                mProgressLabel.text = "0KB/0KB";
                mProgressSlider.value = 0;
            }
        }

        /// <summary>
        /// Builds the obb folder path from the app's external files directory: the three trailing
        /// segments are removed and "/obb/" is appended, so
        /// ".../Android/data/&lt;package&gt;/files" becomes ".../Android/obb/". It only works on
        /// Android because it calls the Java activity.
        /// </summary>
        private string GetOBBPath()
        {
            string obbPath = string.Empty;


            using (AndroidJavaClass androidUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                obbPath = androidUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity").Call<AndroidJavaObject>("getExternalFilesDir", null).Call<string>("getPath");
            }
            obbPath = obbPath.Substring(0, obbPath.LastIndexOf('/'));
            obbPath = obbPath.Substring(0, obbPath.LastIndexOf('/'));
            obbPath = obbPath.Substring(0, obbPath.LastIndexOf('/'));
            return obbPath + "/obb/";
        }

        /// <summary>
        /// Joins the downloaded pieces into one OBB file in the order the size list enumerates
        /// them, then deletes the pieces and their markers, marks the GUID complete and asks the
        /// user to restart. Waiting one frame first lets Update finish the frame that started it.
        /// </summary>
        IEnumerator BuildOBBFile()
        {
            yield return null;

            string OBBFile = GetOBBPath() + OBBFolderName + "/" + OBBFileName;
            // Any earlier OBB file is removed and an empty one created, so the appends below start
            // from zero bytes.
            if (File.Exists(OBBFile))
            {
                File.Delete(OBBFile);
            }

            CheckFolder(GetOBBPath() + OBBFolderName);
            var f = new FileStream(OBBFile, FileMode.Create);
            f.Close();

            foreach (var file in mServerFileSize.mSize)
            {
                string path = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, file.Key);
                FileStream source = null;
                FileStream target = null;
                try
                {
                    // Each piece is read whole into memory and appended; a failure on any piece
                    // shows the error box from DiskFullOper and ends the build before the pieces
                    // are deleted.
                    source = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    target = File.Open(OBBFile, FileMode.Append, FileAccess.Write, FileShare.Write);
                    byte[] bytes = new byte[source.Length];
                    source.Read(bytes, 0, (int)source.Length);
                    target.Write(bytes, 0, (int)source.Length);
                }
                catch (System.Exception e)
                {
                    mCurError = e.Message;
                    UnityEngine.Debug.LogWarning(e.Message);
                    DiskFullOper();
                    yield break;
                }
                finally
                {
                    // 关闭两个文件
                    if (source != null) source.Close();
                    if (target != null) target.Close();
                }
            }
            

            // Deletion runs only after every append succeeded, so a failed build leaves the pieces
            // for the next run.
            foreach (var file in mServerFileSize.mSize)
            {
                string path = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, file.Key);
                File.Delete(path);
                path = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, file.Key + "_complete");
                File.Delete(path);
            }


            MarkOBBFileComplete();

            // Turns off this component so Update no longer runs after the OBB is built.
            gameObject.GetComponent<GameResUpdateMng>().enabled = false;

			mMsgBoxObj.SetActive(true);
			SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500043));
			mMsgBoxObj.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = string.Format(FontTextPropertyMgr.GetStr(4500044), GetSizeStr(mAllNeedDownLoadBytes));
			UIEventListener uiEvt = UIEventListener.Get(mMsgBoxObj.transform.FindChild(mMsgBoxConfirmButton).gameObject);
            // From now on the confirm button calls Restar instead of starting downloads.
            uiEvt.onClick = Restar;
            SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500045));

			yield return null;
        }

        /// <summary>
        /// Picks a unit by size: 1572864 gives "1.5M", 2048 gives "2KB", 500 gives "500b". Exactly
        /// 1048576 is not above 1 MB, so it shows "1024KB".
        /// </summary>
        string GetSizeStr(int size)
        {
            float mbSize = size / (1024.0f * 1024.0f);
            float kbSize = size / 1024.0f;
            if (mbSize > 1.0f)
            {
                return string.Format("{0:0.#}M", mbSize);
            }
            else if (kbSize > 1.0f)
            {
                return string.Format("{0:0.#}KB", kbSize);
            }
            else
            {
                return size.ToString() + "b";
            }
        }

        /// <summary>
        /// Resets every download, progress and UI-animation field and replaces the lists and size
        /// table with new empty ones; the one-shot guards for BuildOBBFile and the error boxes are
        /// left as they are.
        /// </summary>
        void ClearState()
        {
            mServerFileSize = new FileSize();
            mUpdateAssets = new List<string>();
            mUpdateAssetsSize = new List<int>();
            mAllNeedDownLoadCount = 0;
            mCurrentDownLoadCount = 0;
            mAllNeedDownLoadBytes = 0;
            mCurrentDownLoadBytes = 0;
            mDownLoadComplete = false;
            mForceTermination = false;
            mContinueDownLoadSameAssetTime = 0;
            mNeedRetryDownLoad = false;
            mYieldReturnWWWWaitTimeDelta = 0;
            mCountYieldReturnWWW = false;
            mCurrentDownLoadParam = null;
            mflag = EUpdateFlag.eNone;
            mAllNeedDecompressAssetCount = 0;
            mCurrentDecompressAssetCount = 0;
            mFinishDelayOper = false;
            mPointStr = ".  ";
            mDownPointCount = 1;
            mDownPointTimeDelta = 0;
            mCurDownLoadAssetProgress = 0.0f;
            mLastCurDownLoadAssetProgress = 0.0f;
            mCurDownLoadAssetBytes = 0;
            mDownLoadServerMD5 = false;
            mDownLoadServerMD5Finish = false;
            mCurWWW = null;
        }

        public IEnumerator UpdateResource()
        {
            ClearState();
            mProgreeObj.SetActive(false);
            yield return StartCoroutine(SubUpdateResource());
        }

        /// <summary>
        /// Downloads the server info file with a short stall limit, then from its callback either
        /// downloads the size list or sets eUpdateApk. Each download's handling runs in a callback
        /// passed to _downLoad, so this coroutine itself returns after one frame.
        /// </summary>
        IEnumerator SubUpdateResource()
        {
            mWaitSingleBytesDownLoadLimit = 6;
            mContinueDownloadFailCount = 1;
            // 主动update，获取serverVersion文件
            string OBBFileServerInfo = ServerRootPahtCareVersion + "/" + OBBFileServerName + mServerFileSuffix;
            List<System.Object> serverVersionParam = new List<System.Object>();
            serverVersionParam.Add(OBBFileServerInfo);

            mDownLoadServerMD5 = true;
            HandleFinishDownload serverVersionHandleFinishDown = delegate
            {
                mDownLoadServerMD5 = false;
                mWaitSingleBytesDownLoadLimit = 150;
                mContinueDownloadFailCount = 100;
                // The server file uses the same '|' layout as the bundled one; only field 3, the
                // GUID, is compared.
                string[] info = mCurWWW.text.Split('|');
                mCurWWW.Dispose();
                mCurWWW = null;

                // 进入md5比对环节
                if (info[3].Equals(OBBGuid))
                {
                    // Same GUID: fetch the XML size list next, still marked as a server-file
                    // download for the prompt.
                    string serverFileSize = ServerRootPahtCareVersion + "/" + SZFileSizeFileName + mServerFileSuffix;
                    List<System.Object> param = new List<System.Object>();
                    param.Add(serverFileSize);
                    mDownLoadServerMD5 = true;
                    HandleFinishDownload handleFinishDown = delegate
                    {
                        mDownLoadServerMD5 = false;
                        mServerFileSize.mText = mCurWWW.text;
                        mCurWWW.Dispose();
                        mCurWWW = null;


                        if (mServerFileSize.mText != null)
                        {
                            // Fills the size table, then queues every piece not yet fully on disk
                            // and totals their bytes into mAllNeedDownLoadBytes.
                            parseFileSize(mServerFileSize.mText, ref mServerFileSize);
                            GetNeedDownLoadSubOBBFile(mServerFileSize, mUpdateAssets, mUpdateAssetsSize, ref mAllNeedDownLoadBytes);

                            // Pieces are missing: ask the user to confirm, showing the total size;
                            // downloads start from MsgBoxConfirmButtonOnClick.
                            if (mUpdateAssets.Count > 0)
                            {

                                mflag = EUpdateFlag.eUpdateAsset;
                                mAllNeedDownLoadCount = mUpdateAssets.Count;
                                mMsgBoxObj.SetActive(true);

                                SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500046));
                                mMsgBoxObj.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = string.Format(FontTextPropertyMgr.GetStr(4500047), GetSizeStr(mAllNeedDownLoadBytes));
                            }
                            else
                            {
                                // Nothing is missing, so the next Update goes straight to
                                // BuildOBBFile.
                                mDownLoadComplete = true;
                         
                            }
                            mDownLoadServerMD5Finish = true;
                        }
                        else
                        {
                            Debug.LogError("服务器MD5文件读取错误");
                        }
                    };

                    param.Add(handleFinishDown);

                    StartCoroutine("_downLoad", param);
                }
                else
                {
                    mflag = EUpdateFlag.eUpdateApk;
                }
            };

            serverVersionParam.Add(serverVersionHandleFinishDown);

            StartCoroutine("_downLoad", serverVersionParam);
            yield return null;
        }
        /// <summary>
        /// Splits a '|'-separated version text into the VersionFile fields, taking fields 0, 1, 2
        /// and 5; fields 3 and 4 are skipped.
        /// </summary>
        void parseVersionFile(string text, ref VersionFile file)
        {
            file.mText = text;
            string[] str = text.Split('|');
            file.mServerVersionFileIP = str[0];
            file.mServerIncrementPackIP = str[1];
            file.mVersion = str[2];
            file.mForceUpdateURL = str[5];
        }

        EUpdateFlag CheckVersion(VersionFile local, VersionFile server)
        {
            string[] localVer = local.mVersion.Split('.');
            string[] serverVer = server.mVersion.Split('.');
            int major, minor, revision, build, serverMajor, serverMinor, serverRevision, serverBuild;
            major = Convert.ToInt32(localVer[0]);
            minor = Convert.ToInt32(localVer[1]);
            revision = Convert.ToInt32(localVer[2]);
            build = Convert.ToInt32(localVer[3]);
            serverMajor = Convert.ToInt32(serverVer[0]);
            serverMinor = Convert.ToInt32(serverVer[1]);
            serverRevision = Convert.ToInt32(serverVer[2]);
            serverBuild = Convert.ToInt32(serverVer[3]);

            if (serverMajor > major || (serverMajor == major && serverMinor > minor))
            {
                return EUpdateFlag.eUpdateApk;
            }
            if (serverMajor == major && serverMinor == minor)
            {
                if (serverRevision > revision || (serverRevision == revision && serverBuild > build))
                {
                    return EUpdateFlag.eUpdateAsset;

                }
                else if (serverRevision == revision && serverBuild == build)
                {
                    return EUpdateFlag.eNotNeedUpdate;
                }
                else
                {
                    return EUpdateFlag.eNotNeedUpdate;
                }
            }
            else
            {
                return EUpdateFlag.eNotNeedUpdate; 
            }
        }


        /// <summary>
        /// Downloads the queued pieces one at a time: each success callback writes the piece and
        /// calls this method again, so the chain ends when the queue is empty and mDownLoadComplete
        /// is set.
        /// </summary>
        void downLoadAssets()
        {
            if (mUpdateAssets.Count == 0)
            {
                mDownLoadComplete = true;
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500048));
                return;
            }

            string file = string.Empty;
            try
            {
                // The head of both parallel lists is removed together so name and size stay
                // aligned.
                file = mUpdateAssets[0];
                mUpdateAssets.RemoveAt(0);
                mCurrentDownLoadCount++;
                mCurDownLoadAssetBytes = mUpdateAssetsSize[0];
                mUpdateAssetsSize.RemoveAt(0);

            }
            catch (Exception e)
            {
                mCurError = e.Message;
            }

            string path = ServerRootPahtCareVersion + "/" + file;

            List<System.Object> param = new List<System.Object>();
            param.Add(path);
            HandleFinishDownload handleFinishDown = delegate
            {

                // If the write fails, the chain stops here; DiskFullOper has already stopped all
                // coroutines and shown its box.
                if (!ReplaceLocalRes(file, mCurWWW.bytes))
                {
                    mCurWWW.Dispose();
                    mCurWWW = null;
                    return;
                }
                // The piece's full size is added to completed bytes and its partial progress
                // cleared before the next piece begins, so Prograss does not count it twice.
                mCurrentDownLoadBytes += mCurDownLoadAssetBytes;
                mCurDownLoadAssetProgress = 0;
                mCurWWW.Dispose();
                mCurWWW = null;
                downLoadAssets();

            };

            param.Add(handleFinishDown);

            StartCoroutine("_downLoad", param);
        }

        bool ReplaceLocalRes(string file, byte[] data)
        {
            bool success = true;
            string path = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, file);
            FileStream f = null;
            FileStream fStream = null;
            try
            {
                CheckFolder(getPath(path));
                f = new FileStream(path, FileMode.Create);
                f.Write(data, 0, data.Length);
                f.Flush();
                fStream = new FileStream(path + "_complete", FileMode.Create);
            }
            catch (System.IO.IOException)
            {
                success = false;
                DiskFullOper();
            }
            finally
            {
                if (f != null) f.Close();
                if (fStream != null) fStream.Close();
            }


            return success;
        }

        /// <summary>
        /// Shows a separate message box, drawn above the shared one at depth 20, whose confirm
        /// button quits the app, and stops all coroutines. The flag makes later calls do nothing.
        /// </summary>
        private void DiskFullOper()
        {
            if (mDiskFullOperHandle)
            {
                return;
            }
            GameObject msg = Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;
            msg.GetComponent<UIPanel>().depth = 20;
            msg.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500020);
            SetLableWhitShadow(msg, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));

            AddChild(GameObject.Find("UI Root"), msg);
            UIEventListener uiEvt = UIEventListener.Get(msg.transform.FindChild(mMsgBoxConfirmButton).gameObject);
            uiEvt.onClick += ExitGame;
            StopAllCoroutines();
            mDiskFullOperHandle = true;
        }

        /// <summary>
        /// Same as DiskFullOper but with another message and depth 40, guarded by its own flag.
        /// </summary>
        private void GameErrorOper()
        {
            if (mGameErrorOperHandle)
            {
                return;
            }
            GameObject msg = Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;
            msg.GetComponent<UIPanel>().depth = 40;
            msg.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500021);
            SetLableWhitShadow(msg, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));

            AddChild(GameObject.Find("UI Root"), msg);
            UIEventListener uiEvt = UIEventListener.Get(msg.transform.FindChild(mMsgBoxConfirmButton).gameObject);
            uiEvt.onClick += ExitGame;
            StopAllCoroutines();
            mGameErrorOperHandle = true;
        }

        void ExitGame(GameObject obj)
        {
            Application.Quit();
        }

        /// <summary>
        /// Runs one request from a list of [url, callback]. The list is saved first so Update can
        /// restart it. On success the retry count and saved list are cleared and the callback runs
        /// while mCurWWW still holds the response. On error it only flags a retry for Update, which
        /// restarts the request.
        /// </summary>
        IEnumerator _downLoad(System.Object param)
        {
            mCurrentDownLoadParam = param;
            List<System.Object> paramList = param as List<System.Object>;
            string url = paramList[0] as string;
            HandleFinishDownload finishFun = paramList[1] as HandleFinishDownload;

            mCurWWW = new WWW(checkUrl(url));
            BeginCount_yield_return_www_Time();
            yield return mCurWWW;
            EndCount_yield_return_www_Time();

            // mCurWWW may already be null here if Update disposed it during the wait.
            if (null != mCurWWW && mCurWWW.error != null && !string.IsNullOrEmpty(mCurWWW.error))
            {
                mCurError = mCurWWW.error;
                mCurWWW.Dispose();
                mCurWWW = null;
                mNeedRetryDownLoad = true;

            }
            else if (null != mCurWWW)
            {
                mContinueDownLoadSameAssetTime = 0;
                mCurrentDownLoadParam = null;
                if (null != finishFun)
                {
                    finishFun();
                }
            }
        }

        /// <summary>
        /// Replaces each space with "%20" and copies every other character, e.g. "a b.txt" becomes
        /// "a%20b.txt".
        /// </summary>
        private string checkUrl(string url)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder(url.Length * 2);
            for (int i = 0; i < url.Length; ++i)
            {
                char ch = url[i];
                if (ch == ' ')
                {
                    result.Append("%20");
                    continue;
                }
                result.Append(url[i]);
            }
            return result.ToString();
        }

        private void BeginCount_yield_return_www_Time()
        {
            mCountYieldReturnWWW = true;
            mYieldReturnWWWWaitTimeDelta = 0;
        }

        private void EndCount_yield_return_www_Time()
        {
            mCountYieldReturnWWW = false;
            mYieldReturnWWWWaitTimeDelta = 0;
        }

        /// <summary>
        /// Queues every size-list entry whose file or "_complete" marker is absent under the
        /// persistent data path, adding its name, size and byte total. Already completed pieces are
        /// skipped, so an interrupted session continues where it stopped.
        /// </summary>
        public static void GetNeedDownLoadSubOBBFile(FileSize server, List<string> update, List<int> updateSize, ref int allNeedDownLoadBytes)
        {
            foreach (var file in server.mSize)
            {
                string tempPath = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, file.Key);
                if (!File.Exists(tempPath) || !File.Exists(tempPath + "_complete"))
                {
                    update.Add(file.Key);
                    allNeedDownLoadBytes += server.mSize[file.Key];
                    updateSize.Add(server.mSize[file.Key]);
                }
            }
        }

        /// <summary>
        /// Reads each child element of the XML root as one piece, with the relative path in "fpath"
        /// and the byte count in "size". Entries that would resolve outside the persistent data
        /// path are logged and skipped; a repeated fpath makes Add throw.
        /// </summary>
        public static void parseFileSize(string text, ref FileSize file)
        {
            file.mText = text;

            var xml = new XmlDocument();
            xml.LoadXml(text);
            // root count 1
            XmlElement root = xml.DocumentElement;
            // store file key information on dictionary
            foreach (XmlElement e in root)
            {
                string fpath = e.GetAttribute("fpath");
                if (!IsInsidePersistentDataPath(fpath))
                {
                    UnityEngine.Debug.LogWarning("skip file entry outside persistent data path : " + fpath);
                    continue;
                }
                file.mSize.Add(fpath, System.Convert.ToInt32(e.GetAttribute("size")));
            }
        }

        /// <summary>
        /// Resolves the path against the persistent data path and accepts it only if the result is
        /// strictly longer than the root and starts with it, so "../x", an absolute path elsewhere,
        /// or the root itself are rejected. A path that cannot be resolved also gives false.
        /// </summary>
        private static bool IsInsidePersistentDataPath(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return false;
            }
            try
            {
                // The root gets a trailing separator so that a sibling such as "/data/abc" does
                // not count as inside "/data/ab".
                string root = Path.GetFullPath(string.Format("{0}/", PublicInfo.ClientABsPersistentDataPath));
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, relativePath));
                return full.Length > root.Length && full.StartsWith(root, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// With suffix true returns the name after the last '/', e.g. "dir/a.txt" gives "a.txt";
        /// with suffix false also drops the extension, giving "a". Backslashes count as '/'; a path
        /// with no '/' throws.
        /// </summary>
        public static string getFileName(string filePath, bool suffix)
        {
            if (!suffix)
            {
                string str = filePath.Replace("\\", "/");
                int finder = str.LastIndexOf("/");
                if (finder == -1)
                {
                    throw new Exception("can not find .!!!");
                }
                int finder2 = str.LastIndexOf(".");
                if (finder2 == -1)
                {
                    throw new Exception("can not find /!!!");
                }
                return str.Substring(finder + 1, finder2 - finder - 1);
            }
            else
            {
                string str = filePath.Replace("\\", "/");
                int finder = str.LastIndexOf("/");
                if (finder == -1)
                {
                    throw new Exception("can not find /!!!");
                }
                return str.Substring(finder + 1, str.Length - finder - 1);
            }
        }

        public static void CheckFolder(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Returns everything before the last '/' or '\', e.g. "x/y/z.bin" gives "x/y"; throws if
        /// there is none.
        /// </summary>
        public static string getPath(string filePath)
        {
            string str = filePath.Replace("\\", "/");
            int finder = str.LastIndexOf("/");
            if (finder == -1)
            {
                throw new Exception("can not find /!!!");
            }
            return str.Substring(0, finder);
        }

        /// <summary>
        /// Sets the same text on a label and on its child shadow label found by name below it.
        /// </summary>
        public static void SetLableWhitShadow(GameObject parent, string path, string shadowName, string text)
        {
            parent.transform.FindChild(path).GetComponent<UILabel>().text = text;
            parent.transform.FindChild(path + "/" + shadowName).GetComponent<UILabel>().text = text;
        }

        /// <summary>
        /// Same as the other overload but finds both labels by global GameObject path.
        /// </summary>
        public static void SetLableWhitShadow(string path, string shadowName, string text)
        {
            GameObject.Find(path).GetComponent<UILabel>().text = text;
            GameObject.Find(path + "/" + shadowName).GetComponent<UILabel>().text = text;
        }
		
		/// <summary>
		/// Parents the child under the given object and resets its local position to zero and its
		/// scale to one.
		/// </summary>
		public static void AddChild(GameObject parent, GameObject child)
        {
            child.transform.parent = parent.gameObject.transform;
            child.transform.localPosition = new Vector3(0, 0, 0);
            child.transform.localScale = new Vector3(1, 1, 1);
        }
		
        /// <summary>
        /// Reads "&lt;path&gt;.bytes" under the persistent data path as text; on any failure it
        /// stores the message in mCurError and returns null.
        /// </summary>
        string OpenDeskText(string path)
        {
            string text = string.Empty;
            string opath = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, path + mServerFileSuffix);
            FileStream f = null;
            StreamReader sr = null;
            try
            {
                f = File.Open(opath, FileMode.Open, FileAccess.Read, FileShare.Read);
                sr = new StreamReader(f, System.Text.Encoding.Default);
                text = sr.ReadToEnd();
            }
            catch (Exception e)
            {
                mCurError = e.Message;
                return null;
            }
            finally
            {
                if (sr != null) sr.Close();
                if (f != null) f.Close();
            }

            return text;
        }



        /// <summary>
        /// Loads a text asset packed in an asset bundle. If no "&lt;path&gt;.bytes" exists under
        /// the persistent data path, the bundle bytes come from the bundled TextAsset in Resources;
        /// otherwise the file is opened as the bundle. The asset is looked up by the file name with
        /// extension.
        /// </summary>
        public static TextAsset OpenTextWithAssetBundle(string path)
        {
            AssetBundle bundle = null;
            string oPath = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, path + mServerFileSuffix);
            if (!File.Exists(oPath))
            {
                // 加载整包
                TextAsset textO = Resources.Load(path) as TextAsset;
                if (null == textO)
                {
                    mCurError = "load : " + path + " bundleFile error!!!";
                    return null;
                }
                bundle = AssetBundle.CreateFromMemoryImmediate(textO.bytes);
            }
            else
            {
                try
                {
                    bundle = AssetBundle.CreateFromFile(oPath);
                }
                catch (Exception e)
                {
                    mCurError = e.Message;
                    return null;
                }
            }
            UnityEngine.Object obj = bundle.Load(getFileName(path, true));
            // Unload(false) frees the bundle but keeps the loaded asset usable by the caller.
            bundle.Unload(false);
            return obj as TextAsset;
        }

        /// <summary>
        /// Builds a bundle from the given bytes and returns the text asset stored under
        /// compressedKey.
        /// </summary>
        public static TextAsset UnCompressTextAssetFile(byte[] bytes)
        {
            AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate(bytes);
            TextAsset text = bundle.Load(compressedKey) as TextAsset;
            bundle.Unload(false);
            return text;
        }

        internal byte[] LoadFile(string filename, ref XmlDocument xmlheader, byte[] allData)
        {
            string[] group = filename.Split(new char[] { '\\', '/' });
            string xPath = @"/File[@Name=""" + group[group.Length - 1] + @"""]";
            string directoryXPath = "/AllText";
            for (int i = 0; i < group.Length - 1; ++i)
            {
                directoryXPath += "/Directory[@Name=\"" + group[i] + "\"]";
            }
            XmlNode fileNode = xmlheader.SelectSingleNode(directoryXPath + xPath);
            if (null == fileNode) return null;
            int startPos = System.Convert.ToInt32(fileNode.Attributes["StartPos"].Value);
            int size = System.Convert.ToInt32(fileNode.Attributes["Length"].Value);
            if (allData.Length < startPos + size)
            {
                string errInfo = string.Format("{0}, {1}-{2}, out of range", filename, startPos, size);
                UnityEngine.Debug.LogError("exp");
            }
            byte[] fileBytes = new byte[size];
            Array.Copy(allData, startPos, fileBytes, 0, size);
            return fileBytes;
        }
    }
}
