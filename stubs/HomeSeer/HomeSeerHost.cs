// Plain in-process stand-in for HomeSeer HS3 (the host program), not HomeSeer: the house from a JSON file, INI files in Config/, controls, events, a small web front and the part of the event editor a plug-in action needs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using static HomeSeerAPI.CAPI;
using Newtonsoft.Json;
using Scheduler.Classes;
using Scheduler.PageBuilderAndMenu;

namespace HomeSeerAPI
{
    public class HomeSeerHost : IHSApplication, IAppCallbackAPI
    {
        public const string HOUSE_VARIABLE = "HOMESEER_HOUSE";
        public const string CONFIG_DIR = "Config";

        private static readonly object s_lock = new object();
        private static HomeSeerHost s_current;

        private readonly object m_lock = new object();
        private readonly IPlugInAPI m_plugin;
        private readonly House m_house;
        private readonly HashSet<Enums.HSEvent> m_callbacks = new HashSet<Enums.HSEvent>();
        private readonly Dictionary<string, string> m_pages = new Dictionary<string, string>();
        private HttpListener m_web;
        private int m_lastActionUid;
        private int m_openEvent;

        // Tests run the plug-in without a console to read
        public static bool WatchConsole { get; set; } = true;
        public static HomeSeerHost Current => s_current;

        public bool Running { get; private set; }
        public string SpeakProxyPlugIn { get; private set; }
        public List<WebPageDesc> Links { get; } = new List<WebPageDesc>();
        public List<string> Log { get; } = new List<string>();
        public List<string> Spoken { get; } = new List<string>();

        public static HomeSeerHost For(IPlugInAPI plugin)
        {
            lock (s_lock)
            {
                if (s_current == null || s_current.m_plugin != plugin)
                {
                    s_current = new HomeSeerHost(plugin);
                }
                return s_current;
            }
        }

        private HomeSeerHost(IPlugInAPI plugin)
        {
            m_plugin = plugin;
            string houseFile = Environment.GetEnvironmentVariable(HOUSE_VARIABLE);
            if (string.IsNullOrEmpty(houseFile))
            {
                houseFile = Path.Combine(AppContext.BaseDirectory, "house.json");
            }
            m_house = JsonConvert.DeserializeObject<House>(File.ReadAllText(houseFile));
            foreach (var ev in m_house.Events)
            {
                ev.Uids.AddRange(ev.Actions.Select(a => ++m_lastActionUid));
            }
            if (GetINISetting("Settings", "gWebSvrPort", "", "settings.ini") == "")
            {
                SaveINISetting("Settings", "gWebSvrPort", "8000", "settings.ini");
            }
        }

        private class House
        {
            [JsonProperty("devices")]
            public List<DeviceClass> Devices = new List<DeviceClass>();
            [JsonProperty("eventGroups")]
            public List<strEventGroupData> EventGroups = new List<strEventGroupData>();
            [JsonProperty("events")]
            public List<HouseEvent> Events = new List<HouseEvent>();
            [JsonProperty("variables")]
            public Dictionary<string, string> Variables = new Dictionary<string, string>();
        }

        private class HouseEvent
        {
            [JsonProperty("ref")]
            public int Ref;
            [JsonProperty("name")]
            public string Name;
            [JsonProperty("group")]
            public int Group;
            [JsonProperty("lastTriggered")]
            public DateTime LastTriggered;
            // each action is the data a plug-in action saved (its ActionProcessPostUI DataOut)
            [JsonProperty("actions")]
            public List<string> Actions = new List<string>();
            // the UID HomeSeer gives each of those actions
            [JsonIgnore]
            public List<int> Uids = new List<int>();

            public strEventData Data => new strEventData { Event_Ref = Ref, Event_Name = Name, GroupID = Group, Last_Triggered = LastTriggered };
        }

        #region INI files

        private static string IniPath(string fileName) => Path.Combine(CONFIG_DIR, fileName);

        private static List<KeyValuePair<string, List<string[]>>> ReadIni(string fileName)
        {
            var sections = new List<KeyValuePair<string, List<string[]>>>();
            if (!File.Exists(IniPath(fileName)))
            {
                return sections;
            }
            List<string[]> entries = null;
            foreach (string raw in File.ReadAllLines(IniPath(fileName)))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    entries = new List<string[]>();
                    sections.Add(new KeyValuePair<string, List<string[]>>(line.Substring(1, line.Length - 2), entries));
                }
                else if (entries != null && line.IndexOf('=') > 0)
                {
                    entries.Add(new[] { line.Substring(0, line.IndexOf('=')), line.Substring(line.IndexOf('=') + 1) });
                }
            }
            return sections;
        }

        private static List<string[]> Section(List<KeyValuePair<string, List<string[]>>> ini, string section)
        {
            return ini.FirstOrDefault(s => string.Equals(s.Key, section, StringComparison.OrdinalIgnoreCase)).Value;
        }

        public string GetINISetting(string section, string key, string defaultValue, string fileName)
        {
            lock (m_lock)
            {
                var entry = Section(ReadIni(fileName), section)?.FirstOrDefault(e => string.Equals(e[0], key, StringComparison.OrdinalIgnoreCase));
                return entry != null ? entry[1] : defaultValue;
            }
        }

        public void SaveINISetting(string section, string key, string value, string fileName)
        {
            lock (m_lock)
            {
                var ini = ReadIni(fileName);
                var entries = Section(ini, section);
                if (entries == null)
                {
                    entries = new List<string[]>();
                    ini.Add(new KeyValuePair<string, List<string[]>>(section, entries));
                }
                entries.RemoveAll(e => string.Equals(e[0], key, StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty(value))
                {
                    entries.Add(new[] { key, value });
                }
                var text = new StringBuilder();
                foreach (var s in ini)
                {
                    text.AppendLine("[" + s.Key + "]");
                    foreach (var e in s.Value)
                    {
                        text.AppendLine(e[0] + "=" + e[1]);
                    }
                }
                Directory.CreateDirectory(CONFIG_DIR);
                File.WriteAllText(IniPath(fileName), text.ToString());
            }
        }

        public string GetINISection(string section, string fileName)
        {
            lock (m_lock)
            {
                var entries = Section(ReadIni(fileName), section);
                return entries == null ? "" : string.Join("\0", entries.Select(e => e[0] + "=" + e[1]));
            }
        }

        #endregion

        #region Devices and controls

        private DeviceClass Device(int dvRef)
        {
            lock (m_lock)
            {
                return m_house.Devices.Find(d => d.m_ref == dvRef);
            }
        }

        public object GetDeviceByRef(int dvRef) => Device(dvRef);

        public object GetDeviceEnumerator()
        {
            lock (m_lock)
            {
                return new clsDeviceEnumeration(m_house.Devices);
            }
        }

        public int NewDeviceRef(string name)
        {
            var dev = new DeviceClass();
            lock (m_lock)
            {
                dev.m_ref = m_house.Devices.Max(d => d.m_ref) + 1;
                dev.m_name = name;
                m_house.Devices.Add(dev);
            }
            RaiseConfigChange(dev.m_ref, 1, "Device added");
            return dev.m_ref;
        }

        /// <summary>
        /// Empty here, so added, renamed or deleted devices and edited events stay in memory only
        /// and house.json is never rewritten; HomeSeer writes its device and event configuration to
        /// disk on this call.
        /// </summary>
        public void SaveEventsDevices()
        {
        }

        public bool DeleteDevice(int dvRef)
        {
            lock (m_lock)
            {
                if (m_house.Devices.RemoveAll(d => d.m_ref == dvRef) == 0)
                {
                    return false;
                }
            }
            RaiseConfigChange(dvRef, 2, "Device deleted");
            return true;
        }

        public void RenameDevice(int dvRef, string name)
        {
            Device(dvRef).m_name = name;
            RaiseConfigChange(dvRef, 3, "Name changed");
        }

        public double DeviceValueEx(int dvRef) => Device(dvRef).m_value;

        public CAPIControl[] CAPIGetControl(int dvRef) => CAPIGetControlEx(dvRef, true);

        public CAPIControl[] CAPIGetControlEx(int dvRef, bool singleRangeEntry)
        {
            var controls = new List<CAPIControl>();
            var dev = Device(dvRef);
            if (dev == null)
            {
                return controls.ToArray();
            }
            foreach (var control in dev.m_controls)
            {
                if (control.Range == null || singleRangeEntry)
                {
                    controls.Add(control.Copy(dvRef));
                    continue;
                }
                for (double value = control.Range.RangeStart; value <= control.Range.RangeEnd; value++)
                {
                    var single = control.Copy(dvRef);
                    single.Range = null;
                    single.ControlValue = value;
                    single.Label = value.ToString(CultureInfo.InvariantCulture);
                    controls.Add(single);
                }
            }
            return controls.ToArray();
        }

        public CAPIControl CAPIGetSingleControl(int dvRef, bool singleRangeEntry, string label, bool exactCase, bool contains)
        {
            var comparison = exactCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return Array.Find(CAPIGetControlEx(dvRef, singleRangeEntry),
                c => contains ? c.Label.IndexOf(label, comparison) >= 0 : string.Equals(c.Label, label, comparison));
        }

        public CAPIControl CAPIGetSingleControlByUse(int dvRef, ePairControlUse use)
        {
            return Array.Find(CAPIGetControlEx(dvRef, true), c => c.ControlUse == use);
        }

        /// <summary>
        /// The stub stores the value (or, for a colour picker, the string) on the device itself and
        /// reports All_Success for any existing device; HomeSeer passes the control to the plug-in
        /// or interface that owns the device.
        /// </summary>
        public CAPIControlResponse CAPIControlHandler(CAPIControl control)
        {
            if (Device(control.Ref) == null)
            {
                return CAPIControlResponse.All_Failed;
            }
            if (control.ControlType == Enums.CAPIControlType.Color_Picker)
            {
                SetDeviceString(control.Ref, control.ControlString);
            }
            else
            {
                SetDeviceValue(control.Ref, control.ControlValue);
            }
            return CAPIControlResponse.All_Success;
        }

        public ICAPIStatus CAPIGetStatus(int dvRef)
        {
            var dev = Device(dvRef);
            var control = Array.Find(CAPIGetControlEx(dvRef, true), c => c.Range == null && c.ControlValue == dev.m_value);
            return new CAPIStatus { Status = control != null ? control.Label : dev.m_value.ToString(CultureInfo.InvariantCulture) };
        }

        /// <summary>
        /// Status pairs are derived from the controls here, with a range's start in Value, whereas
        /// HomeSeer keeps status pairs stored on the device and builds controls from them.
        /// </summary>
        public VSVGPairs.VSPair[] DeviceVSP_GetAllStatus(int dvRef)
        {
            return CAPIGetControlEx(dvRef, true).Select(c => new VSVGPairs.VSPair
            {
                PairType = c.Range == null ? VSVGPairs.VSVGPairType.SingleValue : VSVGPairs.VSVGPairType.Range,
                Value = c.Range == null ? c.ControlValue : c.Range.RangeStart,
                Status = c.Label
            }).ToArray();
        }

        // A device changes its value as HomeSeer does when it is controlled or its hardware reports
        public void SetDeviceValue(int dvRef, double value)
        {
            var dev = Device(dvRef);
            double old = dev.m_value;
            dev.m_value = value;
            dev.m_lastChange = DateTime.Now;
            Raise(Enums.HSEvent.VALUE_CHANGE, new object[] { Enums.HSEvent.VALUE_CHANGE, "", value, old, dvRef });
        }

        public void SetDeviceString(int dvRef, string text)
        {
            var dev = Device(dvRef);
            dev.m_string = text;
            dev.m_lastChange = DateTime.Now;
            Raise(Enums.HSEvent.STRING_CHANGE, new object[] { Enums.HSEvent.STRING_CHANGE, "", text, dvRef });
        }

        private void RaiseConfigChange(int dvRef, int change, string description)
        {
            Raise(Enums.HSEvent.CONFIG_CHANGE, new object[] { Enums.HSEvent.CONFIG_CHANGE, ConfigChangeType.DeviceChange, "", dvRef, change, description });
        }

        private void Raise(Enums.HSEvent eventType, object[] parms)
        {
            bool registered;
            lock (m_lock)
            {
                registered = m_callbacks.Contains(eventType);
            }
            if (registered)
            {
                m_plugin.HSEvent(eventType, parms);
            }
        }

        #endregion

        #region Events, variables, speech and log

        public strEventData[] Event_Info_All()
        {
            lock (m_lock)
            {
                return m_house.Events.Select(e => e.Data).ToArray();
            }
        }

        public strEventData[] Event_Info_Group(int groupId)
        {
            return Event_Info_All().Where(e => e.GroupID == groupId).ToArray();
        }

        public strEventGroupData[] Event_Group_Info_All()
        {
            lock (m_lock)
            {
                return m_house.EventGroups.ToArray();
            }
        }

        public bool TriggerEventByRef(int evRef)
        {
            HouseEvent ev;
            lock (m_lock)
            {
                ev = m_house.Events.Find(e => e.Ref == evRef);
                if (ev == null)
                {
                    return false;
                }
                ev.LastTriggered = DateTime.Now;
            }
            WriteLog("Event", "Running event " + ev.Name);
            for (int i = 0; i < ev.Actions.Count; i++)
            {
                m_plugin.HandleAction(ActionInfo(ev, i));
            }
            return true;
        }

        /// <summary>
        /// Only the literal keys of the house file's variables are replaced; HomeSeer's own
        /// replacement variables, such as device values or the date and time, are not expanded.
        /// </summary>
        public string ReplaceVariables(string text)
        {
            foreach (var variable in m_house.Variables)
            {
                text = text.Replace(variable.Key, variable.Value);
            }
            return text;
        }

        public void SpeakProxy(int device, string text, bool wait, string host)
        {
            lock (m_lock)
            {
                Spoken.Add(string.IsNullOrEmpty(host) ? text : host + ": " + text);
            }
            Console.WriteLine("HomeSeer speaks{0}: {1}", string.IsNullOrEmpty(host) ? "" : " on " + host, text);
        }

        // What HomeSeer does when something speaks: the registered speak proxy gets it, else HomeSeer's speakers
        public void Speak(string text, string host)
        {
            if (SpeakProxyPlugIn != null)
            {
                m_plugin.SpeakIn(0, text, false, host);
            }
            else
            {
                SpeakProxy(0, text, false, host);
            }
        }

        public void WriteLog(string type, string message)
        {
            lock (m_lock)
            {
                Log.Add(type + ": " + message);
            }
            Console.WriteLine("{0:HH:mm:ss} {1}: {2}", DateTime.Now, type, message);
        }

        #endregion

        #region Event editor

        private static IPlugInAPI.strTrigActInfo ActionInfo(HouseEvent ev, int i)
        {
            return new IPlugInAPI.strTrigActInfo { UID = ev.Uids[i], evRef = ev.Ref, DataIn = ev.Actions[i] == null ? null : Encoding.UTF8.GetBytes(ev.Actions[i]) };
        }

        // An action shows what it does once it is configured, else (or while it is edited) its controls
        private string ActionBlock(HouseEvent ev, int i, bool editing)
        {
            var info = ActionInfo(ev, i);
            bool configured = m_plugin.ActionConfigured(info);
            if (configured && !editing)
            {
                return m_plugin.ActionFormatUI(info) + $" <a href='/Events?ref={ev.Ref}&edit={ev.Uids[i]}'>Edit</a>";
            }
            return (configured ? "" : "<i>Not configured</i><br>") + m_plugin.ActionBuildUI("", info);
        }

        // GET /Events lists the events; ?ref=N opens one (kept open for the action posts), &add=1 adds an action of
        // the plug-in, &remove=UID removes one, &edit=UID shows its controls again
        private string EventsPage(NameValueCollection query, HttpListenerResponse response)
        {
            HouseEvent ev;
            lock (m_lock)
            {
                ev = m_house.Events.Find(e => e.Ref.ToString() == query["ref"]);
            }
            if (ev != null && (query["add"] != null || query["remove"] != null))
            {
                int i = ev.Uids.FindIndex(uid => uid.ToString() == query["remove"]);
                if (query["add"] != null)
                {
                    ev.Actions.Add(null);
                    ev.Uids.Add(Interlocked.Increment(ref m_lastActionUid));
                }
                else if (i >= 0)
                {
                    ev.Actions.RemoveAt(i);
                    ev.Uids.RemoveAt(i);
                }
                response.Redirect("/Events?ref=" + ev.Ref);
                return "";
            }
            var body = new StringBuilder();
            foreach (var group in Event_Group_Info_All())
            {
                body.Append($"<h3>{WebUtility.HtmlEncode(group.GroupName)}</h3>");
                foreach (var e in Event_Info_Group(group.GroupID))
                {
                    body.Append($"<p><a href='/Events?ref={e.Event_Ref}'>{WebUtility.HtmlEncode(e.Event_Name)}</a></p>");
                }
            }
            if (ev != null)
            {
                m_openEvent = ev.Ref;
                body.Append($"<h3>Event: {WebUtility.HtmlEncode(ev.Name)}</h3>");
                for (int i = 0; i < ev.Actions.Count; i++)
                {
                    body.Append($"<fieldset><legend>{WebUtility.HtmlEncode(m_plugin.get_ActionName(1))} <a href='/Events?ref={ev.Ref}&remove={ev.Uids[i]}'>Remove</a></legend>")
                        .Append($"<div id='action_{ev.Uids[i]}'>{ActionBlock(ev, i, query["edit"] == ev.Uids[i].ToString())}</div></fieldset>");
                }
                body.Append($"<p><a href='/Events?ref={ev.Ref}&add=1'>Add {WebUtility.HtmlEncode(m_plugin.get_ActionName(1))}</a></p>");
            }
            var page = new clsPageBuilder("Events");
            page.AddHeader(GetPageHeader("Events", "Events", "", "", false, false));
            page.AddBody(body.ToString());
            page.AddFooter(GetPageFooter());
            return page.BuildPage();
        }

        // A control of an action posts "name=value" to Events: the action of the open event whose controls carry
        // that name (it ends with the action's UID) gets its saved fields with that one changed
        private string EventsPost(string data)
        {
            var page = new clsPageBuilder("Events");
            var posted = HttpUtility.ParseQueryString(data);
            string name = posted.AllKeys.FirstOrDefault() ?? "";
            HouseEvent ev;
            lock (m_lock)
            {
                ev = m_house.Events.Find(e => e.Ref == m_openEvent);
            }
            int i = ev == null ? -1 : Enumerable.Range(0, ev.Uids.Count).Where(k => name.EndsWith(ev.Uids[k].ToString()))
                .OrderByDescending(k => ev.Uids[k].ToString().Length).DefaultIfEmpty(-1).First();
            if (i >= 0)
            {
                var fields = HttpUtility.ParseQueryString(ev.Actions[i] ?? "");
                fields[name] = posted[name];
                ev.Actions[i] = Encoding.UTF8.GetString(m_plugin.ActionProcessPostUI(fields, ActionInfo(ev, i)).DataOut);
                page.divToUpdate.Add("action_" + ev.Uids[i], ActionBlock(ev, i, true));
            }
            return page.postBackProc("Events", data, "admin", 2);
        }

        #endregion

        #region Plug-in registration

        public void Connect(string plugInName, string instance)
        {
            string error = m_plugin.InitIO("");
            if (!string.IsNullOrEmpty(error))
            {
                WriteLog("Error", plugInName + " failed to start: " + error);
                return;
            }
            StartWeb();
            Running = true;
            if (WatchConsole)
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    new Thread(Shutdown).Start();
                };
                var reader = new Thread(ReadConsole);
                reader.IsBackground = true;
                reader.Start();
            }
        }

        public void Shutdown()
        {
            lock (s_lock)
            {
                if (!Running)
                {
                    return;
                }
                m_plugin.ShutdownIO();
                m_web?.Close();
                Running = false;
            }
        }

        /// <summary>
        /// Only the event type is stored: the plug-in name and instance are ignored, and callbacks
        /// always go to the one plug-in this host was made for.
        /// </summary>
        public void RegisterEventCB(Enums.HSEvent eventType, string plugInName, string instance)
        {
            lock (m_lock)
            {
                m_callbacks.Add(eventType);
            }
        }

        /// <summary>
        /// plugInName is ignored; every registered page is answered by the one plug-in this host
        /// serves.
        /// </summary>
        public void RegisterPage(string pageName, string plugInName, string instance)
        {
            lock (m_lock)
            {
                m_pages[string.IsNullOrEmpty(instance) ? pageName : pageName + ":" + instance] = pageName;
            }
        }

        /// <summary>
        /// Normal, config and help links all land in the one Links list shown on the start page,
        /// while HomeSeer shows config and help links in their own menus.
        /// </summary>
        public void RegisterLink(WebPageDesc link) => Links.Add(link);
        public void RegisterConfigLink(WebPageDesc link) => Links.Add(link);
        public void RegisterHelpLink(WebPageDesc link) => Links.Add(link);
        public void RegisterProxySpeakPlug(string plugInName, string instance) => SpeakProxyPlugIn = plugInName;
        public void UnRegisterProxySpeakPlug(string plugInName, string instance) => SpeakProxyPlugIn = null;

        #endregion

        #region Web front

        /// <summary>
        /// Every argument but title is ignored: no extra meta, no onload script, and the link line
        /// is shown even with hideLinks or noHeader set, unlike HomeSeer.
        /// </summary>
        public string GetPageHeader(string pageName, string title, string extraMeta, string onBodyLoad, bool hideLinks, bool noHeader)
        {
            return $"<!DOCTYPE html><html><head><meta charset='utf-8'><title>{WebUtility.HtmlEncode(title)}</title></head><body><p><a href='/'>HomeSeer (stand-in)</a></p><h2>{WebUtility.HtmlEncode(title)}</h2>";
        }

        public string GetPageFooter() => "</body></html>";

        public int WebPort => Convert.ToInt32(GetINISetting("Settings", "gWebSvrPort", "8000", "settings.ini"));

        private void StartWeb()
        {
            m_web = new HttpListener();
            // Listens only on the loopback addresses, whereas HomeSeer's web server can be reached
            // from the network.
            m_web.Prefixes.Add($"http://127.0.0.1:{WebPort}/");
            m_web.Prefixes.Add($"http://localhost:{WebPort}/");
            try
            {
                m_web.Start();
            }
            catch (HttpListenerException ex)
            {
                WriteLog("Error", $"Web server cannot start on port {WebPort}: {ex.Message}");
                return;
            }
            WriteLog("Info", $"Web server at http://127.0.0.1:{WebPort}/");
            var listener = m_web;
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Serve(context));
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(HttpListenerContext context)
        {
            string answer;
            string path = context.Request.Url.AbsolutePath.TrimStart('/');
            string first = path.Split('/')[0];
            string pageName;
            lock (m_lock)
            {
                m_pages.TryGetValue(first, out pageName);
            }
            if (path == "")
            {
                answer = GetPageHeader("", "HomeSeer (stand-in)", "", "", false, false)
                    + string.Concat(Links.Select(l => l.link.StartsWith("http") ? l.link : "/" + l.link + (string.IsNullOrEmpty(l.plugInInstance) ? "" : ":" + l.plugInInstance))
                        .Distinct().Append("/Events").Select(link => $"<p><a href='{link}'>{WebUtility.HtmlEncode(link)}</a></p>"))
                    + GetPageFooter();
            }
            else if (first == "Events")
            {
                answer = context.Request.HttpMethod == "POST" ? EventsPost(new StreamReader(context.Request.InputStream).ReadToEnd())
                    : EventsPage(context.Request.QueryString, context.Response);
            }
            else if (pageName == null)
            {
                context.Response.StatusCode = 404;
                answer = "Not found";
            }
            else if (context.Request.HttpMethod == "POST")
            {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                answer = m_plugin.PostBackProc(pageName + path.Substring(first.Length), body, "admin", 2);
            }
            else
            {
                answer = m_plugin.GetPagePlugin(pageName + path.Substring(first.Length), "admin", 2, context.Request.Url.Query.TrimStart('?'));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
            context.Response.ContentType = answer != null && answer.StartsWith("{") ? "application/json" : "text/html; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        #endregion

        #region Console

        private void ReadConsole()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 3);
                try
                {
                    switch (words[0])
                    {
                    case "set":
                        SetDeviceValue(Convert.ToInt32(words[1]), Convert.ToDouble(words[2], CultureInfo.InvariantCulture));
                        break;
                    case "string":
                        SetDeviceString(Convert.ToInt32(words[1]), words[2]);
                        break;
                    case "rename":
                        RenameDevice(Convert.ToInt32(words[1]), words[2]);
                        break;
                    case "delete":
                        DeleteDevice(Convert.ToInt32(words[1]));
                        break;
                    case "run":
                        TriggerEventByRef(Convert.ToInt32(words[1]));
                        break;
                    case "speak":
                        Speak(words[2], words[1] == "*" ? "" : words[1]);
                        break;
                    case "":
                        break;
                    default:
                        Console.WriteLine("Commands: set REF VALUE | string REF TEXT | rename REF NAME | delete REF | run EVENTREF | speak HOST|* TEXT");
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0}: {1}", line, ex.Message);
                }
            }
            new Thread(Shutdown).Start();
        }

        #endregion
    }
}
