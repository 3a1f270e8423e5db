using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using HomeSeerAPI;
using HSPI_ImperiHome;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HSPI_ImperiHome.Tests
{
    // Starts the plug-in the way HomeSeer does (its Main) in a folder of its own, against the HomeSeer stand-in
    internal sealed class Plugin : IDisposable
    {
        private static readonly HttpClient s_http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Thread m_main;

        public string Dir { get; }
        public int WebPort { get; }
        public int IssPort { get; }
        public HomeSeerHost HS { get; }
        public ImperiHomeApp App => ImperiHomeApp.GetInstance();
        // The plug-in object HomeSeer was handed, for the calls HomeSeer's event pages make (Action*)
        public HSPI Hspi => (HSPI)typeof(HomeSeerHost).GetField("m_plugin", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(HS);

        public Plugin(string instance = "", string dir = null, string ini = "")
        {
            Dir = dir ?? Directory.CreateTempSubdirectory("imperihome").FullName;
            // The plug-in finds Config/ and Data/ under the current directory, and the tests read
            // files by relative path. It is one per process, which is why tests never run in
            // parallel.
            Directory.SetCurrentDirectory(Dir);
            Directory.CreateDirectory("Config");
            string iniFile = "Config/" + (instance == "" ? "ImperiHome.ini" : "ImperiHome_" + instance + ".ini");
            // Only a fresh folder gets settings.ini. A reused folder keeps the web port it had.
            if (dir == null)
            {
                File.WriteAllText("Config/settings.ini", $"[Settings]\ngWebSvrPort={FreePort()}\ngGlobalTempScaleF=False\n");
            }
            // An existing ini is left as it is, so settings survive a restart in the same folder.
            // The extra ini text lands after the [ISS] section.
            if (!File.Exists(iniFile))
            {
                File.WriteAllText(iniFile, $"[ISS]\nport={FreePort()}\n" + ini);
            }
            // Clears the singleton so this start builds a new app and does not reuse the one from
            // an earlier Plugin in the same process.
            typeof(ImperiHomeApp).GetField("s_objSingletonInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            HomeSeerHost.WatchConsole = false;
            // Main runs on its own thread and returns after HS.Shutdown; Dispose joins it.
            m_main = new Thread(() => Program.Main(new[] { "server=127.0.0.1", "instance=" + instance }));
            m_main.Start();
            // Polls up to 200 × 50 ms = 10 s for a running host, an ISS cache with at least one
            // device, and a listening server. If time runs out the loop just ends, and the lines
            // below run anyway.
            for (int i = 0; i < 200 && (HomeSeerHost.Current == null || !HomeSeerHost.Current.Running || App.ISSCache == null || !App.ISSCache.ISSDevices.Any() || !Serving); i++)
            {
                Thread.Sleep(50);
            }
            HS = HomeSeerHost.Current;
            WebPort = HS.WebPort;
            // Read back from the ini rather than the port written here, because a reused ini may
            // hold another one. 8090 is the fallback if it is missing.
            IssPort = Convert.ToInt32(HS.GetINISetting("ISS", "port", "8090", App.IniFile));
        }

        /// <summary>
        /// A custom server is asked whether it listens. Any other server counts once it exists.
        /// </summary>
        private bool Serving => App.ISSServer is ISSServerCustom server ? server.IsRunning() : App.ISSServer != null;

        /// <summary>
        /// Port 0 lets the OS pick a free port, which is released at once. Another process can take
        /// it before the plug-in binds it.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string Http(string url, HttpMethod method = null, string body = null)
        {
            var request = new HttpRequestMessage(method ?? HttpMethod.Get, url);
            if (body != null)
            {
                request.Content = new StringContent(body, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
            }
            return s_http.Send(request).Content.ReadAsStringAsync().Result;
        }

        // The ImperiHome app's request on the ISS API
        public JObject Iss(string path)
        {
            return JObject.Parse(Http($"http://127.0.0.1:{IssPort}/issapi/{path}"));
        }

        public JObject Device(string id)
        {
            // Null when no device has this id.
            return (JObject)Iss("devices")["devices"].FirstOrDefault(d => (string)d["id"] == id);
        }

        public static string Param(JObject device, string key)
        {
            // Throws if the device has no param with this key.
            return (string)device["params"].First(p => (string)p["key"] == key)["value"];
        }

        public double Value(int dvRef)
        {
            return HS.DeviceValueEx(dvRef);
        }

        // Waits for what the plug-in does after a HomeSeer event, which it handles on its own thread
        public static void Eventually(Func<bool> condition)
        {
            // Up to 100 × 50 ms = 5 s. The final check asserts, so a timeout fails the test.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        // HomeSeer's web front: the config page, and a control's post back
        public string Page(string page = "imperihomeconfig")
        {
            return Http($"http://127.0.0.1:{WebPort}/{page}");
        }

        public JObject Post(string data, string page = "imperihomeconfig")
        {
            return JObject.Parse(Http($"http://127.0.0.1:{WebPort}/{page}", HttpMethod.Post, data));
        }

        public string Ini(string section, string key)
        {
            return HS.GetINISetting(section, key, null, App.IniFile);
        }

        public void Dispose()
        {
            // Shutdown first so Main can return; otherwise Join would block.
            HS.Shutdown();
            m_main.Join();
        }
    }
}
