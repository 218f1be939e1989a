/*
 * Reports bad or long network connections by posting a text message to a log URL taken from the
 * version file. ParseUpLoadUrlFromVersionFile must run first, because BadConnect and LongConnect
 * do nothing while the URL is null. Each of those two sends at most once per run, guarded by its
 * own static flag. Sending creates the hidden host object through Init and builds a file name from
 * device details. Two chained coroutines then post the form, and the object destroys itself after
 * the second finished post.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace GameResUpdate
{
    public class CommonInfoUpload : MonoBehaviour
    {
        /// <summary>
        /// Singleton instance that hosts the coroutines; Init creates it and UnInit clears it.
        /// </summary>
        static CommonInfoUpload mCommonInfoUpload;

        static bool mBadConnectSyc = false;
        static bool mLongConnectSyc = false;

        static string UpLoadLogUrl = null;

        /// <summary>
        /// Counts finished posts, whether they failed or succeeded; it is never reset.
        /// </summary>
        static int mFinishCount = 0;

        public static void Init()
        {
            if (null == mCommonInfoUpload)
            {
                GameObject obj = new GameObject("CommonInfoUpload");
                mCommonInfoUpload = obj.AddComponent<CommonInfoUpload>();
            }
        }

        public static void UnInit()
        {
            if (null != mCommonInfoUpload)
            {
                DestroyImmediate(mCommonInfoUpload.gameObject);
                mCommonInfoUpload = null;
            }
        }

        public static void ParseUpLoadUrlFromVersionFile(string text)
        {
            // Reset first, so a version line with too few fields or a "0" leaves uploads disabled.
            UpLoadLogUrl = null;
            string[] arr = text.Split('|');
            // The URL is the seventh '|'-separated field, so "a|b|c|d|e|f|0" gives null.
            if(arr.Length > 6 && 
                false == arr[6].Equals("0"))
            {
                UpLoadLogUrl = arr[6];
            }
        }

        public void ForceUpLoadMsg(string fileName, string context)
        {
            if(null != UpLoadLogUrl)
            {
                // Silently dropped when no URL was parsed.
                StartCoroutine(UpLoadLog(context, fileName));
            }
        }

        IEnumerator UpLoadLog(string text, string name)
        {
            Debug.Log(string.Format("UpLoadLog : {0}    {1}", name, text));

            // Waits one frame before building the form.
            yield return new WaitForEndOfFrame();

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            WWWForm form = new WWWForm();
            form.AddField("Name", name);
            // The message goes as UTF-8 bytes in a binary field named "post"; the file name goes
            // in the "Name" field.
            form.AddBinaryData("post", bytes);

            WWW www = new WWW(UpLoadLogUrl, form);
            StartCoroutine(PostData(www));
        }

        IEnumerator PostData(WWW www)
        {
            // Yielding the WWW resumes this coroutine once the request completes.
            yield return www;

            if (null != www && null != www.error && false == string.IsNullOrEmpty(www.error))
            {
                Debug.LogWarning("CommonInfoUpload Error : " + www.error);
            }
            else
            {
                Debug.LogWarning("CommonInfoUpload Finish");
            }
            www.Dispose();

            mFinishCount++;
            // Only the second completed post tears down the host, which covers one BadConnect and
            // one LongConnect report.
            if(2 == mFinishCount)
            {
                UnInit();
            }
        }

        /*
         * 下载资源时,超时,或弱连接
         */
        public static void BadConnect(string info)
        {
            if (false == mBadConnectSyc && null != UpLoadLogUrl)
            {
                mBadConnectSyc = true;
                SycToServer("BadConnect", info);
            }
        }

        public static void LongConnect(string info)
        {
            if (false == mLongConnectSyc && null != UpLoadLogUrl)
            {
                mLongConnectSyc = true;
                SycToServer("LongConnect", info);
            }
        }

        static void SycToServer(string type, string info)
        {
            // Ensures the host exists before ForceUpLoadMsg is called on it.
            Init();
            string platform = "null";
            string sdkName = "null";
            string deviceId = "null";

            platform = "Android";
            string sdkInfo = Launcher.callSdkApi<string>("GetSdkInfo");
            Dictionary<string, string> dict = Launcher.SplitStringToDic(sdkInfo);
            // Throws if the SDK info lacks a "SdkName" entry.
            sdkName = dict["SdkName"];

            deviceId = SystemInfo.deviceUniqueIdentifier;

            // Slashes, colons and spaces in the local time are turned into underscores so the
            // stamp fits in the file name.
            string time = DateTime.Now.ToString().Replace("/", "_").Replace(":", "_").Replace(" ", "_");
            string fileName = string.Format("{0}_{1}_{2}_{3}_{4}", type, platform, sdkName, deviceId, time);
            mCommonInfoUpload.ForceUpLoadMsg(fileName, info);
        }
    }
}
