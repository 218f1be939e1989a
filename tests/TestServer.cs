/*
 * Runs a loopback HTTP server on a background thread for one test. The constructor picks a free
 * port and starts the listener and the Serve loop. Tests fill Files and Fail, which Serve reads
 * under a lock on the instance, and afterwards read Requests, Posts and Count. Dispose stops the
 * listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// An update server on 127.0.0.1 for one test: it serves Files by path, answers a path in Fail
/// with 500 while its count lasts, and keeps what was asked and posted.
/// </summary>
class TestServer : IDisposable
{
    public readonly string Url;
    public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    /// <summary>
    /// Per path, how many more requests get a 500 before Files is served; Serve decrements it on
    /// each request.
    /// </summary>
    public readonly Dictionary<string, int> Fail = new Dictionary<string, int>();
    public readonly List<string> Requests = new List<string>();
    public readonly List<byte[]> Posts = new List<byte[]>();
    readonly HttpListener mListener = new HttpListener();

    public TestServer()
    {
        // Port 0 lets the OS choose a free port, and the probe is stopped so HttpListener can bind
        // that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port;
        mListener.Prefixes.Add(Url + "/");
        mListener.Start();
        Thread thread = new Thread(Serve);
        // A background thread does not keep the test process alive if Dispose is never reached.
        thread.IsBackground = true;
        thread.Start();
    }

    public void Put(string path, string text)
    {
        Files[path] = Encoding.UTF8.GetBytes(text);
    }

    void Serve()
    {
        while (mListener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = mListener.GetContext();
            }
            catch (Exception)
            {
                // GetContext throws once Dispose stops the listener, and returning ends the
                // thread.
                return;
            }
            string path = context.Request.Url.AbsolutePath;
            byte[] body;
            int failures;
            lock (this)
            {
                Requests.Add(path);
                if (context.Request.HttpMethod == "POST")
                {
                    MemoryStream posted = new MemoryStream();
                    context.Request.InputStream.CopyTo(posted);
                    Posts.Add(posted.ToArray());
                }
                Files.TryGetValue(path, out body);
                if (Fail.TryGetValue(path, out failures) && failures > 0)
                {
                    Fail[path] = failures - 1;
                    body = null;
                }
            }
            // failures holds the count from before the decrement. With Fail[path] = 2, the first
            // two requests get 500 and the third gets 200 with the file; a POST to an unknown path
            // gets 200, and any other miss gets 404.
            context.Response.StatusCode = body != null ? 200 : failures > 0 ? 500 : context.Request.HttpMethod == "POST" ? 200 : 404;
            body = body ?? new byte[0];
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    public int Count(string path)
    {
        lock (this)
        {
            return Requests.FindAll(delegate(string p) { return p == path; }).Count;
        }
    }

    public void Dispose()
    {
        mListener.Stop();
        mListener.Close();
    }
}
