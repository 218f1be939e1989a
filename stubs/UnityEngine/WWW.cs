// Stand-in for the Unity engine, not Unity: WWW makes a real HTTP request in the background.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        readonly string mUrl;
        readonly object mLock = new object();
        HttpWebRequest mRequest;
        float mProgress;
        bool mDone;
        string mError;
        byte[] mBytes = new byte[0];

        /// <summary>
        /// A GET.
        /// </summary>
        public WWW(string url) : this(url, null)
        {
        }

        /// <summary>
        /// A POST of the form as multipart/form-data.
        /// </summary>
        public WWW(string url, WWWForm form)
        {
            mUrl = url;
            // Much as in Unity, the request starts as soon as the object is built, but here it
            // runs on a background thread.
            Thread thread = new Thread(delegate() { Run(form); });
            thread.IsBackground = true;
            thread.Start();
        }

        void Run(WWWForm form)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mUrl);
                lock (mLock)
                {
                    mRequest = request;
                }
                if (form != null)
                {
                    request.Method = "POST";
                    request.ContentType = "multipart/form-data; boundary=" + form.mBoundary;
                    byte[] body = form.Body();
                    using (Stream s = request.GetRequestStream())
                    {
                        s.Write(body, 0, body.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream s = response.GetResponseStream())
                {
                    MemoryStream data = new MemoryStream();
                    byte[] buffer = new byte[8192];
                    int n;
                    while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        data.Write(buffer, 0, n);
                        if (response.ContentLength > 0)
                        {
                            mProgress = (float)data.Length / response.ContentLength;
                        }
                    }
                    Finish(data.ToArray(), null);
                }
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                Finish(new byte[0], response != null ? (int)response.StatusCode + " " + response.StatusDescription : e.Message);
            }
            catch (Exception e)
            {
                Finish(new byte[0], e.Message);
            }
        }

        void Finish(byte[] bytes, string error)
        {
            lock (mLock)
            {
                mBytes = bytes;
                mError = error;
                mProgress = 1f;
                mDone = true;
            }
        }

        public string url { get { return mUrl; } }

        /// <summary>
        /// Unity's isDone is public. Here it is internal, so only code in this assembly can poll
        /// it.
        /// </summary>
        internal bool isDone { get { lock (mLock) return mDone; } }

        /// <summary>
        /// Set on a failure, or on a status outside 2xx.
        /// </summary>
        public string error { get { lock (mLock) return mError; } }

        public float progress { get { return mProgress; } }

        public byte[] bytes { get { lock (mLock) return mBytes; } }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public void Dispose()
        {
            lock (mLock)
            {
                if (mRequest != null && !mDone)
                {
                    mRequest.Abort();
                }
            }
        }
    }

    public class WWWForm
    {
        internal readonly string mBoundary = Guid.NewGuid().ToString("N");
        readonly MemoryStream mBody = new MemoryStream();

        public void AddField(string fieldName, string value)
        {
            Part("Content-Disposition: form-data; name=\"" + fieldName + "\"\r\nContent-Type: text/plain; charset=\"utf-8\"", Encoding.UTF8.GetBytes(value));
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            Part("Content-Disposition: form-data; name=\"" + fieldName + "\"; filename=\"file.dat\"\r\nContent-Type: application/octet-stream", contents);
        }

        void Part(string headers, byte[] contents)
        {
            byte[] head = Encoding.UTF8.GetBytes("--" + mBoundary + "\r\n" + headers + "\r\n\r\n");
            mBody.Write(head, 0, head.Length);
            mBody.Write(contents, 0, contents.Length);
            mBody.Write(new byte[] { 13, 10 }, 0, 2);
        }

        internal byte[] Body()
        {
            MemoryStream body = new MemoryStream();
            mBody.WriteTo(body);
            byte[] end = Encoding.UTF8.GetBytes("--" + mBoundary + "--\r\n");
            body.Write(end, 0, end.Length);
            return body.ToArray();
        }
    }
}
