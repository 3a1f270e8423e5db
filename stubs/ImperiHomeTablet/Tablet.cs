// Plain stand-in for an ImperiHome tablet (the Android app's Control API), not the real app.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace ImperiHomeTablet
{
    public class Tablet : IDisposable
    {
        private readonly int m_port;
        private readonly string m_deviceName;
        private readonly Dictionary<string, string> m_cameras;
        private readonly TextWriter m_output;
        private readonly object m_outputLock = new object();
        private HttpListener m_listener;
        private Thread m_thread;

        public Tablet(int port, string deviceName, IDictionary<string, string> cameras, TextWriter output)
        {
            m_port = port;
            m_deviceName = deviceName;
            m_cameras = new Dictionary<string, string>(cameras ?? new Dictionary<string, string>());
            m_output = output ?? TextWriter.Null;
        }

        public void Start()
        {
            if (m_listener != null)
            {
                return;
            }
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", m_port));
            m_listener.Start();
            m_thread = new Thread(Serve);
            m_thread.IsBackground = true;
            m_thread.Start(m_listener);
        }

        public void Stop()
        {
            HttpListener listener = m_listener;
            if (listener == null)
            {
                return;
            }
            m_listener = null;
            listener.Close();
            m_thread.Join(2000);
            m_thread = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Serve(object state)
        {
            HttpListener listener = (HttpListener)state;
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception)
                {
                    try
                    {
                        context.Response.Abort();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string rawQuery = context.Request.Url.Query.TrimStart('?');
            NameValueCollection query = HttpUtility.ParseQueryString(rawQuery);
            string prefix = string.Format("{0}: {1} {2} -> ", m_deviceName, path, rawQuery);

            if (context.Request.HttpMethod != "GET")
            {
                Reply(context, 404, "{\"success\":false}");
                return;
            }

            switch (path)
            {
                // Reports a fixed version code of 1 rather than an installed app's own version.
                case "/api/rest/imperihome/about":
                    Reply(context, 200, JsonSerializer.Serialize(new Dictionary<string, object>
                    {
                        { "device", m_deviceName },
                        { "versionCode", 1 },
                        { "versionName", "stand-in" }
                    }));
                    break;
                case "/api/rest/camera/list":
                    List<Dictionary<string, string>> cameras = new List<Dictionary<string, string>>();
                    foreach (KeyValuePair<string, string> camera in m_cameras)
                    {
                        cameras.Add(new Dictionary<string, string> { { "devid", camera.Key }, { "name", camera.Value } });
                    }
                    Reply(context, 200, JsonSerializer.Serialize(new Dictionary<string, object> { { "cameras", cameras } }));
                    break;
                // Speech, page changes, wake-up and camera view are only written as a line to the
                // output writer and answered with success, where the ImperiHome app acts on them
                // with its screen and speaker.
                case "/api/rest/speech/tts":
                    WriteLine(string.Format("{0}says \"{1}\" at volume {2}", prefix, query["text"], query["vol"]));
                    Reply(context, 200, "{\"success\":true}");
                    break;
                case "/api/rest/dashboard/gotopage":
                    WriteLine(string.Format("{0}shows dashboard page {1}", prefix, query["pageIdx"]));
                    Reply(context, 200, "{\"success\":true}");
                    break;
                case "/api/rest/dashboard/wakeup":
                    WriteLine(prefix + "wakes up the screen");
                    Reply(context, 200, "{\"success\":true}");
                    break;
                case "/api/rest/camera/view":
                    WriteLine(string.Format("{0}shows camera {1}", prefix, query["devid"]));
                    Reply(context, 200, "{\"success\":true}");
                    break;
                default:
                    Reply(context, 404, "{\"success\":false}");
                    break;
            }
        }

        private static void Reply(HttpListenerContext context, int status, string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private void WriteLine(string line)
        {
            lock (m_outputLock)
            {
                m_output.WriteLine(line);
                m_output.Flush();
            }
        }
    }
}
