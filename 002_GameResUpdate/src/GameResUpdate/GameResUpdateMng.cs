/*
 * Runs the launcher's resource update. It reads the local version file and downloads the server
 * version file, and comparing the two decides whether to finish at once, offer a package link, or
 * download an MD5 manifest and then every asset whose hash differs. Downloads run one at a time
 * through the _downLoad coroutine, which takes a list holding a URL and a completion callback and
 * leaves the response in the shared mCurWWW; callbacks dispose it and may start the next download,
 * so steps chain instead of looping. Update polls each frame for request errors and stalled
 * progress, restarts _downLoad with the stored parameter list, and renders progress text from
 * mflag. Files are written under PublicInfo.ClientABsPersistentDataPath, which Awake may wipe
 * first when the stored unique code no longer matches the bundled one.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System;
using System.Xml;
using MobileGameDemo;


namespace GameResUpdate
{
    /// <summary>
    /// Single component that owns all update state; the first instance to run Awake becomes the
    /// value GetSingleton returns, so GetSingleton yields null before any Awake has run.
    /// </summary>
    public class GameResUpdateMng : MonoBehaviour
    {
        /// <summary>
        /// Callback that Update invokes once, on the second frame after the update completes.
        /// </summary>
        public delegate void HandleFinish();

        /// <summary>
        /// Completion callback carried as the second item of the list passed to _downLoad; it runs
        /// only when the request finished without an error.
        /// </summary>
        delegate void HandleFinishDownload();

				/// <summary>
				/// Relative manifest path, used both under the persistent folder and under the
				/// versioned server folder, always with mServerFileSuffix appended when read or
				/// written.
				/// </summary>
				private const string SZMD5FilePath = "Client/GameRes/Resources/MD5File.txt";
				/// <summary>
				/// Name of the text asset stored inside the server manifest bundle.
				/// </summary>
				private const string SZMD5FileName = "MD5File.txt";
				private const string SZMD5TempFilePath = "Client/GameRes/Resources/MD5TempFile.txt.bytes";
                /// <summary>
                /// Loaded from Resources without its extension, read from the persistent folder
                /// with it, fetched by this name from the server and written back under this name.
                /// </summary>
                private const string SZVersionFile = "Version.bytes";
                private const string CheckNetworkConnectionsFile = "checkNetworkConnections.bytes";
                /// <summary>
                /// The persistent copy is compared against the bundled copy to decide whether
                /// cached files must be wiped.
                /// </summary>
                private const string UniqueCodeFile = "UniqueCode.bytes";
              
        private static GameResUpdateMng mInstance;

        public static GameResUpdateMng GetSingleton()
        {
            return mInstance;
        }

        #region 相应的远程地址



        /// <summary>
        /// Base address of the server version file, taken from the first field of the local version
        /// file.
        /// </summary>
        private string mServerVersionFileIP = string.Empty;

        /// <summary>
        /// Base address of the per-version asset folders, taken from the server version file.
        /// </summary>
        private string mServerIncrementPackIP = string.Empty;

        private		string	mVersion	= string.Empty;


        /// <summary>
        /// Seconds of unchanged progress after which Update forces a retry; lowered to 6 for the
        /// version fetch and restored to 150 once it succeeds.
        /// </summary>
        private float mWaitSingleBytesDownLoadLimit = 150f;

        /// <summary>
        /// Consecutive restarts above which the bad connection label shows; 1 during the version
        /// fetch and 100 afterwards.
        /// </summary>
        private int mContinueDownloadFailCount = 100;

        //服务器版本文件
        private static string mServerFileSuffix = ".bytes";

        //服务器版本文件根目录
        private string ServerVersionFileRootPath
        {
            get
            {
                return mServerVersionFileIP;
            }
           
        }

        //服务器差异资源包根目录  针对当前大版本号
        private string ServerRootPahtCareVersion
        {
            get
            {
                return mServerIncrementPackIP + "/" + mVersion;                
            }
         
        }
    
        #endregion

        #region 进行的文件

        private string mCurDownLoadFile;

        /// <summary>
        /// Last error message from a request or file operation; only logged here.
        /// </summary>
        private static string mCurError;

        private MD5File mLocalPathMD5;

        private MD5File mServerPathMD5;

        private VersionFile mLocalVersionFile;

        private VersionFile mServerVersionFile;

        /// <summary>
        /// Relative paths still to download, front first; index-aligned with mUpdateAssetsSize.
        /// </summary>
        private List<string> mUpdateAssets;

		/// <summary>
		/// Manifest sizes in bytes, removed from the front together with mUpdateAssets so both stay
		/// aligned.
		/// </summary>
		private List<int>	mUpdateAssetsSize;
#endregion

        #region 下载相关的变量

        private int mAllNeedDownLoadCount;

        private int mCurrentDownLoadCount;

        /// <summary>
        /// Sum of manifest sizes of all files to download; denominator of Prograss.
        /// </summary>
        private int mAllNeedDownLoadBytes;

        /// <summary>
        /// Manifest sizes of files already written; a file counts only after its callback finishes.
        /// </summary>
        private int mCurrentDownLoadBytes;

        private bool mComplete;
        //是强制停止
        private bool mForceTermination = false;

        /// <summary>
        /// Restarts since progress last moved or a download last succeeded; drives the bad
        /// connection label.
        /// </summary>
        private int mContinueDownLoadSameAssetTime = 0;

        /// <summary>
        /// Set by _downLoad or by Update's stall check; consumed by Update, which restarts the
        /// current download.
        /// </summary>
        private bool mNeedRetryDownLoad = false;

        /// <summary>
        /// Unscaled seconds during which progress has not changed.
        /// </summary>
        private float mYieldReturnWWWWaitTimeDelta = 0f;

        /// <summary>
        /// True only while _downLoad waits on a request, so the stall timer counts just then.
        /// </summary>
        private bool mCountYieldReturnWWW = false;

        /// <summary>
        /// Set once the user is prompted to retry; the next confirm click then reruns
        /// SubUpdateResource instead of downloading assets.
        /// </summary>
        private bool mRetring;

        public EUpdateFlag mflag;

        private int mAllNeedDecompressAssetCount;

        private int mCurrentDecompressAssetCount;




//回调
public HandleFinish mHandleFinish = null;

        /// <summary>
        /// False on the first completed frame, which draws the final progress and sets it; from the
        /// next frame the finish callback may run.
        /// </summary>
        private bool mFinishDelayOper;

        private float mDownPointTimeDelta;
        /// <summary>
        /// Fraction 0 to 1 of the file in flight, copied from the request each frame.
        /// </summary>
        private float mCurDownLoadAssetProgress;
        /// <summary>
        /// Progress value at the last observed change, compared with the current value to detect a
        /// stall.
        /// </summary>
        private float mLastCurDownLoadAssetProgress;
        /// <summary>
        /// Manifest size of the file in flight; Prograss weights the request's fraction by it.
        /// </summary>
        private int mCurDownLoadAssetBytes;

//============================================调试
#region
        private bool mDownLoadServerMD5;

        /// <summary>
        /// Set when the server manifest has been compared and the download prompt is up; makes
        /// Update show its prompt until the user confirms.
        /// </summary>
        private bool mDownLoadServerMD5Finish;
#endregion

        #endregion

        #region 相关的属性

//进度条
public int Prograss
        {
            get
            {
                if (mComplete)
                {
                    return 100;
                }

                // Guards the division while nothing has been counted yet; an update with no
                // changed files reports 0 until mComplete is set.
                if (mAllNeedDownLoadBytes != 0)
                {
                    // The in-flight file contributes its size times its fraction: 3000 bytes done
                    // plus 2000 at 0.5 over 8000 total gives 50.
                    return (int)((mCurrentDownLoadBytes + mCurDownLoadAssetBytes * mCurDownLoadAssetProgress) / mAllNeedDownLoadBytes * 100);
                }

                return 0;
            }
        }


//进度条字符串
public string ProgressStr
        {
            get
            {
                if (mComplete)
                {
                    // Completed runs show the total on both sides, so the label never shows a
                    // partial value at the end.
                    return (mAllNeedDownLoadBytes / 1024) + "KB/" + (mAllNeedDownLoadBytes / 1024) + "KB";
                }
                // The byte count is cast to int and then integer-divided, so 4000 bytes done of
                // 8000 reads "3KB/7KB".
                return (int)(mCurrentDownLoadBytes + mCurDownLoadAssetBytes * mCurDownLoadAssetProgress) / 1024 + "KB/" + (mAllNeedDownLoadBytes / 1024) + "KB";
            }
        }

        public int DecompressPrograss
        {
            get
            {
                if (mAllNeedDecompressAssetCount != 0)
                {
                    // Casting to float first keeps the division from truncating to 0; 3 of 8 gives
                    // 37.
                    return (int)((float)mCurrentDecompressAssetCount / mAllNeedDecompressAssetCount * 100f);  
                }

                return 0;
            }
        }

        public bool Complete
        {
            get
            {
                return mComplete;
            }
        }

#endregion

        #region UI相关

        private GameObject mStateObj;

        private GameObject mProgreeObj;

        private UISlider mProgressSlider;

        private UILabel mProgressLabel;

        private GameObject mMsgBoxObj;

        private GameObject mBadConnectObj;

        private GameObject mForceUpdateMsgBoxObj;

        /// <summary>
        /// 1 after a package URL was found for the SDK, 2 when none was, 3 after the URL was
        /// opened; only state 1 reacts to a click.
        /// </summary>
        private int mForceUpdateOperState;

        /// <summary>
        /// 1 while the force update file downloads and 2 after it arrived; drives the prompt text
        /// in Update.
        /// </summary>
        private int mDownLoadForceUpdateFileState;

        private string mForceUpdateAPKURL = string.Empty;

        /// <summary>
        /// Set once the disk-full box is shown; it blocks a second box and tells the asset callback
        /// to stop chaining.
        /// </summary>
        private bool mDiskFullOperHandle;

        /// <summary>
        /// Set once the error box is shown, so repeated failures do not stack boxes.
        /// </summary>
        private bool mGameErrorOperHandle;


        /// <summary>
        /// Full paths below are found with GameObject.Find; the shorter names are found as children
        /// of the progress object or a message box.
        /// </summary>
        private string mState = "UI Root/ZhuangTai";

        private string mNewestVersion = "UI Root/BanBen/ZuiXing";

        private string mCurVersion = "UI Root/BanBen/DanQian";

        private string mProgress = "Progress";

        private string mProgressText = "ProgressText";

        private string mProgressPrompt = "TiShi";

        /// <summary>
        /// Prefab name loaded through Launcher.GetPrefab for every message box this class creates.
        /// </summary>
        public static string mMsgBoxPrefab = "MsgBox_Laun";

        public static string mMsgBoxMsg = "Msg";

        private string mMsgBoxConfirmButton = "Button3/Background";

        /// <summary>
        /// Button label; a child named "Shadow" under it receives the same text.
        /// </summary>
        private string mMsgBoxConfirmButtonLebel = "Button3/Background/Label";
        #endregion

        #region 动态加载

        /// <summary>
        /// Parameter list of the download in flight, kept so Update can restart it; cleared when a
        /// download succeeds.
        /// </summary>
        private object mCurrentDownLoadParam;

        private string mPointStr = ".  ";

        private int mDownPointCount = 1;

        /// <summary>
        /// The one request shared by _downLoad, Update and every completion callback; whoever
        /// finishes with it disposes it and sets it to null.
        /// </summary>
        private WWW mCurWWW;
        #endregion

        #region 资源压缩

        /// <summary>
        /// Name of the text asset inside every compressed bundle that UnCompressTextAssetFile
        /// opens.
        /// </summary>
        public static string compressedKey = "LZAMCompressed";

        #endregion


        /// <summary>
        /// Picks the largest unit strictly above 1 with at most one decimal: 3145728 gives "3M",
        /// 1536 gives "1.5KB", and exactly 1024 gives "1024b" because k is not above 1.
        /// </summary>
        private string GetSizeStr(int size)
        {
            float m = size / (1024f * 1024f);
            float k = size / 1024f;
            if (m > 1)
            {
                return string.Format("{0:0.#}M", m);
            }
            else if (k > 1)
            {
                return string.Format("{0:0.#}KB", k);
            }
            else
            {
                return size.ToString() + "b";
            }
        }

        /// <summary>
        /// Resets per-run download state and creates fresh manifest, version and list objects;
        /// mRetring, the box handled flags, the force update states and the server addresses are
        /// left as they are.
        /// </summary>
        private void ClearState()
        {
            mLocalPathMD5 = new MD5File();

            mServerPathMD5 = new MD5File();

            mLocalVersionFile = new VersionFile();

            mServerVersionFile = new VersionFile();

            // New lists drop any entries left from an interrupted run.
            mUpdateAssets = new List<string>();
			mUpdateAssetsSize = new List<int>();
            mAllNeedDownLoadCount = 0;

            mCurrentDownLoadCount = 0;

            mAllNeedDownLoadBytes = 0;

            mCurrentDownLoadBytes = 0;

            mComplete = false;
            //强制停止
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

            mDownPointTimeDelta = 0f;

            mCurDownLoadAssetProgress = 0f;

            mLastCurDownLoadAssetProgress = 0;

            mCurDownLoadAssetBytes = 0;


            //=====================

            mDownLoadServerMD5 = false;


            mDownLoadServerMD5Finish = false;

            mCurWWW = null;
        }

        void Awake()
        {
            // A later instance destroys its own GameObject so only the singleton remains.
            if (mInstance == null)
            {
                mInstance = this;
            }
            else if (mInstance != this)
            {
                Destroy(gameObject);
            }


            // Keeps the screen on while long downloads run.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            //OBB分包更新处理逻辑
            if ((null != Resources.Load("USESPLITOBB") as TextAsset) && !OBBResUpdate.GameResUpdateMng.OBBFileComplete())
            {
                // Disabling this component and adding the OBB variant hands the update to it;
                // Unity then calls neither Start nor Update here, and the return skips building
                // this UI.
                gameObject.GetComponent<GameResUpdateMng>().enabled = false;
                gameObject.AddComponent<OBBResUpdate.GameResUpdateMng>();
                return;
            }
            // The wipe runs only when the OBB path was not taken, and before the first-pack check.
            ClearPersistentDataPath();
            //First.ab分包更新
            if ((null == Resources.Load("USESPLITOBB") as TextAsset) && (null != Resources.Load("USEFIRSTABPACK") as TextAsset) && !FirstABPackResUpdate.GameResUpdateMng.FirstABPackComplete())
            {
                // Same handover as above, for the first-pack variant when no OBB marker is
                // bundled.
                gameObject.GetComponent<GameResUpdateMng>().enabled = false;
                gameObject.AddComponent<FirstABPackResUpdate.GameResUpdateMng>();
                return;
            }

            postAwake();
        }

        /// <summary>
        /// Builds the UI: finds the progress widgets, then creates two boxes from the same prefab,
        /// one for download and retry prompts and one for the package update, each with its own
        /// click handler.
        /// </summary>
        public void postAwake()
        {
            //获取进度条信息框
            mProgreeObj = GameObject.Find("UI Root").transform.FindChild(mProgress).gameObject;

            mProgressSlider = mProgreeObj.GetComponent<UISlider>();

            mProgressLabel = mProgreeObj.transform.FindChild(mProgressText).GetComponent<UILabel>();

            // Hidden until the user confirms an asset download.
            mProgreeObj.SetActive(false);

            // Shared by the download confirmation and the retry prompt; its handler branches on
            // mRetring.
            mMsgBoxObj = Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;

            AddChild(GameObject.Find("UI Root"), mMsgBoxObj);

            UIEventListener el = UIEventListener.Get(mMsgBoxObj.transform.FindChild(mMsgBoxConfirmButton).gameObject);

            el.onClick += MsgBoxConfirmButtonOnClick;

            mMsgBoxObj.SetActive(false);


            mForceUpdateMsgBoxObj = Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;
            AddChild(GameObject.Find("UI Root"), mForceUpdateMsgBoxObj);
            el = UIEventListener.Get(mForceUpdateMsgBoxObj.transform.FindChild(mMsgBoxConfirmButton).gameObject);

            el.onClick += ForceUpdateMsgBoxConfirmButtonOnClick;

            mForceUpdateMsgBoxObj.SetActive(false);

            // Shown by Update when restarts exceed mContinueDownloadFailCount.
            mBadConnectObj = GameObject.Find("UI Root").transform.FindChild("BadConnect").gameObject;

            mBadConnectObj.GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500001);


            SetLableWhitShadow(mMsgBoxObj, "Title", "Shadow", FontTextPropertyMgr.GetStr(4500002));
            SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500003));
        }

        /// <summary>
        /// Compares the persistent unique code file with the bundled copy; on a mismatch or a
        /// missing file it deletes every folder and file in the persistent root. Then, when the
        /// DecompressSuccess marker is absent, it writes the bundled code and the marker.
        /// </summary>
        void ClearPersistentDataPath()
        {
         
    
            bool isFirstIn = false;

            var path = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, UniqueCodeFile);

            if (File.Exists(path))
            {

                // Reads the whole file and decodes it with Encoding.Default; the comparison is an
                // exact string match.
                FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, (int)fs.Length);
                StreamReader sr = new StreamReader(new MemoryStream(buffer), System.Text.Encoding.Default);
                string text = sr.ReadToEnd();
                sr.Close();
                fs.Close();

                var result = Resources.Load(UniqueCodeFile.Replace(".bytes", string.Empty)) as TextAsset;
                string localtext = result.text;

                if (text != localtext)
                {
                    isFirstIn = true;
                }        
            }  
            else
            {
                // A missing code file counts as a first run, so anything already in the folder is
                // removed.
                isFirstIn = true;
            }

            if (isFirstIn && Directory.Exists(PublicInfo.ClientABsPersistentDataPath))
            {
  
                string[] listDir = Directory.GetDirectories(PublicInfo.ClientABsPersistentDataPath);

                for (int i = 0; i < listDir.Length; i++)
                {

                    // A failed delete is ignored and the loop moves on, so the item stays in
                    // place.
                    try
                    {
                        Directory.Delete(listDir[i], true);
                    }
                    catch (Exception )
                    {

                    }
                }

                string[] listFile = Directory.GetFiles(PublicInfo.ClientABsPersistentDataPath);

                for (int i = 0; i < listFile.Length; i++)
                {

                    try
                    {
                        File.Delete(listFile[i]);
                    }
                    catch (Exception )
                    {

                    }
                }
             
            }

        
                // The wipe removes the marker as well, so after a first run or a changed bundled
                // code the code file and marker are rewritten; on a normal launch both exist and
                // nothing is written.
                var successPath = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, "DecompressSuccess");
                if (!File.Exists(successPath))
                {
                    // ReplaceLocalRes returns false after an IOException, which has already shown
                    // the disk-full box, so the marker is then not created.
                    bool isSuccess = ReplaceLocalRes(UniqueCodeFile, (Resources.Load(UniqueCodeFile.Replace(".bytes", string.Empty)) as TextAsset).bytes);
                    if (isSuccess)
                    {
                        successFileOper();
                    }

                }
           
           
        }

        /// <summary>
        /// Creates an empty marker file; an IOException shows the disk-full box.
        /// </summary>
        void successFileOper()
        {
            try
            {
                string successPath = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, "DecompressSuccess");
                FileStream fs = new FileStream(successPath, FileMode.Create);
                fs.Close();
            }
            catch (IOException)
            {
                DiskFullOper();
            }
        }



        // Use this for initialization
        public void Start()
        {
            // Starts the update once postAwake has built the UI that UpdateResource uses.
            StartCoroutine(UpdateResource());
        }


        // Update is called once per frame
        public void Update()
        {
            // Once complete, the first frame draws the final values and sets mFinishDelayOper;
            // from the next frame mHandleFinish runs once and is cleared.
            if (mComplete)
            {
                mBadConnectObj.SetActive(false);

                if (mHandleFinish != null && mFinishDelayOper)
                {
                    mHandleFinish();
                    mHandleFinish = null;
                }

                #region Finish
                if (!mFinishDelayOper)
                {
                    mProgressLabel.text = ProgressStr;
                    mProgressSlider.value = Prograss / 100f;
                    // After an asset update the local files match the server, so the current
                    // version label shows the server version.
                    if (mflag == EUpdateFlag.eUpdateAsset)
                    {
                        SetLableWhitShadow(mCurVersion, "Shadow", (FontTextPropertyMgr.GetStr(4500006) + mServerVersionFile.mVersion.ToString()));
                    }
                    SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500007));

                    mFinishDelayOper = true;
                }
                
                #endregion

                // Returning here skips the stall checks and per-flag prompts for every later
                // frame.
                return;
            }

           

            #region 关键需要判断的

            // An error seen here disposes the request and stops the stall timer; with mCurWWW
            // null, _downLoad takes neither branch when it resumes, and the retry below restarts
            // it this frame.
            if (mCurWWW != null)
            {
                // An empty error string counts as no error.
                if (mCurWWW.error != null && !string.IsNullOrEmpty(mCurWWW.error))
                {
                    mCurError = mCurWWW.error;
                    Debug.LogWarning(mCurError + " and the url is : " + mCurWWW.url);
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


            // Progress must change for the timer to reset; with the limit at 6, progress stuck at
            // 0.4 for over 6 unscaled seconds forces a retry.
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
                    // Any movement also resets the restart counter, so the bad connection label
                    // hides again.
                    mLastCurDownLoadAssetProgress = mCurDownLoadAssetProgress;

                    mYieldReturnWWWWaitTimeDelta = 0;

                    mContinueDownLoadSameAssetTime = 0;
                }
            }

            // Restarts the current download from its stored parameter list; every download is
            // started by name because StopCoroutine with a string stops only coroutines started
            // that way.
            if (!mForceTermination && mNeedRetryDownLoad)
            {
                mCurDownLoadAssetProgress = 0;

                // Counts the restart toward the bad connection threshold.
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
            


            //程序强制停止下载，玩家选择重试
            if (mForceTermination && !mRetring)
            {
                StopAllCoroutines();

                ClearState();

                mRetring = true;

                mMsgBoxObj.SetActive(true);

                mMsgBoxObj.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500008);

                SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));
            }

            #endregion

            // Sets the prompt for the current phase; later blocks in this method may overwrite it
            // in the same frame, so the last match wins.
            switch (mflag)
            {
                case EUpdateFlag.eNone:
                    {
                        SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500010));
                    }
                    break;
                case EUpdateFlag.eUpdateAsset:
                    {
                        // Advances the dots once per unscaled second: count 1 gives ".  ", 2 gives
                        // "..", 3 gives "..." and the count then wraps to 1.
                        mDownPointTimeDelta += Time.unscaledDeltaTime;
                        if (mDownPointTimeDelta > 1)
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
                        SetLableWhitShadow(mProgressPrompt, "Shadow", (FontTextPropertyMgr.GetStr(4500004)) + mPointStr);
                        mProgressLabel.text = ProgressStr;
                        mProgressSlider.value = Prograss / 100f;
                    }
                    break;
                case EUpdateFlag.eUpdateApk:
                    {
						SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500011));
                    }
                    break;
                case EUpdateFlag.eDecompressAsset:
                    {
                        SetLableWhitShadow(mProgressPrompt, "Shadow",FontTextPropertyMgr.GetStr(4500012));
                        mProgressLabel.text = DecompressPrograss.ToString() + "%";
                        mProgressSlider.value = DecompressPrograss / 100f;
                    }
                    break;
            }
            // While the server manifest downloads, shows its percentage with one decimal, for
            // example 0.537 as "53.7".
            if (mDownLoadServerMD5)
            {
                SetLableWhitShadow(mProgressPrompt, "Shadow", string.Format(FontTextPropertyMgr.GetStr(4500013), (mCurDownLoadAssetProgress * 100).ToString("F1")));
            }
            if (mDownLoadServerMD5Finish)
            {
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500014));
            }

            // Force update file prompt: a percentage while downloading, then cleared once it
            // arrived.
            if (mDownLoadForceUpdateFileState == 1)
            {
                SetLableWhitShadow(mProgressPrompt, "Shadow", string.Format(FontTextPropertyMgr.GetStr(4500026), (mCurDownLoadAssetProgress * 100).ToString("F1")));
            }
            else if (mDownLoadForceUpdateFileState == 2)
            {
                SetLableWhitShadow(mProgressPrompt, "Shadow", string.Empty);
            }
            // With the limit at 1 during the version fetch, the second consecutive restart already
            // shows the label; later it needs over 100.
            mBadConnectObj.SetActive(mContinueDownLoadSameAssetTime > mContinueDownloadFailCount);

            // Checked last so the retry prompt and zeroed bar override everything set above.
            if (mRetring)
            {
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500015));
                mProgressLabel.text = "0KB/0KB";
                mProgressSlider.value = 0f;
            }
        }


        /// <summary>
        /// Serves two prompts: outside a retry it shows the bar and starts the asset downloads;
        /// during a retry it reruns the version check, since state was already cleared when the run
        /// stopped.
        /// </summary>
        private void MsgBoxConfirmButtonOnClick(GameObject obj)
        {
            // Cleared so Update stops overriding the prompt with the comparison-finished text.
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

        /// <summary>
        /// Clears state and hides the bar; SubUpdateResource yields once after starting its first
        /// download, so this does not wait for the downloads themselves.
        /// </summary>
        public IEnumerator UpdateResource()
        {
            ClearState();
            mProgreeObj.SetActive(false);
            yield return StartCoroutine(SubUpdateResource());
        }

        /// <summary>
        /// Any failure, including OpenText returning null and Split then throwing, opens the error
        /// box.
        /// </summary>
        void OperLocalVersion()
        {
            //本地版本读取和解析
            //1.打开本地版本文件读取里边内容
            try
            {
                parseVersionFile(OpenText(SZVersionFile.Replace(".bytes", string.Empty)), ref mLocalVersionFile);
            }
            catch (Exception)
            {
                GameErrorOper();
            }
        }

        /// <summary>
        /// 执行资源库的下载和对比操作
        /// </summary>
        /// <returns></returns>
        private IEnumerator SubUpdateResource()
        {

            // The local file must be read first because it supplies the server version file's
            // address.
            OperLocalVersion();

            mServerVersionFileIP = mLocalVersionFile.mServerVersionFileIP;

            //服务器版本文件读取和解析
            //2.把服务器的版本文件的读取出来
            mWaitSingleBytesDownLoadLimit = 6f;
            // Short limits make the small version fetch retry after a 6 second stall and flag a
            // bad connection after one restart.
            mContinueDownloadFailCount = 1;

            // A random GUID without hyphens makes every request URL unique, so a cached copy of
            // the version file is not reused.
            string serverVersionFilePath = ServerVersionFileRootPath + "/" + SZVersionFile + "?_t=" + System.Guid.NewGuid().ToString().Replace("-", string.Empty);

            // _downLoad reads this list by position: item 0 is the URL, item 1 the completion
            // callback.
            List<System.Object> serverVersionParam = new List<object>();
            serverVersionParam.Add(serverVersionFilePath);


            // Runs after the server version file arrives; it parses it, picks the update path and
            // starts the next download if one is needed.
            HandleFinishDownload serverVersionHandleFinishDown = () =>
            {
                mWaitSingleBytesDownLoadLimit = 150f;
                mContinueDownloadFailCount = 100;

                parseVersionFile(mCurWWW.text, ref mServerVersionFile);

                mServerIncrementPackIP = mServerVersionFile.mServerIncrementPackIP;
                mVersion = mServerVersionFile.mVersion;
           
                // The chosen flag also selects Update's prompt text from the next frame on.
                mflag = CheckVersion(mLocalVersionFile, mServerVersionFile);
                SetLableWhitShadow(mNewestVersion, "Shadow", (FontTextPropertyMgr.GetStr(4500016) + mServerVersionFile.mVersion.ToString()));
   
                SetLableWhitShadow(mCurVersion, "Shadow", (FontTextPropertyMgr.GetStr(4500006) + mLocalVersionFile.mVersion.ToString()));

                // Disposed before a follow-up download replaces mCurWWW.
                mCurWWW.Dispose();
                mCurWWW = null;

                // With nothing to do the newest label shows the local version, and mComplete lets
                // Update run the finish callback.
                if (mflag == EUpdateFlag.eNotNeedUpdate)
                {
                    SetLableWhitShadow(mNewestVersion, "Shadow", (FontTextPropertyMgr.GetStr(4500016) + mLocalVersionFile.mVersion.ToString()));
                    mComplete = true;
                 
                }
                else if (mflag == EUpdateFlag.eUpdateAsset)
                {

                    // The local manifest is read from the persistent copy or from Resources; a
                    // failure opens the error box and returns before the server manifest is
                    // requested.
                    TextAsset text;
                    try
                    {
                        text = OpenTextWithAssetBundle(SZMD5FilePath);
                        parseMD5File(text.text, ref mLocalPathMD5);
                    }
                    catch (Exception)
                    {
                        GameErrorOper();

                        return;
                    }
					string serverMD5FilePath = ServerRootPahtCareVersion + "/" + SZMD5FilePath + mServerFileSuffix;

                    List<System.Object> serverMD5Param = new List<object>();
                    serverMD5Param.Add(serverMD5FilePath);


                    mDownLoadServerMD5 = true;
                    HandleFinishDownload serverMD5HandleFinishDown = () =>
                    {
                        mDownLoadServerMD5 = false;

                        // The response is a bundle holding compressed text, whose bytes are in
                        // turn a bundle holding the manifest; those inner bytes are kept in mBytes
                        // to be written as the local manifest at the end.
                        TextAsset servermd5Text = UnCompressTextAssetFile(mCurWWW.bytes);

                        mServerPathMD5.mBytes = servermd5Text.bytes;

                        Resources.UnloadAsset(servermd5Text);

                        mCurWWW.Dispose();
                        mCurWWW = null;
                        // Unload(false) frees the bundle while keeping the loaded text asset
                        // usable.
                        AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate(mServerPathMD5.mBytes);
                        TextAsset md5Text = bundle.Load(SZMD5FileName) as TextAsset;
						bundle.Unload(false);
						if (null != md5Text)
						{	
							parseMD5File(md5Text.text, ref mServerPathMD5);
							// Fills the download lists and the byte total from the differences;
							// the count feeds mAllNeedDownLoadCount.
							CompareMD5File(mLocalPathMD5, mServerPathMD5, mUpdateAssets, mUpdateAssetsSize, ref mAllNeedDownLoadBytes);
							mAllNeedDownLoadCount = mUpdateAssets.Count;
		
							// Asks the user to confirm, showing the server version and the size
							// from GetSizeStr; confirming calls downLoadAssets.
							mMsgBoxObj.SetActive(true);
							SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500003));

							mMsgBoxObj.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = String.Format(FontTextPropertyMgr.GetStr(4500017), mServerVersionFile.mVersion, GetSizeStr(mAllNeedDownLoadBytes));

							mDownLoadServerMD5Finish = true;
							Resources.UnloadAsset(md5Text);
						}
						else
						{
							Debug.LogError("服务器MD5文件读取错误");
						}
                    };

                    serverMD5Param.Add(serverMD5HandleFinishDown);

                    StartCoroutine("_downLoad", serverMD5Param);
                }
                else if (mflag == EUpdateFlag.eUpdateApk)
                {
                    
					// Field 5 of the server version file, with the same random token as the
					// version request.
					string forceUpdatePath = mServerVersionFile.mForceUpdateURL + "?_t=" + System.Guid.NewGuid().ToString().Replace("-", string.Empty);

                    List<System.Object> forceUpdateParam = new List<object>();
                    forceUpdateParam.Add(forceUpdatePath);

                    mDownLoadForceUpdateFileState = 1;
                    HandleFinishDownload forceUpdateDown = () =>
                    {
                        mDownLoadForceUpdateFileState = 2;

                        // The bytes are copied so the data stays available after the request is
                        // disposed.
                        byte[] data = new byte[mCurWWW.bytes.Length];

                        mCurWWW.bytes.CopyTo(data, 0);

                        mCurWWW.Dispose();
                        mCurWWW = null;
                        //下载了强制更新的URL.txt文件 然后解析辨别版本类型 确定是否强制更新
                        ForceUpdateAPK(data);
                    };

                    forceUpdateParam.Add(forceUpdateDown);

                    StartCoroutine("_downLoad", forceUpdateParam);
                }


            };

            serverVersionParam.Add(serverVersionHandleFinishDown);

            StartCoroutine("_downLoad", serverVersionParam);
            yield return null;

        }

        /// <summary>
        /// Parses the downloaded file, asks the SDK layer for its info string and looks up a
        /// package URL by the "SdkName" entry, which must be present or the dictionary lookup
        /// throws. A URL found leads to state 1 with an open-link prompt; no URL leads to state 2
        /// with a prompt whose button does nothing.
        /// </summary>
        void ForceUpdateAPK(byte[] bs)
        {
            AndroidForceUpdateAddressPropertyMgr mgr = new AndroidForceUpdateAddressPropertyMgr(new MemoryStream(bs));

            string sdk = "NONE";

            string ret = Launcher.callSdkApi<string>("GetSdkInfo", new object[0]);

            Dictionary<string, string> infos = Launcher.SplitStringToDic(ret);

            sdk = infos["SdkName"];

            mForceUpdateAPKURL = mgr.GetURL(sdk);
            if (mForceUpdateAPKURL != null)
            {


                mForceUpdateOperState = 1;
                mForceUpdateMsgBoxObj.SetActive(true);


                mForceUpdateMsgBoxObj.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500023);

                SetLableWhitShadow(mForceUpdateMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));
            }
            else
            {
                mForceUpdateOperState = 2;
                mForceUpdateMsgBoxObj.SetActive(true);


                mForceUpdateMsgBoxObj.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500024);

                SetLableWhitShadow(mForceUpdateMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));
            }


        }

        /// <summary>
        /// Only state 1 acts: it changes the text, opens the URL and moves to state 3, so further
        /// clicks do nothing.
        /// </summary>
        private void ForceUpdateMsgBoxConfirmButtonOnClick(GameObject obj)
        {
            if (mForceUpdateOperState == 1)
            {
                mForceUpdateMsgBoxObj.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500025);

                SetLableWhitShadow(mForceUpdateMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));

                Application.OpenURL(mForceUpdateAPKURL);

                mForceUpdateOperState = 3;
            }

        }

        /// <summary>
        /// Splits on '|' and needs at least six fields: 0 version file address, 1 asset address, 2
        /// version, 3 background switch, 5 force update URL. The full text is kept in mText so the
        /// server copy can later be written as the local file.
        /// </summary>
        private void parseVersionFile(string text, ref VersionFile file)
        {
            //当前登陆版本文件内容读取],  注意可能获取不到,  比如还不存在的时候
            file.mText = text;

            string[] split = text.Split('|');


            file.mServerVersionFileIP = split[0];
            file.mServerIncrementPackIP = split[1];
            file.mVersion = split[2];
            file.mForceUpdateURL = split[5];


            //检查审核版背景
            if (Convert.ToInt32(split[3]) != 1)
            {
                PublicInfo.IOSFake = false;
                GameObject normalIOS = GameObject.Find("UI Root").transform.FindChild("BeiJing").gameObject;
                GameObject fakeIOS = GameObject.Find("UI Root").transform.FindChild("BeiJingFake").gameObject;

                normalIOS.SetActive(true);
                fakeIOS.SetActive(false);
            }
            else
            {
                PublicInfo.IOSFake = true;
                GameObject normalIOS = GameObject.Find("UI Root").transform.FindChild("BeiJing").gameObject;
                GameObject fakeIOS = GameObject.Find("UI Root").transform.FindChild("BeiJingFake").gameObject;
                normalIOS.SetActive(false);
                fakeIOS.SetActive(true);
            }


        }

        /// <summary>
        /// Compares four dotted integers: a higher first field, or an equal first and higher
        /// second, gives eUpdateApk; equal first two with a higher third, or equal third and higher
        /// fourth, gives eUpdateAsset; every other case, including an older server, gives
        /// eNotNeedUpdate.
        /// </summary>
        private EUpdateFlag CheckVersion(VersionFile local, VersionFile server)
        {
            string[] localVerStrArr = local.mVersion.Split('.');
            string[] serverVerStrArr = server.mVersion.Split('.');

            int localF = Convert.ToInt32(localVerStrArr[0]);
            int localS = Convert.ToInt32(localVerStrArr[1]);
            int localT = Convert.ToInt32(localVerStrArr[2]);
            int localFo = Convert.ToInt32(localVerStrArr[3]);


            int serverF = Convert.ToInt32(serverVerStrArr[0]);
            int serverS = Convert.ToInt32(serverVerStrArr[1]);
            int serverT = Convert.ToInt32(serverVerStrArr[2]);
            int serverFo = Convert.ToInt32(serverVerStrArr[3]);

            //大版本更高
            if (serverF > localF || (serverF == localF && serverS > localS))
            {
                return EUpdateFlag.eUpdateApk;
            }

            //大版本一致(前两位一致)但是资源版本有差异
            if (serverF == localF && serverS == localS)
            {
                if (serverT > localT || (serverT == localT && serverFo > localFo))
                {
                    //如果需求资源版本文件更新，那需要后台重打包可热更资源且更新资源库中的相关版本文件
                    return EUpdateFlag.eUpdateAsset;
                }
                else if (serverT == localT && serverFo == localFo)
                {
                    return EUpdateFlag.eNotNeedUpdate;
                }
                else
                {
                    return EUpdateFlag.eNotNeedUpdate;
                }

            }

            return EUpdateFlag.eNotNeedUpdate;
        }



        /// <summary>
        /// 下载需要更新的文件
        /// </summary>
        /// <returns></returns>
        void downLoadAssets()
        {
            bool assetComplete;
            if (mUpdateAssets.Count == 0)
            {
                assetComplete = true;

                // Written as "Client/GameRes/Resources/MD5File.txt.bytes", the name
                // OpenTextWithAssetBundle reads on the next launch; the && stops the version file
                // being written if this write fails.
                assetComplete = assetComplete && ReplaceLocalRes(SZMD5FilePath + mServerFileSuffix, mServerPathMD5.mBytes);


                // Encoded with Encoding.Default to match how OpenText decodes the file.
                assetComplete = assetComplete && ReplaceLocalRes(SZVersionFile, Encoding.Default.GetBytes(mServerVersionFile.mText));

                // A failed write leaves mComplete false and shows the failure prompt instead.
                mComplete = assetComplete;
                if (mComplete)
                {
                    SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500018));
                }
                else
                {
                    SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500019));
                }
                return;
            }

            //如果做完就下次一个
            string file = string.Empty;
            try
            {
                // The front entries of both lists are removed together so paths and sizes stay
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

            string AssetPath = ServerRootPahtCareVersion + "/" + file;

            List<System.Object> paramList = new List<object>();
            paramList.Add(AssetPath);


            // Each call captures its own file variable, so the callback writes the response under
            // the path it was requested for.
            HandleFinishDownload HandleFinish = () =>
            {
                TextAsset text = UnCompressTextAssetFile(mCurWWW.bytes);

                // The returned flag is not checked; the disk-full flag below decides whether to go
                // on.
                ReplaceLocalRes(file, text.bytes);
                Resources.UnloadAsset(text);

                // A refused path is skipped, but a file that can't be written ends the update at the disk-full box.
                if (mDiskFullOperHandle)
                {
                    mCurWWW.Dispose();
                    mCurWWW = null;
                    return;
                }


                // Counts the whole file and zeroes its fraction so Prograss does not count it
                // twice.
                mCurrentDownLoadBytes += mCurDownLoadAssetBytes;
                mCurDownLoadAssetProgress = 0;
                mCurWWW.Dispose();
                mCurWWW = null;

                // Starting the next file from the callback makes the chain sequential.
                downLoadAssets();
            };

            paramList.Add(HandleFinish);


            StartCoroutine("_downLoad", paramList);
        }

        #region 替换本地资源文件

        /// <summary>
        /// Writes data to the relative path under the persistent root, creating folders and
        /// overwriting any file there. A path resolving outside the root returns false without a
        /// box; an IOException returns false and opens the disk-full box.
        /// </summary>
        private bool ReplaceLocalRes(string file, byte[] data)
        {
            bool isSuccess = true;

            string replacePath = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, file);

            if (!IsInsideFolder(PublicInfo.ClientABsPersistentDataPath, replacePath))
            {
                Debug.LogWarning("invalid resource path : " + file);
                return false;
            }
    
            FileStream fileStream = null;
            try
            {
            // getPath strips the file name, so "root/Client/GameRes/a.bytes" creates
            // "root/Client/GameRes".
            CheckFolder(getPath(replacePath));

                // FileMode.Create truncates an existing file before writing.
                fileStream = new FileStream(replacePath, FileMode.Create);

                fileStream.Write(data, 0, data.Length);
                fileStream.Flush();



            }
            catch (IOException)
            {
                isSuccess = false;
                DiskFullOper();
            }
            finally
            {
                // The stream is closed even when the write failed.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }





            return isSuccess;
        }

        /// <summary>
        /// Resolves both paths and checks the prefix ordinally; the base keeps a trailing
        /// separator, so "root2/x" is not accepted as inside "root". Paths that cannot be resolved
        /// return false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string baseFull = Path.GetFullPath(folder + "/");
                string full = Path.GetFullPath(path);
                return full.StartsWith(baseFull, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens at most one box whose button quits, stops every coroutine including pending
        /// downloads and sets the flag the asset callback checks.
        /// </summary>
        private void DiskFullOper()
        {


            if (mDiskFullOperHandle)
            {
                return;
            }

            GameObject diskFull = Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;

            // Depth 20 places this box relative to other panels; the error box uses 40.
            diskFull.GetComponent<UIPanel>().depth = 20;

            diskFull.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500020);

            SetLableWhitShadow(diskFull, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));

            AddChild(GameObject.Find("UI Root"), diskFull);

            UIEventListener el = UIEventListener.Get(diskFull.transform.FindChild(mMsgBoxConfirmButton).gameObject);

            el.onClick += ExitGame;

            StopAllCoroutines();

            mDiskFullOperHandle = true;
        }

        /// <summary>
        /// Same pattern as the disk-full box, with its own text and flag and a higher panel depth.
        /// </summary>
        private void GameErrorOper()
        {

            if (mGameErrorOperHandle)
            {
                return;
            }

            GameObject gameError = Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;

            gameError.GetComponent<UIPanel>().depth = 40;

            gameError.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500021);

            SetLableWhitShadow(gameError, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));

            AddChild(GameObject.Find("UI Root"), gameError);

            UIEventListener el = UIEventListener.Get(gameError.transform.FindChild(mMsgBoxConfirmButton).gameObject);

            el.onClick += ExitGame;

            StopAllCoroutines();

            mGameErrorOperHandle = true;
        }

        private void ExitGame(GameObject obj)
        {
            Application.Quit();
        }
        #endregion

        #region 下载资源文件
        /// <summary>
        /// Stores the list for retries, starts the request and waits for it with the stall timer
        /// on. On error it sets the retry flag for Update; on success it resets the restart count
        /// and runs the callback.
        /// </summary>
        private IEnumerator _downLoad(object param)
        {
            mCurrentDownLoadParam = param;

            List<object> paramList = param as List<object>;

            string url = paramList[0] as string;

            // The cast yields null for anything else, and a null callback is skipped.
            HandleFinishDownload finishFun = paramList[1] as HandleFinishDownload;

            mCurWWW = new WWW(checkUrl(url));
            BeginCount_yield_return_www_Time();
            yield return mCurWWW;
            EndCount_yield_return_www_Time();

            // mCurWWW may already be null if Update caught the error and disposed it; then nothing
            // happens here.
            if (mCurWWW != null && mCurWWW.error != null && !string.IsNullOrEmpty(mCurWWW.error))
            {
                mCurError = mCurWWW.error;
                mCurWWW.Dispose();
                mCurWWW = null;
                mNeedRetryDownLoad = true;
            }
            else if (mCurWWW != null)
            {
                mContinueDownLoadSameAssetTime = 0;

                // Cleared before the callback, which may start the next download and store its
                // list synchronously; clearing afterwards would erase that list.
                mCurrentDownLoadParam = null;

                if (finishFun != null)
                {
                    finishFun();
                }
            }
        }

        /// <summary>
        /// Replaces only spaces, for example "a b.bytes" becomes "a%20b.bytes"; the capacity allows
        /// every character to expand.
        /// </summary>
        private string checkUrl(string url)
        {
            StringBuilder stringBuilder = new StringBuilder(url.Length * 2);
            for (int i = 0; i < url.Length; i++)
            {
                if (url[i] == ' ')
                {
                    stringBuilder.Append("%20");
                }
                else
                {
                    stringBuilder.Append(url[i]);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Starting the timer from zero keeps time from a previous download from counting toward
        /// this one.
        /// </summary>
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

        #endregion

        #region 资源文件的对比处理 & 版本文件格式解析

        /// <summary>
        /// Adds every server entry that is missing locally or has a different hash, with its size,
        /// in the server's enumeration order; entries only present locally are ignored. Example:
        /// local a:x, b:y against server a:x, b:z, c:w adds b and c.
        /// </summary>
        public static void CompareMD5File(MD5File local, MD5File server, List<string> update, List<int> updateSize, ref int allNeedDownLoadBytes)
        {

            foreach (var s in server.mPathMD5)
            {
                if (local.mPathMD5.ContainsKey(s.Key))
                {
                    if (local.mPathMD5[s.Key] != s.Value)
                    {
                        update.Add(s.Key);
                        allNeedDownLoadBytes += server.mSize[s.Key];
                        updateSize.Add(server.mSize[s.Key]);
                    }
                }
                else
                {
                    update.Add(s.Key);
                    allNeedDownLoadBytes += server.mSize[s.Key];
                    updateSize.Add(server.mSize[s.Key]);
                }
            }
       }

        /// <summary>
        /// Reads each child of the root element and records its fpath, md5 and size attributes;
        /// entries are added to the existing object, and a missing size gives an empty string that
        /// Convert.ToInt32 rejects.
        /// </summary>
        public static void parseMD5File(string text, ref MD5File file)
        {
            file.mText = text;
            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.LoadXml(text);

            XmlElement xmlElement = xmlDoc.DocumentElement;

            IEnumerator childenum = xmlElement.GetEnumerator();

            while (childenum.MoveNext())
            {
                XmlElement child = childenum.Current as XmlElement;

                file.mPathMD5.Add(child.GetAttribute("fpath"), child.GetAttribute("md5"));

                file.mSize.Add(child.GetAttribute("fpath"), Convert.ToInt32(child.GetAttribute("size")));
            }
        }
        #endregion

        #region 文件路径处理
        /// <summary>
        /// Backslashes are normalised first; "Client/GameRes/Resources/MD5File.txt" gives "MD5File"
        /// without suffix and "MD5File.txt" with it, and a path without "/" throws.
        /// </summary>
        public static string getFileName(string filePath, bool suffix)
        {

            if (!suffix)
            {
                string tempfilepath = filePath.Replace("\\", "/");

                int start = tempfilepath.LastIndexOf("/");
                if (start == -1)
                {
                    throw new Exception("can not find .!!!");
                }

                int end = tempfilepath.LastIndexOf(".");
                if (end == -1)
                {
                    throw new Exception("can not find /!!!");
                }

                return tempfilepath.Substring(start + 1, end - start - 1);
            }
            else
            {
                string tempfilepath = filePath.Replace("\\", "/");

                int start = tempfilepath.LastIndexOf("/");

                if (start == -1)
                {
                    throw new Exception("can not find /!!!");
                }

                return tempfilepath.Substring(start + 1, tempfilepath.Length - start - 1);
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
        /// Returns everything before the last separator, for example "root/a/b.bytes" gives
        /// "root/a"; a bare file name throws.
        /// </summary>
        public static string getPath(string filePath)
        {
            string tempfilepath = filePath.Replace("\\", "/");

            int start = tempfilepath.LastIndexOf("/");

            if (start == -1)
            {
                throw new Exception("can not find /!!!");
            }

            return tempfilepath.Substring(0, start);
        }

        #endregion

        #region 通用游戏处理

        /// <summary>
        /// Sets the label and its shadow child to the same text; both must exist under the parent.
        /// </summary>
        public static void SetLableWhitShadow(GameObject parent, string path, string shadowName, string text)
        {
            parent.transform.FindChild(path).GetComponent<UILabel>().text = text;
            parent.transform.FindChild(path + "/" + shadowName).GetComponent<UILabel>().text = text;
        }

        /// <summary>
        /// Same as above, locating the label by a full scene path.
        /// </summary>
        public static void SetLableWhitShadow(string path, string shadowName, string text)
        {
            GameObject.Find(path).GetComponent<UILabel>().text = text;
            GameObject.Find(path + "/" + shadowName).GetComponent<UILabel>().text = text;
        }

        /// <summary>
        /// Reparents and resets local position and scale so the prefab lines up under the parent.
        /// </summary>
        public static void AddChild(GameObject parent, GameObject child)
        {
            child.transform.parent = parent.gameObject.transform;
            child.transform.localPosition = new Vector3(0, 0, 0);
            child.transform.localScale = new Vector3(1, 1, 1);
        }


        /// <summary>
        /// Prefers the persistent copy, for example "Version" reads "&lt;root&gt;/Version.bytes",
        /// and falls back to the bundled asset of that name; a read error returns null and records
        /// the message.
        /// </summary>
        private string OpenText(string path)
        {
            string retStr = string.Empty;
            var tpath = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, path + mServerFileSuffix);
            if (!File.Exists(tpath))
            {
                TextAsset text = Resources.Load(path) as TextAsset;
                retStr = text.text;
            }
            else
            {
                FileStream fileStream = null;
                StreamReader sr = null;
                try
                {
                    fileStream = File.Open(tpath, FileMode.Open, FileAccess.Read, FileShare.Read);

                    sr = new StreamReader(fileStream, Encoding.Default);

                    retStr = sr.ReadToEnd();
                }
                catch (Exception e)
                {
                    mCurError = e.Message;
                    return null;
                }
                finally
                {
                    if (sr != null)
                    {
                        sr.Close();
                    }

                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }
                }
            }

            return retStr;
        }

        /// <summary>
        /// Uses the same lookup order as OpenText, but the file is a bundle; the asset is loaded by
        /// the file name with extension, so the manifest path loads "MD5File.txt". Returns null
        /// when no bundled copy exists or the file cannot be opened.
        /// </summary>
        public static TextAsset OpenTextWithAssetBundle(string path)
        {
            AssetBundle file = null;

            var tPath = string.Format("{0}/{1}", PublicInfo.ClientABsPersistentDataPath, path + mServerFileSuffix);

            if (!File.Exists(tPath))
            {
                TextAsset temp = Resources.Load(path) as TextAsset;
                if (temp == null)
                {
                    mCurError = "load : " + path + " bundleFile error!!!";
                    return null;
                }


                file = AssetBundle.CreateFromMemoryImmediate(temp.bytes);
            }
            else
            {
                try
                {
                    file = AssetBundle.CreateFromFile(tPath);
                }
                catch (Exception e)
                {
                    mCurError = e.Message;
                    return null;
                }
            }

            UnityEngine.Object textObj = file.Load(getFileName(path, true));

            file.Unload(false);

            return textObj as TextAsset;

        }

        /// <summary>
        /// Loads the asset named by compressedKey; Unload(false) keeps the returned asset alive.
        /// </summary>
        public static TextAsset UnCompressTextAssetFile(byte[] bytes)
        {
            AssetBundle textBundle = AssetBundle.CreateFromMemoryImmediate(bytes);

            TextAsset tAsset = textBundle.Load(compressedKey) as TextAsset;

            textBundle.Unload(false);

            return tAsset;
        }

        #endregion

        #region test


        /// <summary>
        /// Builds an XPath from the path parts, so "a/b/c.txt" looks up File "c.txt" under
        /// Directory "a" then "b" below AllText, and copies Length bytes from StartPos; returns
        /// null when the node is missing or the range passes the end of allData.
        /// </summary>
        internal byte[] LoadFile(string filename, ref XmlDocument xmlheader, byte[] allData)
        {
            string[] parts = filename.Split('\\', '/');
            string part = "/File[@Name=\"" + parts[parts.Length - 1] + "\"]";
            string parentpart = "/AllText";
            for (int i = 0; i < parts.Length - 1; i++)
                parentpart += "/Directory[@Name=\"" + parts[i] + "\"]";

            XmlNode node = xmlheader.SelectSingleNode(parentpart + part);
            if (node == null)
                return null;

            int start = Convert.ToInt32(node.Attributes["StartPos"].Value);
            int length = Convert.ToInt32(node.Attributes["Length"].Value);

            if (allData.Length < start + length)
            {
                string info = String.Format("{0}, {1}-{2}, out of range", filename, start, length);
                Debug.LogError(info);
                return null;
            }

            byte[] tempData = new byte[length];
            Array.Copy(allData, start, tempData, 0, length);

            return tempData;
        }
        #endregion
    }
}
