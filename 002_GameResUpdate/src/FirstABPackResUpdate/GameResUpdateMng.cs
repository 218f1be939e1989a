#if !UNITY_WINRT || UNITY_EDITOR || UNITY_WP8
#define USE_THREADS
#endif

using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using UnityEngine;
#if USE_THREADS
using System.Threading;
#endif

namespace FirstABPackResUpdate
{
    public class GameResUpdateMng : MonoBehaviour
    {
        private string ServerRootPahtCareVersion = string.Empty;
        private string FirstABPackGuid = string.Empty;

        const string SZFileSizeFileName = "FirstABPackSize.txt";
        private static string mServerFileSuffix = ".bytes";

        const string FirstABPackFileServerName = "FirstABPackServer.txt";

        public static string compressedKey = "LZAMCompressed";

        private static GameResUpdateMng mInstance;

        private delegate void HandleFinishDownload();

        private string mCurDownLoadFile;
        private static string mCurError;
        private FileSize mServerFileSize;
        private List<string> mUpdateAssets;
        private List<int> mUpdateAssetsSize;
        private int mCurrentDownLoadCount;
        private int mAllNeedDownLoadBytes;
        private int mCurrentDownLoadBytes;
        private bool mDownLoadComplete;
        private bool mBuildFirstABPackExcute;
        private bool mForceTermination;
        private int mContinueDownLoadSameAssetTime;
        private bool mNeedRetryDownLoad;
        private float mYieldReturnWWWWaitTimeDelta;
        private bool mCountYieldReturnWWW;
        private bool mRetring;
        public EUpdateFlag mflag;
        private int mAllNeedDecompressAssetCount1;
        private int mCurrentDecompressAssetCount1;
        private int mAllNeedDecompressAssetCount2;
        private int mCurrentDecompressAssetCount2;
        private float mDownPointTimeDelta;
        private float mCurDownLoadAssetProgress;
        private float mLastCurDownLoadAssetProgress;
        private int mCurDownLoadAssetBytes;
        private bool mDownLoadServerMD5;
        private bool mDownLoadServerMD5Finish;
        private GameObject mDecompressProgress1;
        private GameObject mDecompressProgress2;
        private GameObject mProgreeObj;
        private UISlider mProgressSlider;
        private UILabel mProgressLabel;
        private GameObject mMsgBoxObj;
        private System.Threading.Thread decompressThread1;
        private System.Threading.Thread decompressThread2;
        private GameObject mBadConnectObj;
        private System.Object mCurrentDownLoadParam;
        private WWW mCurWWW;

        public static GameResUpdateMng GetSingleton()
        {
            return mInstance;
        }

        void Awake()
        {
            if (mInstance == null)
            {
                mInstance = this;
            }
            else if (mInstance != this)
            {
                GameObject.Destroy(gameObject);
            }

            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            mProgreeObj = GameObject.Find("UI Root").transform.FindChild(mProgress).gameObject;
            mProgressSlider = mProgreeObj.GetComponent<UISlider>();
            mProgressLabel = mProgreeObj.transform.FindChild(mProgressText).GetComponent<UILabel>();
            mProgreeObj.SetActive(false);

            mMsgBoxObj = GameObject.Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;
            AddChild(GameObject.Find("UI Root"), mMsgBoxObj);
            UIEventListener listener = UIEventListener.Get(mMsgBoxObj.transform.FindChild(mMsgBoxConfirmButton).gameObject);
            listener.onClick = MsgBoxConfirmButtonOnClick;
            mMsgBoxObj.SetActive(false);

            mBadConnectObj = GameObject.Find("UI Root").transform.FindChild("BadConnect").gameObject;
            mDecompressProgress1 = GameObject.Find("UI Root").transform.FindChild("DecompressProgress1").gameObject;
            mDecompressProgress2 = GameObject.Find("UI Root").transform.FindChild("DecompressProgress2").gameObject;

            mBadConnectObj.GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500001);

            SetLableWhitShadow(mMsgBoxObj, "Title", "Shadow", FontTextPropertyMgr.GetStr(4500002));
            SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500003));

            TextAsset serverAB = Resources.Load("FirstABPackServer") as TextAsset;
            string[] infos = serverAB.text.Split('|');

            ServerRootPahtCareVersion = infos[0];
            FirstABPackGuid = infos[1];

            Resources.UnloadAsset(serverAB);
        }

        public static string GetFirstABPackCompleteRootPath()
        {
            return MobileGameDemo.PublicInfo.ClientABsPersistentDataPath.Substring(0, MobileGameDemo.PublicInfo.ClientABsPersistentDataPath.LastIndexOf('/'));
        }

        public static bool FirstABPackComplete()
        {
            bool bComplete = false;

            TextAsset serverAB = Resources.Load("FirstABPackServer") as TextAsset;
            string[] infos = serverAB.text.Split('|');
            string FirstABPackGuid = infos[1];

            string localPath = string.Format("{0}/{1}", GetFirstABPackCompleteRootPath(), "FirstABPackComplete.txt");

            if (File.Exists(localPath))
            {
                FileStream fsRead = File.Open(localPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] readBytes = new byte[fsRead.Length];
                fsRead.Read(readBytes, 0, (int)fsRead.Length);
                StreamReader readerStream = new StreamReader(new MemoryStream(readBytes), System.Text.Encoding.Default);
                string guid = readerStream.ReadToEnd();
                readerStream.Close();
                fsRead.Close();

                if (guid.Equals(FirstABPackGuid))
                {
                    bComplete = true;
                }
            }

            return bComplete;
        }

        private void MarkFirstABPackComplete()
        {
            string localPath = string.Format("{0}/{1}", GetFirstABPackCompleteRootPath(), "FirstABPackComplete.txt");

            FileStream fsWrite = new FileStream(localPath, FileMode.Create);
            StreamWriter writerStream = new StreamWriter(fsWrite);
            writerStream.Write(FirstABPackGuid);
            writerStream.Close();
            fsWrite.Close();
        }

        public int Prograss
        {
            get
            {
                int progress = 0;
                if (mDownLoadComplete)
                {
                    progress = 100;
                }
                else
                {
                    progress = (mAllNeedDownLoadBytes != 0) ? (int)((mCurrentDownLoadBytes + mCurDownLoadAssetBytes * mCurDownLoadAssetProgress) / mAllNeedDownLoadBytes * 100.0f) : 0;
                }
                return progress;
            }
        }

        public String ProgressStr
        {
            get
            {
                if (mDownLoadComplete)
                {
                    return String.Format("{0}KB/{1}KB", mAllNeedDownLoadBytes / 1024, mAllNeedDownLoadBytes / 1024);
                }
                else
                {
                    return String.Format("{0}KB/{1}KB", (int)((mCurrentDownLoadBytes + mCurDownLoadAssetBytes * mCurDownLoadAssetProgress) / 1024), mAllNeedDownLoadBytes / 1024);
                }
            }
        }

        public int DecompressPrograss1
        {
            get
            {
                return (int)((mAllNeedDecompressAssetCount1 != 0) ? ((float)mCurrentDecompressAssetCount1 / mAllNeedDecompressAssetCount1) * 100.0f : 0);
            }
        }

        public String DecompressPrograssStr1
        {
            get
            {
                return String.Format("{0}/{1}", mCurrentDecompressAssetCount1, mAllNeedDecompressAssetCount1);
            }
        }

        public int DecompressPrograss2
        {
            get
            {
                return (int)((mAllNeedDecompressAssetCount2 != 0) ? ((float)mCurrentDecompressAssetCount2 / mAllNeedDecompressAssetCount2) * 100.0f : 0);
            }
        }

        public String DecompressPrograssStr2
        {
            get
            {
                return String.Format("{0}/{1}", mCurrentDecompressAssetCount2, mAllNeedDecompressAssetCount2);
            }
        }

        private void MsgBoxConfirmButtonOnClick(GameObject obj)
        {
            mDownLoadServerMD5Finish = false;

            if (!mRetring)
            {
                mProgreeObj.SetActive(true);
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500004));
#if USE_THREADS
                {
                    decompressThread1 = new Thread(DecompressThread1);
                    decompressThread1.IsBackground = true;

                    decompressThread1.Priority = System.Threading.ThreadPriority.AboveNormal;
                    decompressThread1.Start();

                    decompressThread2 = new Thread(DecompressThread2);
                    decompressThread2.IsBackground = true;

                    decompressThread2.Priority = System.Threading.ThreadPriority.AboveNormal;
                    decompressThread2.Start();
                }
#endif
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

        public void Start()
        {
            StartCoroutine(UpdateResource());
        }

        private float mWaitSingleBytesDownLoadLimit = 150f;
        int mContinueDownloadFailCount = 100;

        private string mPointStr = ".  ";
        private int mDownPointCount = 1;

        private string mProgress = "Progress";
        private string mProgressText = "ProgressText";
        private string mProgressPrompt = "TiShi";

        public static string mMsgBoxPrefab = "MsgBox_Laun";
        public static string mMsgBoxMsg = "Msg";
        private string mMsgBoxConfirmButton = "Button3/Background";
        private string mMsgBoxConfirmButtonLebel = "Button3/Background/Label";

        private class DecompressData
        {
            public string localPath;
        }

        private Queue<DecompressData> compressBytes1 = new Queue<DecompressData>();
        private Queue<DecompressData> compressBytes2 = new Queue<DecompressData>();

        public void Update()
        {
            // A pack that failed to decompress on a thread gets its box here, on the main thread.
            if (mDecompressFailed)
            {
                DiskFullOper();
            }

            if (mDownLoadComplete && compressBytes1.Count == 0 && compressBytes2.Count == 0)
            {
                mBadConnectObj.SetActive(false);
                if (!mBuildFirstABPackExcute && !mDecompressFailed)
                {
                    StartCoroutine(BuildFirstABPack());  
                    mBuildFirstABPackExcute = true;
                }
                return;
            }

            if (mCurWWW != null)
            {
                if (!(mCurWWW.error == null || string.Empty.Equals(mCurWWW.error)))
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

            if (!mForceTermination && mNeedRetryDownLoad)
            {
                mCurDownLoadAssetProgress = 0;

                ++mContinueDownLoadSameAssetTime;
                if (mCurWWW != null)
                {
                    mCurWWW.Dispose();
                    mCurWWW = null;
                }
                StopCoroutine("_downLoad");
                StartCoroutine("_downLoad", mCurrentDownLoadParam);
                mNeedRetryDownLoad = false;
            }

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
                case EUpdateFlag.eUpdateAsset:
                    {
                        mDownPointTimeDelta += Time.unscaledDeltaTime;
                        if (mDownPointTimeDelta > 1f)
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

                            ++mDownPointCount;
                            if (mDownPointCount > 3)
                            {
                                mDownPointCount = 1;
                            }

                            mDownPointTimeDelta = 0f;
                        }
                        SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500004) + mPointStr);

                        mProgressLabel.text = ProgressStr;
                        mProgressSlider.value = Prograss / 100f;

                        SetLableWhitShadow(mDecompressProgress1, mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500049) + mPointStr);
                        mDecompressProgress1.transform.FindChild(mProgressText).GetComponent<UILabel>().text = DecompressPrograssStr1 + " (" + compressBytes1.Count.ToString() + ")";
                        mDecompressProgress1.GetComponent<UISlider>().value = DecompressPrograss1 / 100f;

                        SetLableWhitShadow(mDecompressProgress2, mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500049) + mPointStr);
                        mDecompressProgress2.transform.FindChild(mProgressText).GetComponent<UILabel>().text = DecompressPrograssStr2 + " (" + compressBytes2.Count.ToString() + ")";
                        mDecompressProgress2.GetComponent<UISlider>().value = DecompressPrograss2 / 100f;
                    }
                    break;
                case EUpdateFlag.eUpdateApk:
                    {

                        SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500011));
                    }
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

            mBadConnectObj.SetActive(mContinueDownLoadSameAssetTime > mContinueDownloadFailCount);

            if (mRetring)
            {
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500015));
                mProgressLabel.text = "0KB/0KB";
                mProgressSlider.value = 0;
            }
        }

        System.Collections.IEnumerator BuildFirstABPack()
        {
            mDecompressProgress1.SetActive(false);
            mDecompressProgress2.SetActive(false);
            gameObject.GetComponent<GameResUpdateMng>().enabled = false;
            DestroyImmediate(mMsgBoxObj);

            Dictionary<string, int>.Enumerator serverFilesIt = mServerFileSize.mSize.GetEnumerator();
            while (serverFilesIt.MoveNext())
            {
                KeyValuePair<string, int> serverFilePair = serverFilesIt.Current;

                string localPath = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath, serverFilePair.Key);
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                }

                localPath = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath, serverFilePair.Key + "_DownLoadComplete");
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                }

                localPath = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath, serverFilePair.Key + "_DecompressComplete");
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                }

                localPath = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath, serverFilePair.Key + "CompressTemp");
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                }
            }

            MarkFirstABPackComplete();

            
            gameObject.GetComponent<GameResUpdate.GameResUpdateMng>().enabled = true;
            gameObject.GetComponent<GameResUpdate.GameResUpdateMng>().postAwake();
            

            yield return null;
        }

        string GetSizeStr(int size)
        {
            const ulong KB = 1024;
            const ulong MB = KB * KB;

            float mb = size / (float)MB;
            float kb = size / (float)KB;

            if (mb > 1)
            {
                return String.Format("{0:0.#}M", mb);
            }
            else if (kb > 1)
            {
                return String.Format("{0:0.#}KB", kb);
            }
            else
            {
                return size.ToString() + "b";
            }
        }

        void ClearState()
        {
            mServerFileSize = new FileSize();

            mUpdateAssets = new List<string>();
            mUpdateAssetsSize = new List<int>();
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

            mAllNeedDecompressAssetCount1 = 0;
            mCurrentDecompressAssetCount1 = 0;
            mAllNeedDecompressAssetCount2 = 0;
            mCurrentDecompressAssetCount2 = 0;
            mPointStr = ".  ";
            mDownPointCount = 1;
            mDownPointTimeDelta = 0;
            mCurDownLoadAssetProgress = 0;
            mLastCurDownLoadAssetProgress = 0;
            mCurDownLoadAssetBytes = 0;


            mDownLoadServerMD5 = false;
            mDownLoadServerMD5Finish = false;
            mCurWWW = null;
        }

        public System.Collections.IEnumerator UpdateResource()
        {
            ClearState();

            mProgreeObj.SetActive(false);
            yield return StartCoroutine(SubUpdateResource());
        }

        System.Collections.IEnumerator SubUpdateResource()
        {
            mWaitSingleBytesDownLoadLimit = 6f;
            mContinueDownloadFailCount = 1;

            //FirstABPackServer.txt 版本号
            string firstABPackServerInfo = ServerRootPahtCareVersion + "/" + FirstABPackFileServerName + mServerFileSuffix;
            List<System.Object> serverVersionParam = new List<System.Object>();
            serverVersionParam.Add(firstABPackServerInfo);
      
            mDownLoadServerMD5 = true; 
            HandleFinishDownload serverVersionHandleFinishDown = delegate()
            {
                mDownLoadServerMD5 = false;
                mWaitSingleBytesDownLoadLimit = 150f;
                mContinueDownloadFailCount = 100;

                string[] serverInfo = mCurWWW.text.Split('|');
                mCurWWW.Dispose();
                mCurWWW = null;

                if (serverInfo[1].Equals(FirstABPackGuid))
                {
                    //需要下载FirstABPackSize.txt
                    string fileSizeServerInfo = ServerRootPahtCareVersion + "/" + SZFileSizeFileName + mServerFileSuffix;

                    List<System.Object> fileSizeIP = new List<System.Object>();
                    fileSizeIP.Add(fileSizeServerInfo);

                    mDownLoadServerMD5 = true;
                    HandleFinishDownload fileSizeHandleFinishDown = delegate()
                    {
                        mDownLoadServerMD5 = false;
                        mServerFileSize.mText = mCurWWW.text;
                        mCurWWW.Dispose();
                        mCurWWW = null;

                        if (mServerFileSize.mText != null)
                        {
                            parseFileSize(mServerFileSize.mText, ref mServerFileSize); //当前要下载的文件大小

                            GetNeedDownLoadSubFirstABPackFile(mServerFileSize, mUpdateAssets, mUpdateAssetsSize, ref mAllNeedDownLoadBytes);

                            if (mUpdateAssets.Count > 0)
                            {
                                mflag = EUpdateFlag.eUpdateAsset;
                                mMsgBoxObj.SetActive(true);
                                SetLableWhitShadow(mMsgBoxObj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500046));

                                mMsgBoxObj.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = String.Format(FontTextPropertyMgr.GetStr(4500047), GetSizeStr(mAllNeedDownLoadBytes));
                            }
                            else
                            {
                                mDownLoadComplete = true;
                            }
                            mDownLoadServerMD5Finish = true;
                        }
                        else
                        {
                            Debug.LogError("服务器MD5文件读取错误");
                        }
                        return;
                    };
                    fileSizeIP.Add(fileSizeHandleFinishDown);

                    StartCoroutine("_downLoad", fileSizeIP);
                }
                else
                {
                    mflag = EUpdateFlag.eUpdateApk;
                }

                return;
            };
            serverVersionParam.Add(serverVersionHandleFinishDown);

            StartCoroutine("_downLoad", serverVersionParam);

            yield return null;
        }

        void parseVersionFile(string text, ref VersionFile file)
        {
            file.mText = text;
            string[] infos = text.Split('|');

            file.mServerVersionFileIP = infos[0];
            file.mServerIncrementPackIP = infos[1];
            file.mVersion = infos[2];
            file.mForceUpdateURL = infos[5];
        }

        void downLoadAssets()
        {
            if (mUpdateAssets.Count == 0)
            {
                mDownLoadComplete = true;
                SetLableWhitShadow(mProgressPrompt, "Shadow", FontTextPropertyMgr.GetStr(4500048));
                return;
            }

            string file = string.Empty;
            string localPath = string.Empty;

            try
            {
                file = mUpdateAssets[0];
                mUpdateAssets.RemoveAt(0);

                localPath = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath, file);

                mCurrentDownLoadCount++;

                if (!File.Exists(localPath + "_DownLoadComplete"))
                {
                mCurDownLoadAssetBytes = mUpdateAssetsSize[0];
                mUpdateAssetsSize.RemoveAt(0);
            }

            }
            catch (Exception e)
            {
                mCurError = e.Message;
            }


            mDecompressProgress1.SetActive(true);
            mDecompressProgress2.SetActive(true);

            if (!File.Exists(localPath + "_DownLoadComplete"))
            {
                string url = ServerRootPahtCareVersion + "/" + file;
                List<System.Object> downLoadAssetsParam = new List<System.Object>();
                downLoadAssetsParam.Add(url);


                HandleFinishDownload fileHandleFinishDown = delegate()
                {
                    bool saved = ReplaceLocalRes(file + "CompressTemp", mCurWWW.bytes);
                    mCurWWW.Dispose();
                    mCurWWW = null;
                    if (!saved)
                    {
                        return;
                    }


                    FileStream fs = new FileStream(localPath + "_DownLoadComplete", FileMode.Create);    //touch
                    fs.Close();

                    mCurrentDownLoadBytes += mCurDownLoadAssetBytes;
                    mCurDownLoadAssetProgress = 0;


                    DecompressData dcd = new DecompressData();
                    dcd.localPath = localPath;

                    if (compressBytes1.Count > compressBytes2.Count)
                    {
                        lock (compressBytes2) compressBytes2.Enqueue(dcd);
                    }
                    else
                    {
                        lock (compressBytes1) compressBytes1.Enqueue(dcd);
                    }


                    downLoadAssets();
                    return;
                };
                downLoadAssetsParam.Add(fileHandleFinishDown);

                StartCoroutine("_downLoad", downLoadAssetsParam);
            }
            else
            {
                DecompressData dcd = new DecompressData();
                dcd.localPath = localPath;

                if (compressBytes1.Count > compressBytes2.Count)
                {
                    lock (compressBytes2) compressBytes2.Enqueue(dcd);
                }
                else
                {
                    lock (compressBytes1) compressBytes1.Enqueue(dcd);
                }

                downLoadAssets();
            }
        }

        public void DecompressThread1()
        {
            while (true)
            {
                if (compressBytes1.Count > 0)
                {
                    try
                    {
                        DecompressData dcd;
                        lock (compressBytes1) dcd = compressBytes1.Peek();

                        CheckFolder(getPath(dcd.localPath));

                        if (File.Exists(dcd.localPath + "CompressTemp"))
                        {
                            ZipTool.DecompressFileLZMA(dcd.localPath + "CompressTemp", dcd.localPath);
                        }

                        DecompressFirstABPackFile1(dcd.localPath);

                        File.Delete(dcd.localPath + "CompressTemp");
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning(e.ToString());
                        mDecompressFailed = true;
                    }

                    lock (compressBytes1) compressBytes1.Dequeue();
                }


                if (mBuildFirstABPackExcute)
                {
                    decompressThread1.Abort();
                }
            }
					
        }

        public void DecompressThread2()
        {
            while (true)
            {
                if (compressBytes2.Count > 0)
                {
                    try
                    {
                        DecompressData dcd;
                        lock (compressBytes2) dcd = compressBytes2.Peek();
                        CheckFolder(getPath(dcd.localPath));

                        if (File.Exists(dcd.localPath + "CompressTemp"))
                        {
                            ZipTool.DecompressFileLZMA(dcd.localPath + "CompressTemp", dcd.localPath);
                        }
                            DecompressFirstABPackFile2(dcd.localPath);

                        File.Delete(dcd.localPath + "CompressTemp");
                    }
                    catch (Exception e)
                    {
						Debug.LogWarning(e.ToString());
                        mDecompressFailed = true;
                    }

                    lock (compressBytes2) compressBytes2.Dequeue();
                }


                if (mBuildFirstABPackExcute)
                {
                    decompressThread2.Abort();
                }
            }
					
        }

        void DecompressFirstABPackFile1(string localPath)
        {
            mAllNeedDecompressAssetCount1 = 0;
            mCurrentDecompressAssetCount1 = 0;
            XmlDocument xmlheader = null;
            byte[] allData = null;

            {
                FileStream fsRead = File.Open(localPath, FileMode.Open);
                byte[] readBytes = new byte[fsRead.Length];
                fsRead.Read(readBytes, 0, (int)fsRead.Length);
                fsRead.Close();

                string strlenxml = System.Text.Encoding.UTF8.GetString(readBytes, 0, 10);
                int lenxml = System.Convert.ToInt32(strlenxml); //XmlHeader的字节长度

                xmlheader = new XmlDocument();
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true; //忽略文档里面的注释
                XmlReader reader = XmlReader.Create(new MemoryStream(readBytes, 10, lenxml), settings);
                xmlheader.Load(reader);
                reader.Close();

                int allDataLength = readBytes.Length - 10 - lenxml;
                allData = new byte[allDataLength];
                Array.Copy(readBytes, lenxml + 10, allData, 0, allDataLength);
                readBytes = null;
            }


            XmlNode entireNode = xmlheader.ChildNodes[0];
            mAllNeedDecompressAssetCount1 = entireNode.ChildNodes.Count;
            for (int i = 0; i < entireNode.ChildNodes.Count; ++i)
            {
                XmlNode node = entireNode.ChildNodes[i];
                string file = node.Attributes["Name"].Value;

                byte[] data = LoadFile(file, ref xmlheader, allData);
                ReplaceLocalRes(file.Replace("-|+","/"), data);
                ++mCurrentDecompressAssetCount1;
            }

            FileStream fs = new FileStream(localPath + "_DecompressComplete", FileMode.Create);    //touch
            fs.Close();

            File.Delete(localPath);
        }

        void DecompressFirstABPackFile2(string localPath)
        {
            mAllNeedDecompressAssetCount2 = 0;
            mCurrentDecompressAssetCount2 = 0;
            XmlDocument xmlheader = null;
            byte[] allData = null;

            {
                FileStream fsRead = File.Open(localPath, FileMode.Open);
                byte[] readBytes = new byte[fsRead.Length];
                fsRead.Read(readBytes, 0, (int)fsRead.Length);
                fsRead.Close();

                string strlenxml = System.Text.Encoding.UTF8.GetString(readBytes, 0, 10);
                int lenxml = System.Convert.ToInt32(strlenxml); //XmlHeader的字节长度

                xmlheader = new XmlDocument();
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true; //忽略文档里面的注释
                XmlReader reader = XmlReader.Create(new MemoryStream(readBytes, 10, lenxml), settings);
                xmlheader.Load(reader);
                reader.Close();

                int allDataLength = readBytes.Length - 10 - lenxml;
                allData = new byte[allDataLength];
                Array.Copy(readBytes, lenxml + 10, allData, 0, allDataLength);
                readBytes = null;
            }


            XmlNode entireNode = xmlheader.ChildNodes[0];
            mAllNeedDecompressAssetCount2 = entireNode.ChildNodes.Count;
            for (int i = 0; i < entireNode.ChildNodes.Count; ++i)
            {
                XmlNode node = entireNode.ChildNodes[i];
                string file = node.Attributes["Name"].Value;

                byte[] data = LoadFile(file, ref xmlheader, allData);
                ReplaceLocalRes(file.Replace("-|+", "/"), data);
                ++mCurrentDecompressAssetCount2;
            }

            FileStream fs = new FileStream(localPath + "_DecompressComplete", FileMode.Create);    //touch
            fs.Close();

            File.Delete(localPath);
        }

        //file 包含.
        bool ReplaceLocalRes(string file, byte[] data)
        {
            bool bSucceed = true;

            string localPath = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath, file);

            if (!IsUnderClientABsPath(localPath))
            {
                Debug.LogWarning("file path outside of resource folder: " + file);
                return false;
            }

            FileStream fs = null;
            try
            {
                CheckFolder(getPath(localPath));

                fs = new FileStream(localPath, FileMode.Create);    //touch
                fs.Write(data, 0, data.Length);
                fs.Flush();
            }
            catch (System.IO.IOException e)
            {
                Debug.LogWarning(e.ToString());
                bSucceed = false;
                DiskFullOper();
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }

            return bSucceed;
        }

        private bool mDiskFullOperHandle = false;
        private volatile bool mDecompressFailed = false;
        private bool mGameErrorOperHandle = false;
        void DiskFullOper()
        {
            if (mDiskFullOperHandle)
            {
                return;
            }
            GameObject obj = Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;
            obj.GetComponent<UIPanel>().depth = 20;
            obj.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500020);
            SetLableWhitShadow(obj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));
            AddChild(GameObject.Find("UI Root"), obj);
            UIEventListener listener = UIEventListener.Get(obj.transform.FindChild(mMsgBoxConfirmButton).gameObject);
            listener.onClick += ExitGame;

            StopAllCoroutines();

            mDiskFullOperHandle = true;
        }

        void GameErrorOper()
        {
            if (mGameErrorOperHandle)
            {
                return;
            }
            GameObject obj = Instantiate(Launcher.GetPrefab(mMsgBoxPrefab)) as GameObject;
            obj.GetComponent<UIPanel>().depth = 40;
            obj.transform.FindChild(mMsgBoxMsg).GetComponent<UILabel>().text = FontTextPropertyMgr.GetStr(4500021);
            SetLableWhitShadow(obj, mMsgBoxConfirmButtonLebel, "Shadow", FontTextPropertyMgr.GetStr(4500009));
            AddChild(GameObject.Find("UI Root"), obj);
            UIEventListener listener = UIEventListener.Get(obj.transform.FindChild(mMsgBoxConfirmButton).gameObject);
            listener.onClick += ExitGame;

            StopAllCoroutines();

            mGameErrorOperHandle = true;
        }

        void ExitGame(GameObject obj)
        {
            Application.Quit();
        }

        System.Collections.IEnumerator _downLoad(System.Object param)
        {
            mCurrentDownLoadParam = param;

            List<System.Object> paramList = param as List<System.Object>;
            string url = paramList[0] as string;
            HandleFinishDownload finishFun = paramList[1] as HandleFinishDownload;


            mCurWWW = new WWW(checkUrl(url));

            BeginCount_yield_return_www_Time();
            yield return mCurWWW;
            EndCount_yield_return_www_Time();

            if ((mCurWWW != null) && !(mCurWWW.error == null || string.Empty.Equals(mCurWWW.error)))
            {
                mCurError = mCurWWW.error;

                mCurWWW.Dispose();
                mCurWWW = null;

                mNeedRetryDownLoad = true;
            }
            else if (mCurWWW != null)
            {
                mContinueDownLoadSameAssetTime = 0;
                mCurrentDownLoadParam = null;
                if (finishFun != null)
                {
                    finishFun();
                }
            }
        }

        private string checkUrl(string url)
        {
            StringBuilder sb = new StringBuilder(url.Length * 2);
            for (int i = 0; i < url.Length; i++)
            {
                char ch = url[i];
                if (ch == ' ')
                {
                    sb.Append("%20");
                    continue;
                }
                sb.Append(url[i]);
            }
            return sb.ToString();
        }

        void BeginCount_yield_return_www_Time()
        {
            mCountYieldReturnWWW = true;
            mYieldReturnWWWWaitTimeDelta = 0;
        }

        void EndCount_yield_return_www_Time()
        {
            mCountYieldReturnWWW = false;
            mYieldReturnWWWWaitTimeDelta = 0;
        }


        public static void parseFileSize(string text, ref FileSize file)
        {
            file.mText = text;

            XmlDocument xmlUpdateFile = new XmlDocument();
            xmlUpdateFile.XmlResolver = null;
            xmlUpdateFile.LoadXml(text);

            XmlElement root = xmlUpdateFile.DocumentElement;

            System.Collections.IEnumerator enumerator = root.GetEnumerator();
            while (enumerator.MoveNext())
            {
                XmlElement node = enumerator.Current as XmlElement;

                string fpath = node.GetAttribute("fpath");
                if (!IsUnderClientABsPath(string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath, fpath)))
                {
                    Debug.LogWarning("file path outside of resource folder: " + fpath);
                    continue;
                }

                file.mSize.Add(fpath, Convert.ToInt32(node.GetAttribute("size")));
            }

        }

        private static bool IsUnderClientABsPath(string localPath)
        {
            try
            {
                string basePath = Path.GetFullPath(MobileGameDemo.PublicInfo.ClientABsPersistentDataPath + "/").Replace('\\', '/');
                if (!basePath.EndsWith("/"))
                {
                    basePath += "/";
                }
                string fullPath = Path.GetFullPath(localPath).Replace('\\', '/');
                return fullPath.StartsWith(basePath, StringComparison.Ordinal) && fullPath.Length > basePath.Length;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void GetNeedDownLoadSubFirstABPackFile(FileSize server, List<string> update, List<int> updateSize, ref int allNeedDownLoadBytes)
        {
            Dictionary<string, int>.Enumerator it = server.mSize.GetEnumerator();
            while (it.MoveNext())
            {
                KeyValuePair<string, int> serverFilePair = it.Current;
                string localPath = string.Format("{0}/{1}", MobileGameDemo.PublicInfo.ClientABsPersistentDataPath, serverFilePair.Key);

                if (!File.Exists(localPath + "_DecompressComplete"))
                {
                    update.Add(serverFilePair.Key);
                    if (!File.Exists(localPath + "_DownLoadComplete"))
                    {
                        allNeedDownLoadBytes = allNeedDownLoadBytes + server.mSize[serverFilePair.Key];
                        updateSize.Add(server.mSize[serverFilePair.Key]);
                    }
                }
            }
        }

        public static string getFileName(string filePath, bool suffix)
        {
            if (!suffix)
            {
                string path = filePath.Replace("\\", "/");
                int index1 = path.LastIndexOf("/");

                if (index1 == -1)
                {
                    throw new Exception("can not find .!!!");
                }

                int index2 = path.LastIndexOf(".");

                if (index2 == -1)
                {
                    throw new Exception("can not find /!!!");
                }

                return path.Substring(index1 + 1, index2 - index1 - 1);
            }
            else
            {
                string path = filePath.Replace("\\", "/");
                int index1 = path.LastIndexOf("/");

                if (index1 == -1)
                {
                    throw new Exception("can not find /!!!");
                }

                return path.Substring(index1 + 1, path.Length - index1 - 1);
            }
        }

        public static void CheckFolder(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static string getPath(string filePath)
        {
            string path = filePath.Replace("\\", "/");
            int index1 = path.LastIndexOf("/");

            if (index1 == -1)
            {
                throw new Exception("can not find /!!!");
            }

            return path.Substring(0, index1);
        }

        public static void SetLableWhitShadow(GameObject parent, string path, string shadowName, string text)
        {
            parent.transform.FindChild(path).GetComponent<UILabel>().text = text;
            parent.transform.FindChild(path + "/" + shadowName).GetComponent<UILabel>().text = text;
        }

        public static void SetLableWhitShadow(string path, string shadowName, string text)
        {
            GameObject.Find(path).GetComponent<UILabel>().text = text;
            GameObject.Find(path + "/" + shadowName).GetComponent<UILabel>().text = text;
        }

        public static void AddChild(GameObject parent, GameObject child)
        {
            child.transform.parent = parent.gameObject.transform;
            child.transform.localPosition = new Vector3(0, 0, 0);
            child.transform.localScale = new Vector3(1, 1, 1);
        }

        internal byte[] LoadFile(string filename, ref XmlDocument xmlheader, byte[] allData)
        {
            string[] DirPath = filename.Split(new char[] { '\\', '/' });
            string FileCondition = "/File[@Name=\"" + DirPath[DirPath.Length - 1] + "\"]";
            string searchstr = "/AllText";
            for (int i = 0; i < DirPath.Length - 1; i++)
            {
                searchstr += "/Directory[@Name=\"" + DirPath[i] + "\"]";
            }
            XmlNode xmlnode = xmlheader.SelectSingleNode(searchstr + FileCondition);
            if (xmlnode == null)
                return null;
            int startpos = System.Convert.ToInt32(xmlnode.Attributes["StartPos"].Value);
            int length = System.Convert.ToInt32(xmlnode.Attributes["Length"].Value);
            if (allData.Length < startpos + length)
            {
                string str = String.Format("{0}, {1}-{2}, out of range", filename, startpos, length);
                Debug.LogError(str);
            }
            byte[] data = new byte[length];
            Array.Copy(allData, startpos, data, 0, length);
            return data;
        }
    }
}
