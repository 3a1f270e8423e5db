/*
 * Builds the plugin's configuration web page and applies every change that page posts back.
 * GetPagePlugin renders a jQuery tab strip on a full page load. Each Build*Tab method returns HTML
 * only when its tab is the active one, so only one tab's content is generated per request.
 * postBackProc splits each posted key, writes the new value through the shared app singleton, the
 * Logger or the server object, and queues rebuilt tab HTML so the browser swaps in only those
 * divs. Two fields carry state between requests: m_activeTab picks the tab to render and m_editId
 * picks the one row shown with editable widgets.
 */
#region Import

using HomeSeerAPI;
using Scheduler.PageBuilderAndMenu;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Scheduler;
using Scheduler.Classes;

#endregion

namespace HSPI_ImperiHome
{
    /// <summary>
    /// Fields set in one call (active tab, row in edit mode, the dialog textboxes) are read by
    /// later calls on the same instance, so GetPagePlugin and postBackProc share state through
    /// them. Widget ids follow a 'prefix_id_attribute' scheme that postBackProc splits back apart.
    /// Renaming an id in a builder needs the same change in the dispatcher, or the postback for
    /// that widget matches no branch and is silently ignored.
    /// </summary>
    public class WebConfig : clsPageBuilder
    {
        /// <summary>
        /// Shared application object obtained once from GetInstance. Every tab reads its device
        /// lists and settings from it and every postback writes through its setters, so the page
        /// keeps no copy of the configuration and a rebuild always shows the current stored values.
        /// </summary>
        private ImperiHomeApp m_objApp = ImperiHomeApp.GetInstance();

        /// <summary>
        /// Hidden textbox whose dialog asks for a new camera's name. It is assigned only inside
        /// BuildCamerasTab, and the 'addcamera' postback reads its id to open the dialog, so that
        /// postback depends on the Cameras tab having been built on this instance first; otherwise
        /// the field is still null and the exception is caught and logged.
        /// </summary>
        private clsJQuery.jqTextBox m_newCameraTB;
        /// <summary>
        /// Same pattern as the camera textbox, but its dialog asks for the IP of a new Control API
        /// device. It is assigned only by BuildControlAPITab and read by the 'addcontrolapidevice'
        /// postback, and the value typed into it arrives as 'newcontrolapidevice'.
        /// </summary>
        private clsJQuery.jqTextBox m_newControlAPIDeviceTB;

        /// <summary>
        /// Id of the single row currently in edit mode, or -1 for none. Every row builder compares
        /// its item's Id with it to choose drop lists and textboxes over plain text. It is set to
        /// -1 on page load and on every tab switch, set to the new item's id by the add buttons,
        /// and toggled by each row's Edit button, so leaving a tab always closes the open editor.
        /// </summary>
        private int m_editId = -1;

        /// <summary>
        /// Device reference and name pairs ordered by name, feeding every '(Select A Device)' drop
        /// list. OrderBy is deferred, so each enumeration re-sorts the collection that AllDevices
        /// returned when GetPagePlugin last ran. It is null until GetPagePlugin has run at least
        /// once, and only edit-mode rows enumerate it.
        /// </summary>
        private IOrderedEnumerable<KeyValuePair<int, string>> m_sortedDeviceList;
        /// <summary>
        /// Div id of the tab whose content is generated. Each tab builder except BuildEventGroup
        /// and BuildAutoGenDevicesTab returns an empty string when this doesn't match its own id,
        /// which is what keeps a request from building all thirteen tabs.
        /// </summary>
        private string m_activeTab;

        /// <summary>
        /// Div ids of the thirteen tabs. They serve as the tab's DIVID, as the key under which its
        /// rebuilt HTML is queued in divToUpdate, and as the values m_activeTab is compared with
        /// after a tab click sets it from the posted 'tabs' value, so all three uses must stay
        /// equal for content to appear.
        /// </summary>
        private const string TAB_SETTINGS = "settings";
        private const string TAB_SECURITY = "security";
        private const string TAB_SENSORS = "sensors";
        private const string TAB_MULTISWITCHS = "multiswitchs";
        private const string TAB_RGBLIGHTS = "rgblights";
        private const string TAB_SHUTTERS = "shutters";
        private const string TAB_CAMERAS = "cameras";
        private const string TAB_EVENTS = "events";
        private const string TAB_ON_OFF_DEVICES = "onoffdevices";
        private const string TAB_DIMMERS = "dimmers";
        private const string TAB_DOOR_LOCKS = "doorlocks";
        private const string TAB_THERMOSTATS = "thermostats";
        private const string TAB_CONTROL_API = "controlapi";

        #region Constructor

        /// <summary>
        /// Only forwards the page name to clsPageBuilder; the other fields get their values from
        /// their initialisers or from GetPagePlugin, which must run before any postback relies on
        /// m_sortedDeviceList.
        /// </summary>
        public WebConfig(string pageName) : base(pageName)
        {

        }

        #endregion

        /// <summary>
        /// Full page render. It refreshes the sorted device list, clears edit mode and sets the
        /// active tab to Settings before any tab is built, so only the Settings tab receives
        /// content and the other twelve start as empty divs until a tab click posts back. Any
        /// exception is logged, its stack trace at debug level, and the whole page becomes the
        /// literal text 'Error'.
        /// </summary>
        public string GetPagePlugin(string pageName, string user, int userRights, string queryString)
        {
            try
            {
                IHSApplication hs = m_objApp.HS;

                var sb = new StringBuilder();
                // Taken fresh on each full load so device drop lists built by later postbacks sort
                // the device collection current at this point.
                m_sortedDeviceList = m_objApp.AllDevices.OrderBy(key => key.Value);
                m_editId = -1;

                // The builder is reset first, then header, body and footer are added in page order
                // before BuildPage joins them into the returned HTML.
                reset();
                //Use the helper class to update the admin settings header navigation.
                AddHeader(hs.GetPageHeader(pageName, "ImperiHome Plugin", "", "", false, true));

                sb.AppendLine("<table class='full_width_table' cellspacing='0' width='100%' >");
                sb.AppendLine("<tr><td  colspan='1' >");
                // The control's id is 'tabs'; with postOnTabClick set, a click posts back under
                // that key, and the first branch of postBackProc handles it by switching
                // m_activeTab and refilling every tab div.
                var ptabs = new clsJQuery.jqTabs("tabs", pageName);
                ptabs.postOnTabClick = true;
                ptabs.defaultTab = TAB_SETTINGS;
                // Must be set before the Build calls below, since each of them checks it; with the
                // default tab here, only BuildSettingsTab returns content on a full load.
                m_activeTab = ptabs.defaultTab;

                // Each block adds one tab with title, content and div id; the order of these
                // blocks is the left-to-right order of the tabs. Content here comes from the Build
                // methods, which return empty strings for every tab but Settings on this path.
                var clsSettings = new clsJQuery.Tab();
                clsSettings.tabTitle = "Settings";
                clsSettings.tabContent = BuildSettingsTab();
                clsSettings.tabDIVID = TAB_SETTINGS;
                ptabs.tabs.Add(clsSettings);

                var clsSecurity = new clsJQuery.Tab();
                clsSecurity.tabTitle = "Security Devices";
                clsSecurity.tabContent = BuildSecurityTab();
                clsSecurity.tabDIVID = TAB_SECURITY;
                ptabs.tabs.Add(clsSecurity);

                var clsSensors = new clsJQuery.Tab();
                clsSensors.tabTitle = "Sensors";
                clsSensors.tabContent = BuildSensorsTab();
                clsSensors.tabDIVID = TAB_SENSORS;
                ptabs.tabs.Add(clsSensors);

                var clsMultiSwitchs = new clsJQuery.Tab();
                clsMultiSwitchs.tabTitle = "Multi Switchs";
                clsMultiSwitchs.tabContent = BuildMultiSwitchsTab();
                clsMultiSwitchs.tabDIVID = TAB_MULTISWITCHS;
                ptabs.tabs.Add(clsMultiSwitchs);

                var clsRGBLights = new clsJQuery.Tab();
                clsRGBLights.tabTitle = "RGB Lights";
                clsRGBLights.tabContent = BuildRGBLightsTab();
                clsRGBLights.tabDIVID = TAB_RGBLIGHTS;
                ptabs.tabs.Add(clsRGBLights);

                var clsShutters = new clsJQuery.Tab();
                clsShutters.tabTitle = "Shutters";
                clsShutters.tabContent = BuildShuttersTab();
                clsShutters.tabDIVID = TAB_SHUTTERS;
                ptabs.tabs.Add(clsShutters);

                var clsCameras = new clsJQuery.Tab();
                clsCameras.tabTitle = "Cameras";
                clsCameras.tabContent = BuildCamerasTab();
                clsCameras.tabDIVID = TAB_CAMERAS;
                ptabs.tabs.Add(clsCameras);

                var clsEvents = new clsJQuery.Tab();
                clsEvents.tabTitle = "Events";
                clsEvents.tabContent = BuildEventsTab();
                clsEvents.tabDIVID = TAB_EVENTS;
                ptabs.tabs.Add(clsEvents);

                var clsOnOffDevices = new clsJQuery.Tab();
                clsOnOffDevices.tabTitle = "On/Off Devices";
                clsOnOffDevices.tabContent = BuildOnOffDevicesTab();
                clsOnOffDevices.tabDIVID = TAB_ON_OFF_DEVICES;
                ptabs.tabs.Add(clsOnOffDevices);

                var clsDimmers = new clsJQuery.Tab();
                clsDimmers.tabTitle = "Dimmers";
                clsDimmers.tabContent = BuildDimmersTab();
                clsDimmers.tabDIVID = TAB_DIMMERS;
                ptabs.tabs.Add(clsDimmers);

                var clsDoorLocks = new clsJQuery.Tab();
                clsDoorLocks.tabTitle = "Door Locks";
                clsDoorLocks.tabContent = BuildDoorLocksTab();
                clsDoorLocks.tabDIVID = TAB_DOOR_LOCKS;
                ptabs.tabs.Add(clsDoorLocks);

                var clsThermostats = new clsJQuery.Tab();
                clsThermostats.tabTitle = "Thermostats";
                clsThermostats.tabContent = BuildThermostatsTab();
                clsThermostats.tabDIVID = TAB_THERMOSTATS;
                ptabs.tabs.Add(clsThermostats);

                var clsControlAPI = new clsJQuery.Tab();
                clsControlAPI.tabTitle = "Control API";
                clsControlAPI.tabContent = BuildControlAPITab();
                clsControlAPI.tabDIVID = TAB_CONTROL_API;
                ptabs.tabs.Add(clsControlAPI);

                // Build emits the whole tab strip including the empty divs, which later postbacks
                // fill through divToUpdate using the same div ids.
                sb.Append(ptabs.Build());
                sb.AppendLine("</td></tr></table>");
                AddBody(sb.ToString());
                AddFooter(hs.GetPageFooter());
                // The HomeSeer footer is added explicitly above and the builder's own default
                // footer is switched off.
                suppressDefaultFooter = true;
                return BuildPage();
            }
            catch (Exception ex)
            {
                // The message goes to the error log and the stack trace only to the debug log, so
                // the trace is visible only at a debug log level.
                Logger.LogError(ex.Message);
                Logger.LogDebug(ex.StackTrace);
                return "Error";
            }
        }

        /// <summary>
        /// Renders server settings, cache rebuild, device and event defaults, and log settings. The
        /// server section has two shapes: with the custom HTTP server it shows editable ports,
        /// credentials and a start/stop button; otherwise it derives the API URLs from HomeSeer's
        /// own web server settings. Several Settings postbacks rebuild this tab so changes that add
        /// or remove rows, such as switching server type or log-to-file, show at once.
        /// </summary>
        private string BuildSettingsTab()
        {
            if (m_activeTab != TAB_SETTINGS)
            {
                return "";
            }

            var hs = m_objApp.HS;

            var strSB = new StringBuilder();
            strSB.AppendLine("<table cellspacing='0' cellpadding='5'  width='100%'><tr>");

            strSB.AppendLine("<tr><td class='tableheader' colspan='7'>ISS Server Settings</td></tr>");
            strSB.AppendLine("<tr>");

            strSB.AppendLine("<td class='tablecell'>Use custom http server:</td><td class='tablecell'>");
            var oCheckBox = new clsJQuery.jqCheckBox("usecustomhttpserver", "", PageName, true, false);
            oCheckBox.@checked = m_objApp.UseCustomHttpServer;
            strSB.AppendLine(oCheckBox.Build());
            strSB.AppendLine("</td></tr>");

            // ISSServer is cast to ISSServerCustom here and to ISSServerHS in the else branch,
            // relying on the app keeping the server object's class in step with
            // UseCustomHttpServer; if the two disagree, the cast yields null and the first member
            // access throws into the caller's catch.
            if (m_objApp.UseCustomHttpServer)
            {
                var issServerCustom = m_objApp.ISSServer as ISSServerCustom;

                strSB.AppendLine("<tr>");

                strSB.AppendLine("<td class='tablecell'>Http server port:</td><td class='tablecell'>");
                // Ports are written with ToString and read back by the 'port' and 'sslport'
                // postbacks with Convert.ToInt32; text that isn't a whole number throws before the
                // assignment, so the stored port stays as it was and the error is logged.
                var port = new clsJQuery.jqTextBox("port", "text", issServerCustom.Port.ToString(), PageName, 8, false);
                strSB.AppendLine(port.Build());
                strSB.AppendLine("</td></tr>");

                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td class='tablecell'>Https enabled:</td><td class='tablecell'>");
                var sslEnabled = new clsJQuery.jqCheckBox("sslenabled", "", PageName, true, false);
                sslEnabled.@checked = issServerCustom.SslEnabled;
                strSB.AppendLine(sslEnabled.Build());
                strSB.AppendLine("</td></tr>");

                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td class='tablecell'>Https server port:</td><td class='tablecell'>");
                var sslport = new clsJQuery.jqTextBox("sslport", "text", issServerCustom.SslPort.ToString(), PageName, 8, false);
                strSB.AppendLine(sslport.Build());
                strSB.AppendLine("</td></tr>");

                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td class='tablecell'>Username (optional):</td><td class='tablecell'>");
                // Username and password are optional; the 'username' and 'password' postbacks
                // store whatever text is sent, including an empty string.
                var username = new clsJQuery.jqTextBox("username", "text", issServerCustom.Username, PageName, 12, false);
                strSB.AppendLine(username.Build());
                strSB.AppendLine("</td></tr>");

                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td class='tablecell'>Password (optional):</td><td class='tablecell'>");
                var password = new clsJQuery.jqTextBox("password", "password", issServerCustom.Password, PageName, 12, false);
                strSB.AppendLine(password.Build());
                strSB.AppendLine("</td></tr>");

                // A running server gets its base URLs listed and a Stop button; a stopped one only
                // gets Start. Both buttons post back and rebuild this tab, so the state shown
                // flips after the call to Stop or Start returns.
                if (issServerCustom.IsRunning())
                {
                    strSB.AppendLine("<tr>");
                    strSB.AppendLine("<td class='tablecell' align='left'> ISS Server is running </td><td class='tablecell' align='left'>");
                    var btn = new clsJQuery.jqButton("stop_server", "Stop", PageName, false);
                    strSB.AppendLine(btn.Build());
                    strSB.AppendLine("</td>");
                    strSB.AppendLine("</tr>");

                    strSB.AppendLine("<tr>");
                    strSB.AppendLine("<td class='tablecell'>Local API Base URL </td>");
                    strSB.AppendLine("<td class='tablecell'>");
                    // Lists one URL per IPv4 address of this host, skipping IPv6 addresses. With
                    // SSL on, each address gets a second https line on SslPort. Example: a host
                    // with one IPv4 address, Port 8080, SslPort 8443 and SSL on gives two lines,
                    // http on 8080 and https on 8443, each ending in /issapi.
                    foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                    {
                        if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            var url = String.Format("http://{0}:{1}/issapi<br>", ip.ToString(), issServerCustom.Port);
                            strSB.AppendLine(url);
                            if (issServerCustom.SslEnabled)
                            {
                                url = String.Format("https://{0}:{1}/issapi<br>", ip.ToString(), issServerCustom.SslPort);
                                strSB.AppendLine(url);
                            }
                        }
                    }

                    strSB.AppendLine("</td>");
                    strSB.AppendLine("</tr>");
                }
                else
                {
                    strSB.AppendLine("<tr>");
                    strSB.AppendLine("<td class='tablecell' align='left'> ISS Server is NOT running </td><td class='tablecell' align='left'>");
                    var btn = new clsJQuery.jqButton("start_server", "Start", PageName, false);
                    strSB.AppendLine(btn.Build());
                    strSB.AppendLine("</td>");
                    strSB.AppendLine("</tr>");
                }
            }
            else
            {
                // Without the custom server the API is served through HomeSeer's own web server,
                // so port, bind address and remote-access flag come from its settings.ini,
                // defaulting to '80', '(No Binding)' and 'True'. Convert.ToBoolean accepts only
                // 'true' or 'false' in any case; any other text throws and the page shows the
                // error result.
                var port = hs.GetINISetting("Settings", "gWebSvrPort", "80", "settings.ini");
                var bindAddr = hs.GetINISetting("Settings", "gServerAddressBind", "(No Binding)", "settings.ini").Trim();
                var myhsEnabled = Convert.ToBoolean(hs.GetINISetting("Settings", "gMyHomeSeerEnabled", "True", "settings.ini"));

                var issServerHS = m_objApp.ISSServer as ISSServerHS;

                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td class='tablecell'>Local API Base URL </td>");
                strSB.AppendLine("<td class='tablecell'>");
                if (bindAddr == "(No Binding)")
                {
                    foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                    {
                        if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            var url = String.Format("http://{0}:{1}/{2}<br>", ip.ToString(), port, issServerHS.PageName);
                            strSB.AppendLine(url);
                        }
                    }
                }
                else
                {
                    var url = String.Format("http://{0}:{1}/{2}", bindAddr, port, issServerHS.PageName);
                    strSB.AppendLine(url);
                }

                strSB.AppendLine("</td>");
                strSB.AppendLine("</tr>");

                // When remote access is enabled in HomeSeer, the external base URL is the
                // remote-access host followed by the same page name, and the note tells users to
                // log in with that account's credentials.
                if (myhsEnabled)
                {
                    strSB.AppendLine("<tr>");
                    strSB.AppendLine("<td class='tablecell'>External API Base URL </td>");
                    strSB.AppendLine("<td class='tablecell'>");
                    strSB.AppendLine(String.Format("https://connected2.homeseer.com/{0}", issServerHS.PageName));
                    strSB.AppendLine("<br><br><i>Note: enter your MyHS username and password as login and password in the ImperiHome app</i>");
                    strSB.AppendLine("</td>");
                    strSB.AppendLine("</tr>");
                }
            }

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecell' align='left'> Cache </td><td class='tablecell' align='left'>");
            // The click handler puts a blocking overlay over the browser page before posting back;
            // the 'rebuild_cache' handler rescans devices and then rebuilds the cache, but it
            // queues no div update.
            var btnCache = new clsJQuery.jqButton("rebuild_cache", "Rebuild", PageName, false);
            btnCache.functionToCallOnClick = "$.blockUI({ message: '<h2><img src=\"/images/HomeSeer/ui/spinner.gif\" /> Scanning devices and events, please Wait...</h2>' });";
            strSB.AppendLine(btnCache.Build());
            strSB.AppendLine("</td>");
            strSB.AppendLine("</tr>");

            strSB.AppendLine("<tr><td class='tableheader' colspan='7'>Devices/Events Settings</td></tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecell' align='left' style='width:220px'>");
            strSB.AppendLine("Group by");
            strSB.AppendLine("</td>");
            strSB.AppendLine("<td class='tablecell' align='left' colspan='6'>");
            // Item values are stored unchanged into GroupDevicesBy by the 'groupby' postback. The
            // item whose value equals the current setting is marked selected; an unknown stored
            // value leaves no item marked.
            var droplistGroupByLoc = new clsJQuery.jqDropList("groupby", PageName, false);
            droplistGroupByLoc.AddItem("Location 1", "location1", m_objApp.GroupDevicesBy == "location1");
            droplistGroupByLoc.AddItem("Location 2", "location2", m_objApp.GroupDevicesBy == "location2");
            droplistGroupByLoc.AddItem("Location 1 + Location 2", "location1_location2", m_objApp.GroupDevicesBy == "location1_location2");
            droplistGroupByLoc.AddItem("Location 2 + Location 1", "location2_location1", m_objApp.GroupDevicesBy == "location2_location1");
            strSB.AppendLine(droplistGroupByLoc.Build());
            strSB.AppendLine("</td>");
            strSB.AppendLine("</tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecell' align='left' style='width:220px'>");
            strSB.AppendLine("Events enabled by default");
            strSB.AppendLine("</td>");
            strSB.AppendLine("<td class='tablecell' align='left' colspan='6'>");
            // Each 'enabled by default' checkbox posts 'checked' when ticked. Its handler stores
            // the result and rebuilds the matching tab (Events, On/Off, Dimmers, Door Locks or
            // Thermostats), which returns an empty string while Settings is active, so that div
            // simply stays empty.
            var oEventsEnabledByDefault = new clsJQuery.jqCheckBox("eventsenabledbydefault", "", PageName, true, false);
            oEventsEnabledByDefault.@checked = m_objApp.EventsEnabledByDefault;
            strSB.AppendLine(oEventsEnabledByDefault.Build());
            strSB.AppendLine("</td>");
            strSB.AppendLine("</tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecell' align='left' style='width:220px'>");
            strSB.AppendLine("On/Off devices enabled by default");
            strSB.AppendLine("</td>");
            strSB.AppendLine("<td class='tablecell' align='left' colspan='6'>");
            var oOnOffDevicesEnabledByDefault = new clsJQuery.jqCheckBox("onoffdevicesenabledbydefault", "", PageName, true, false);
            oOnOffDevicesEnabledByDefault.@checked = m_objApp.OnOffDevicesEnabledByDefault;
            strSB.AppendLine(oOnOffDevicesEnabledByDefault.Build());
            strSB.AppendLine("</td>");
            strSB.AppendLine("</tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecell' align='left' style='width:220px'>");
            strSB.AppendLine("Dimmers enabled by default");
            strSB.AppendLine("</td>");
            strSB.AppendLine("<td class='tablecell' align='left' colspan='6'>");
            var oDimmersEnabledByDefault = new clsJQuery.jqCheckBox("dimmersenabledbydefault", "", PageName, true, false);
            oDimmersEnabledByDefault.@checked = m_objApp.DimmerEnabledByDefault;
            strSB.AppendLine(oDimmersEnabledByDefault.Build());
            strSB.AppendLine("</td>");
            strSB.AppendLine("</tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecell' align='left' style='width:220px'>");
            strSB.AppendLine("Door Locks enabled by default");
            strSB.AppendLine("</td>");
            strSB.AppendLine("<td class='tablecell' align='left' colspan='6'>");
            var oDoorLocksEnabledByDefault = new clsJQuery.jqCheckBox("doorlocksenabledbydefault", "", PageName, true, false);
            oDoorLocksEnabledByDefault.@checked = m_objApp.DoorLocksEnabledByDefault;
            strSB.AppendLine(oDoorLocksEnabledByDefault.Build());
            strSB.AppendLine("</td>");
            strSB.AppendLine("</tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecell' align='left' style='width:220px'>");
            strSB.AppendLine("Thermostats enabled by default");
            strSB.AppendLine("</td>");
            strSB.AppendLine("<td class='tablecell' align='left' colspan='6'>");
            var oThermostatsEnabledByDefault = new clsJQuery.jqCheckBox("thermostatsenabledbydefault", "", PageName, true, false);
            oThermostatsEnabledByDefault.@checked = m_objApp.ThermostatEnabledByDefault;
            strSB.AppendLine(oThermostatsEnabledByDefault.Build());
            strSB.AppendLine("</td>");
            strSB.AppendLine("</tr>");

            strSB.AppendLine("<tr><td class='tableheader' colspan='7'>Log Settings</td></tr>");
            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecell' align='left' style='width:220px'>");
            strSB.AppendLine("Log Level");
            strSB.AppendLine("</td>");
            strSB.AppendLine("<td class='tablecell' align='left' colspan='6'>");
            var loglevel = new clsJQuery.jqDropList("loglevel", PageName, false);
            // Option values are the enum members' integers and the labels their names; the
            // 'loglevel' and 'fileloglevel' postbacks convert the text back to an int and cast it
            // to the enum. Example: a member whose value is 2 posts '2', which comes back as that
            // same member.
            var values = Enum.GetValues(typeof(Logger.ELogLevel));
            foreach (Logger.ELogLevel value in values)
            {
                loglevel.AddItem(value.ToString(), ((int)value).ToString(), value == Logger.LogLevel);
            }
            strSB.AppendLine(loglevel.Build());
            strSB.AppendLine("</td>");
            strSB.AppendLine("</tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecell' style='width:200px'>Log to File</td><td class='tablecell' colspan='6'>");
            var oLogToFileEnabled = new clsJQuery.jqCheckBox("logtofileenabled", "", PageName, true, false);
            oLogToFileEnabled.@checked = Logger.LogToFileEnabled;
            strSB.AppendLine(oLogToFileEnabled.Build());
            strSB.AppendLine("</td></tr>");

            // The file level list appears only while logging to file is on; the 'logtofileenabled'
            // postback rebuilds this tab so the row appears or disappears right away.
            if (Logger.LogToFileEnabled)
            {
                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td class='tablecell'>File Log Level</td><td class='tablecell' colspan='6'>");
                var fileloglevel = new clsJQuery.jqDropList("fileloglevel", PageName, false);
                foreach (Logger.ELogLevel value in values)
                {
                    fileloglevel.AddItem(value.ToString(), ((int)value).ToString(), value == Logger.FileLogLevel);
                }
                strSB.AppendLine(fileloglevel.Build());
                strSB.AppendLine("</td></tr>");
            }

            strSB.AppendLine("</table>");

            return strSB.ToString();
        }

        /// <summary>
        /// Cameras are always editable: every row shows textboxes for group, four URLs and
        /// credentials, each posting its own 'cam_&lt;id&gt;_&lt;field&gt;' key on change. Only the
        /// name is fixed text, HTML-encoded because it is user input. Cameras are added through a
        /// hidden textbox dialog instead of an add-and-edit row, so m_editId plays no part here.
        /// </summary>
        private string BuildCamerasTab()
        {
            if (m_activeTab != TAB_CAMERAS)
            {
                return "";
            }

            var strSB = new StringBuilder();
            strSB.AppendLine("<table cellspacing='0' cellpadding='5'  width='100%'>");

            strSB.AppendLine("<tr><td class='tableheader' colspan='7'>Cameras");
            strSB.AppendLine("&nbsp; &nbsp; &nbsp; &nbsp;");
            var btnAddCamera = new clsJQuery.jqButton("addcamera", "Add New Camera", PageName, false);
            btnAddCamera.imagePathNormal = "images/HomeSeer/ui/Add_Below.png";
            btnAddCamera.toolTip = "Add New Camera";
            // Created fresh on each build and stored in the field so the 'addcamera' postback can
            // reach its id; visible is false so the textbox shows only inside its dialog, and the
            // name entered there posts as 'newcamera'.
            m_newCameraTB = new clsJQuery.jqTextBox("newcamera", "text", "", PageName, 15, false);
            m_newCameraTB.visible = false;
            m_newCameraTB.dialogCaption = "New Camera";
            strSB.AppendLine(m_newCameraTB.Build());
            strSB.AppendLine(btnAddCamera.Build());
            strSB.AppendLine("</td></tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecolumn' >Name </td>");
            strSB.AppendLine("<td class='tablecolumn' >Group </td>");
            strSB.AppendLine("<td class='tablecolumn' >Parameters </td>");
            strSB.AppendLine("<td class='tablecolumn' >Delete </td>");
            strSB.AppendLine("</tr>");

            foreach (var cam in m_objApp.Cameras)
            {
                strSB.AppendLine("<tr>");

                strSB.AppendLine("<td class='tablecell' >" + HttpUtility.HtmlEncode(cam.Name) + " </td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                // For camera Id 4 this id is 'cam_4_room'; postBackProc splits at the last
                // underscore into id 4 and attribute 'room'. Attributes on this tab therefore must
                // not contain an underscore themselves.
                var textRoom = new clsJQuery.jqTextBox("cam_" + cam.Id + "_room", "text", cam.Room, PageName, 15, false);
                strSB.AppendLine(textRoom.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                strSB.AppendLine("<table cellspacing='0' cellpadding='0' >");
                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td>");
                strSB.AppendLine("JPEG snapshot local URL:");
                strSB.AppendLine("</td>");
                strSB.AppendLine("<td>");
                var oLocalJpegUrl = new clsJQuery.jqTextBox("cam_" + cam.Id + "_localjpegurl", "text", cam.LocalJpegUrl, PageName, 70, false);
                strSB.AppendLine(oLocalJpegUrl.Build());
                strSB.AppendLine("</td>");
                strSB.AppendLine("</tr>");
                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td>");
                strSB.AppendLine("MJPEG stream local URL:");
                strSB.AppendLine("</td>");
                strSB.AppendLine("<td>");
                var oLocalMjpegUrl = new clsJQuery.jqTextBox("cam_" + cam.Id + "_localmjpegurl", "text", cam.LocalMjpegUrl, PageName, 70, false);
                strSB.AppendLine(oLocalMjpegUrl.Build());
                strSB.AppendLine("</td>");
                strSB.AppendLine("</tr>");
                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td>");
                strSB.AppendLine("JPEG snapshot remote URL:");
                strSB.AppendLine("</td>");
                strSB.AppendLine("<td>");
                var oRemoteJpegUrl = new clsJQuery.jqTextBox("cam_" + cam.Id + "_remotejpegurl", "text", cam.RemoteJpegUrl, PageName, 70, false);
                strSB.AppendLine(oRemoteJpegUrl.Build());
                strSB.AppendLine("</td>");
                strSB.AppendLine("</tr>");
                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td>");
                strSB.AppendLine("MJPEG stream remote URL:");
                strSB.AppendLine("</td>");
                strSB.AppendLine("<td>");
                var oRemoteMjpegUrl = new clsJQuery.jqTextBox("cam_" + cam.Id + "_remotemjpegurl", "text", cam.RemoteMjpegUrl, PageName, 70, false);
                strSB.AppendLine(oRemoteMjpegUrl.Build());
                strSB.AppendLine("</td>");
                strSB.AppendLine("</tr>");
                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td>");
                strSB.AppendLine("Login:");
                strSB.AppendLine("</td>");
                strSB.AppendLine("<td>");
                var oLogin = new clsJQuery.jqTextBox("cam_" + cam.Id + "_login", "text", cam.Login, PageName, 20, false);
                strSB.AppendLine(oLogin.Build());
                strSB.AppendLine("</td>");
                strSB.AppendLine("</tr>");
                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td>");
                strSB.AppendLine("Password:");
                strSB.AppendLine("</td>");
                strSB.AppendLine("<td>");
                var oPassword = new clsJQuery.jqTextBox("cam_" + cam.Id + "_password", "password", cam.Password, PageName, 20, false);
                strSB.AppendLine(oPassword.Build());
                strSB.AppendLine("</td>");
                strSB.AppendLine("</tr>");
                strSB.AppendLine("</table>");
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                // The delete attribute here is 'deletecamera', not 'delete' as on the other tabs,
                // and the dispatcher matches that exact word.
                var btnDeleteCamera = new clsJQuery.jqButton("cam_" + cam.Id + "_deletecamera", "Delete", PageName, false);
                btnDeleteCamera.imagePathNormal = "images/HomeSeer/ui/Delete.png";
                btnDeleteCamera.toolTip = "Delete this camera";
                strSB.AppendLine(btnDeleteCamera.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("</tr>");
            }

            strSB.AppendLine("<tr><td class='tablecell' colspan='7'>&nbsp; &nbsp; &nbsp; &nbsp;</td></tr>");

            strSB.AppendLine("</table>");

            return strSB.ToString();
        }

        /// <summary>
        /// Each security device spans two table rows. The first holds type, device, OK status,
        /// name, group and the buttons, most with rowspan 2; the second holds only the Alarm status
        /// cell. The row whose Id equals m_editId gets drop lists and textboxes, all others plain
        /// text. Status choices come from the value/status pairs of the mapped HomeSeer device.
        /// </summary>
        private string BuildSecurityTab()
        {
            if (m_activeTab != TAB_SECURITY)
            {
                return "";
            }

            IHSApplication hs = m_objApp.HS;

            var strSB = new StringBuilder();
            strSB.AppendLine("<table cellspacing='0' cellpadding='5'  width='100%'>");

            strSB.AppendLine("<tr><td class='tableheader' colspan='7'>Security Devices");
            strSB.AppendLine("&nbsp; &nbsp; &nbsp; &nbsp;");
            var btnAddSecurityDevice = new clsJQuery.jqButton("addsecuritydevice", "Add New Security Device", PageName, false);
            btnAddSecurityDevice.imagePathNormal = "images/HomeSeer/ui/Add_Below.png";
            btnAddSecurityDevice.toolTip = "Add New SecurityDevice";
            strSB.AppendLine(btnAddSecurityDevice.Build());
            strSB.AppendLine("</td></tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecolumn' >Type </td>");
            strSB.AppendLine("<td class='tablecolumn' >Device Mapping</td>");
            strSB.AppendLine("<td class='tablecolumn' >Status Mapping</td>");
            strSB.AppendLine("<td class='tablecolumn' >Name </td>");
            strSB.AppendLine("<td class='tablecolumn' >Group </td>");
            strSB.AppendLine("<td class='tablecolumn' >Edit </td>");
            strSB.AppendLine("<td class='tablecolumn' >Delete </td>");
            strSB.AppendLine("</tr>");

            foreach (SecurityDevice sec in m_objApp.SecurityDevices)
            {
                // Fixed at 2, so the alarm row below is always emitted and the rowspan cells cover
                // both rows.
                int numberOfRows = 2;

                strSB.AppendLine("<tr>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                if (m_editId == sec.Id)
                {
                    var droplistType = new clsJQuery.jqDropList("sec_" + sec.Id + "_type", PageName, false);
                    // Only enum members accepted by IsSecurityDevice are offered. The option value
                    // is the enum member's name, so the 'type' postback can turn it back into the
                    // enum with Enum.Parse.
                    foreach (ISSDeviceType deviceType in Enum.GetValues(typeof(ISSDeviceType)))
                    {
                        if (SecurityDevice.IsSecurityDevice(deviceType))
                        {
                            droplistType.AddItem(ISSDeviceObject.GetDeviceTypeDescription(deviceType), deviceType.ToString(), deviceType == sec.Type);
                        }
                    }
                    strSB.AppendLine(droplistType.Build());
                }
                else
                {
                    strSB.AppendLine(ISSDeviceObject.GetDeviceTypeDescription(sec.Type));
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                if (m_editId == sec.Id)
                {
                    var droplistDevice1 = new clsJQuery.jqDropList("sec_" + sec.Id + "_device1", PageName, false);
                    droplistDevice1.AddStyle("width: 300px");
                    // Option '0' is the unselected placeholder and posts 0 as the device
                    // reference. In view mode a reference missing from AllDevices, such as 0,
                    // leaves the cell empty.
                    droplistDevice1.AddItem("(Select A Device)", "0", false);
                    foreach (var curKey in m_sortedDeviceList)
                    {
                        droplistDevice1.AddItem(curKey.Value, curKey.Key.ToString(), curKey.Key == sec.DvRef1);
                    }
                    strSB.Append(droplistDevice1.Build());
                }
                else if (m_objApp.AllDevices.ContainsKey(sec.DvRef1))
                {
                    strSB.Append(m_objApp.AllDevices[sec.DvRef1]);
                }

                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                // Fetched once per row and reused for both the OK and Alarm cells. It can be null,
                // for example with no device mapped; then edit mode offers only the placeholder
                // and view mode shows the bare 'OK:' or 'Alarm:' prefix.
                var curStatus = hs.DeviceVSP_GetAllStatus(sec.DvRef1);
                if (m_editId == sec.Id)
                {
                    var droplistStatusOK = new clsJQuery.jqDropList("sec_" + sec.Id + "_statusok", PageName, false);
                    droplistStatusOK.AddItem("(Select A Status)", "-1", false);
                    if (curStatus != null)
                    {
                        foreach (var curPair in curStatus)
                        {
                            // Range pairs are skipped because the row stores one exact status
                            // value; only single-value pairs become options, labelled with the
                            // text GetPairString gives for that value.
                            if (curPair.PairType != VSVGPairs.VSVGPairType.Range)
                            {
                                droplistStatusOK.AddItem(curPair.GetPairString(curPair.Value), curPair.Value.ToString(), sec.StatusOK == curPair.Value);
                            }
                        }
                    }
                    strSB.Append("OK:&nbsp&nbsp&nbsp" + droplistStatusOK.Build());
                }
                else
                {
                    var strStatus = "";
                    if (curStatus != null)
                    {
                        // View mode shows the label of the first pair whose Value exactly equals
                        // StatusOK; when none matches, only 'OK:' is shown.
                        var curPair = curStatus.FirstOrDefault(pair => pair.Value == sec.StatusOK);
                        if (curPair != null)
                        {
                            strStatus = curPair.GetPairString(curPair.Value);
                        }
                    }
                    strSB.Append("OK:&nbsp&nbsp&nbsp" + strStatus);
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                if (m_editId == sec.Id)
                {
                    var textName = new clsJQuery.jqTextBox("sec_" + sec.Id + "_name", "text", sec.Name, PageName, 15, false);
                    strSB.AppendLine(textName.Build());
                }
                else
                {
                    strSB.AppendLine(HttpUtility.HtmlEncode(sec.Name));
                }

                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                if (m_editId == sec.Id)
                {
                    var textRoom = new clsJQuery.jqTextBox("sec_" + sec.Id + "_room", "text", sec.Room, PageName, 15, false);
                    strSB.AppendLine(textRoom.Build());
                }
                else
                {
                    strSB.AppendLine(HttpUtility.HtmlEncode(sec.Room));
                }

                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                // The same Edit button enters and leaves edit mode: the 'edit' postback sets
                // m_editId to this id, or back to -1 if this row was already being edited, then
                // rebuilds the tab.
                var btnEditSecurityDevice = new clsJQuery.jqButton("sec_" + sec.Id + "_edit", "Edit", PageName, false);
                btnEditSecurityDevice.imagePathNormal = "images/HomeSeer/ui/Edit.png";
                btnEditSecurityDevice.toolTip = "Edit this security device";
                strSB.AppendLine(btnEditSecurityDevice.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                var btnDeleteSecurityDevice = new clsJQuery.jqButton("sec_" + sec.Id + "_delete", "Delete", PageName, false);
                btnDeleteSecurityDevice.imagePathNormal = "images/HomeSeer/ui/Delete.png";
                btnDeleteSecurityDevice.toolTip = "Delete this security device";
                strSB.AppendLine(btnDeleteSecurityDevice.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("</tr>");

                // Always true with two rows; this second row carries the alarm status, built the
                // same way as the OK cell above but against StatusAlarm.
                if (numberOfRows > 1)
                {
                    strSB.AppendLine("<tr>");

                    strSB.AppendLine("<td class='tablecell' align='left'>");
                    if (m_editId == sec.Id)
                    {
                        var droplistStatusAlarm = new clsJQuery.jqDropList("sec_" + sec.Id + "_statusalarm", PageName, false);
                        droplistStatusAlarm.AddItem("(Select A Status)", "-1", false);
                        if (curStatus != null)
                        {
                            foreach (var curPair in curStatus)
                            {
                                if (curPair.PairType != VSVGPairs.VSVGPairType.Range)
                                {
                                    droplistStatusAlarm.AddItem(curPair.GetPairString(curPair.Value), curPair.Value.ToString(), sec.StatusAlarm == curPair.Value);
                                }
                            }
                        }
                        strSB.Append("Alarm:" + droplistStatusAlarm.Build());
                    }
                    else
                    {
                        var strStatus = "";
                        if (curStatus != null)
                        {
                            var curPair = curStatus.FirstOrDefault(pair => pair.Value == sec.StatusAlarm);
                            if (curPair != null)
                            {
                                strStatus = curPair.GetPairString(curPair.Value);
                            }
                        }
                        strSB.Append("Alarm:" + strStatus);
                    }

                    strSB.AppendLine("</td>");

                    strSB.AppendLine("</tr>");
                }
            }

            strSB.AppendLine("</table>");

            return strSB.ToString();
        }

        /// <summary>
        /// A sensor spans one or two rows depending on how many HomeSeer devices its type needs.
        /// The first row holds type, device 1, unit 1 and the graph flag, plus name, group and
        /// buttons spanning all rows; a second row adds device 2 and unit 2. This table has eight
        /// columns, one more than most device tabs, for the Graph column.
        /// </summary>
        private string BuildSensorsTab()
        {
            if (m_activeTab != TAB_SENSORS)
            {
                return "";
            }

            var strSB = new StringBuilder();
            strSB.AppendLine("<table cellspacing='0' cellpadding='5'  width='100%'>");
            strSB.AppendLine("<tr><td class='tableheader' colspan='8'>Sensors");
            strSB.AppendLine("&nbsp; &nbsp; &nbsp; &nbsp;");
            var btnAddSensor = new clsJQuery.jqButton("addsensor", "Add New Sensor", PageName, false);
            btnAddSensor.imagePathNormal = "images/HomeSeer/ui/Add_Below.png";
            btnAddSensor.toolTip = "Add New Sensor";
            strSB.AppendLine(btnAddSensor.Build());
            strSB.AppendLine("</td></tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecolumn' >Type </td>");
            strSB.AppendLine("<td class='tablecolumn' >Device Mapping</td>");
            strSB.AppendLine("<td class='tablecolumn' >Unit</td>");
            strSB.AppendLine("<td class='tablecolumn' >Graph</td>");
            strSB.AppendLine("<td class='tablecolumn' >Name </td>");
            strSB.AppendLine("<td class='tablecolumn' >Group </td>");
            strSB.AppendLine("<td class='tablecolumn' >Edit </td>");
            strSB.AppendLine("<td class='tablecolumn' >Delete </td>");
            strSB.AppendLine("</tr>");

            foreach (Sensor sen in m_objApp.Sensors)
            {
                // Drives both the rowspan and whether the second row is emitted. Example: a type
                // needing 2 devices gives rowspan 2 and a device-2 row; a type needing 1 gives a
                // single row.
                int nrOfDevices = Sensor.NumberOfDeviceNeeded(sen.Type);

                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + nrOfDevices + "'>");
                if (m_editId == sen.Id)
                {
                    var droplistType = new clsJQuery.jqDropList("sen_" + sen.Id + "_type", PageName, false);
                    foreach (ISSDeviceType curType in Enum.GetValues(typeof(ISSDeviceType)))
                    {
                        if (Sensor.IsSensor(curType))
                        {
                            droplistType.AddItem(ISSDeviceObject.GetDeviceTypeDescription(curType), curType.ToString(), curType == sen.Type);
                        }
                    }
                    droplistType.AddStyle("width: 200px");
                    strSB.AppendLine(droplistType.Build());
                }
                else
                {
                    strSB.AppendLine(ISSDeviceObject.GetDeviceTypeDescription(sen.Type));
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                // The label for each device slot comes from the sensor; a colon follows only when
                // the label is non-empty, so an unlabelled slot shows just the device.
                strSB.AppendLine(sen.GetDeviceLabel(1) + (String.IsNullOrEmpty(sen.GetDeviceLabel(1)) ? String.Empty : ": "));
                if (m_editId == sen.Id)
                {
                    var droplistDevice1 = new clsJQuery.jqDropList("sen_" + sen.Id + "_device1", PageName, false);
                    droplistDevice1.AddStyle("width: 300px");
                    droplistDevice1.AddItem("(Select A Device)", "0", false);
                    foreach (var curKey in m_sortedDeviceList)
                    {
                        droplistDevice1.AddItem(curKey.Value, curKey.Key.ToString(), curKey.Key == sen.DvRef1);
                    }
                    strSB.Append(droplistDevice1.Build());

                    // The string status option is offered only for the generic sensor type and
                    // only in edit mode; its postback compares the trimmed, lower-cased value with
                    // 'checked'.
                    if (sen.Type == ISSDeviceType.DevGenericSensor)
                    {
                        var checkStringStatus = new clsJQuery.jqCheckBox("sen_" + sen.Id + "_stringstatus", "String status", PageName, true, false);
                        checkStringStatus.@checked = sen.StringStatus;
                        strSB.AppendLine("<br>" + checkStringStatus.Build());
                    }
                }
                else if (m_objApp.AllDevices.ContainsKey(sen.DvRef1))
                {
                    strSB.Append(m_objApp.AllDevices[sen.DvRef1]);
                }

                strSB.AppendLine("</td>");
                strSB.AppendLine("<td class='tablecell' align='left'>");
                if (m_editId == sen.Id)
                {
                    var textUnit1 = new clsJQuery.jqTextBox("sen_" + sen.Id + "_unit1", "text", sen.Unit1, PageName, 6, false);
                    strSB.AppendLine(textUnit1.Build());
                }
                else
                {
                    strSB.AppendLine(HttpUtility.HtmlEncode(sen.Unit1));
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("</td>");
                strSB.AppendLine("<td class='tablecell' align='left'>");
                var checkGraph1 = new clsJQuery.jqCheckBox("sen_" + sen.Id + "_graphable1", "", PageName, true, false);
                checkGraph1.@checked = sen.Graphable1;
                // Rendered on every row so the flag is visible, but enabled only on the row in
                // edit mode; only the first device slot has a graph flag.
                checkGraph1.enabled = m_editId == sen.Id;
                strSB.AppendLine(checkGraph1.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + nrOfDevices + "'>");
                if (m_editId == sen.Id)
                {
                    var textName = new clsJQuery.jqTextBox("sen_" + sen.Id + "_name", "text", sen.Name, PageName, 10, false);
                    strSB.AppendLine(textName.Build());
                }
                else
                {
                    strSB.AppendLine(HttpUtility.HtmlEncode(sen.Name));
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + nrOfDevices + "'>");
                if (m_editId == sen.Id)
                {
                    var textRoom = new clsJQuery.jqTextBox("sen_" + sen.Id + "_room", "text", sen.Room, PageName, 10, false);
                    strSB.AppendLine(textRoom.Build());
                }
                else
                {
                    strSB.AppendLine(HttpUtility.HtmlEncode(sen.Room));
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + nrOfDevices + "'>");
                var btnEditSensor = new clsJQuery.jqButton("sen_" + sen.Id + "_edit", "Edit", PageName, false);
                btnEditSensor.imagePathNormal = "images/HomeSeer/ui/Edit.png";
                btnEditSensor.toolTip = "Edit this sensor";
                strSB.AppendLine(btnEditSensor.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + nrOfDevices + "'>");
                var btnDeleteSensor = new clsJQuery.jqButton("sen_" + sen.Id + "_delete", "Delete", PageName, false);
                btnDeleteSensor.imagePathNormal = "images/HomeSeer/ui/Delete.png";
                btnDeleteSensor.toolTip = "Delete this sensor";
                strSB.AppendLine(btnDeleteSensor.Build());
                strSB.AppendLine("</td>");
                strSB.AppendLine("</tr>");

                if (nrOfDevices > 1)
                {
                    strSB.AppendLine("<tr>");
                    strSB.AppendLine("<td class='tablecell' align='left'>");
                    strSB.AppendLine(sen.GetDeviceLabel(2) + (String.IsNullOrEmpty(sen.GetDeviceLabel(2)) ? String.Empty : ": "));
                    if (m_editId == sen.Id)
                    {
                        var droplistDevice2 = new clsJQuery.jqDropList("sen_" + sen.Id + "_device2", PageName, false);
                        droplistDevice2.AddStyle("width: 300px");
                        droplistDevice2.AddItem("(Select A Device)", "0", false);
                        foreach (var curKey in m_sortedDeviceList)
                        {
                            droplistDevice2.AddItem(curKey.Value, curKey.Key.ToString(), curKey.Key == sen.DvRef2);
                        }
                        strSB.Append(droplistDevice2.Build());
                    }
                    else if (m_objApp.AllDevices.ContainsKey(sen.DvRef2))
                    {
                        strSB.Append(m_objApp.AllDevices[sen.DvRef2]);
                    }

                    strSB.AppendLine("</td>");
                    strSB.AppendLine("<td class='tablecell' align='left'>");
                    if (m_editId == sen.Id)
                    {
                        var textUnit2 = new clsJQuery.jqTextBox("sen_" + sen.Id + "_unit2", "text", sen.Unit2, PageName, 6, false);
                        strSB.AppendLine(textUnit2.Build());
                    }
                    else
                    {
                        strSB.AppendLine(HttpUtility.HtmlEncode(sen.Unit2));
                    }
                    strSB.AppendLine("</td>");
                    // The second row needs only three cells because the first row's rowspans cover
                    // the other columns; this empty cell sits under the Graph column.
                    strSB.AppendLine("<td class='tablecell'></td>");
                    strSB.AppendLine("</tr>");
                }
            }

            strSB.AppendLine("</table>");

            return strSB.ToString();
        }

        /// <summary>
        /// Each multi switch maps one HomeSeer device; its Controls cell lists one checkbox per
        /// control that device offers, ticked when the control is not hidden. Checkboxes are
        /// disabled outside edit mode. Controls are fetched from HomeSeer on every build, so the
        /// list follows the device's current controls instead of a stored copy.
        /// </summary>
        private string BuildMultiSwitchsTab()
        {
            if (m_activeTab != TAB_MULTISWITCHS)
            {
                return "";
            }

            IHSApplication hs = m_objApp.HS;

            var strSB = new StringBuilder();
            strSB.AppendLine("<table cellspacing='0' cellpadding='5'  width='100%'>");
            strSB.AppendLine("<tr><td class='tableheader' colspan='7'>Multi Switchs");
            strSB.AppendLine("&nbsp; &nbsp; &nbsp; &nbsp;");
            var btnAddMultiSwitch = new clsJQuery.jqButton("addmultiswitch", "Add New Multi Switch", PageName, false);
            btnAddMultiSwitch.imagePathNormal = "images/HomeSeer/ui/Add_Below.png";
            btnAddMultiSwitch.toolTip = "Add New Multi Switch";
            strSB.AppendLine(btnAddMultiSwitch.Build());
            strSB.AppendLine("</td></tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecolumn' >Device Mapping</td>");
            strSB.AppendLine("<td class='tablecolumn' >Controls</td>");
            strSB.AppendLine("<td class='tablecolumn' >Name </td>");
            strSB.AppendLine("<td class='tablecolumn' >Group </td>");
            strSB.AppendLine("<td class='tablecolumn' >Edit </td>");
            strSB.AppendLine("<td class='tablecolumn' >Delete </td>");
            strSB.AppendLine("</tr>");

            foreach (MultiSwitch sw in m_objApp.MultiSwitchs)
            {
                int numberOfRows = 1;

                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                if (m_editId == sw.Id)
                {
                    var droplistDevice = new clsJQuery.jqDropList("mul_" + sw.Id + "_device", PageName, false);
                    droplistDevice.AddStyle("width: 300px");
                    droplistDevice.AddItem("(Select A Device)", "0", false);
                    foreach (var curKey in m_sortedDeviceList)
                    {
                        droplistDevice.AddItem(curKey.Value, curKey.Key.ToString(), curKey.Key == sw.DvRef);
                    }
                    strSB.Append(droplistDevice.Build());
                }
                else if (m_objApp.AllDevices.ContainsKey(sw.DvRef))
                {
                    strSB.Append(m_objApp.AllDevices[sw.DvRef]);
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                // Each checkbox id embeds the control value as 'mul_<id>_control_<value>'. Because
                // that attribute itself contains an underscore, postBackProc splits 'mul_' keys at
                // the first underscore after the id instead of the last one.
                var controls = hs.CAPIGetControlEx(sw.DvRef, false);
                foreach (var control in controls)
                {
                    var checkControl = new clsJQuery.jqCheckBox("mul_" + sw.Id + "_control_" + control.ControlValue, control.Label, PageName, true, false);
                    // Ticked means shown; the 'control_' postback stores hidden as the inverse of
                    // 'checked'.
                    checkControl.@checked = !sw.IsControlHidden(control.ControlValue);
                    checkControl.enabled = m_editId == sw.Id;
                    strSB.AppendLine(checkControl.Build() + "&nbsp; &nbsp;");
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                if (m_editId == sw.Id)
                {
                    var textName = new clsJQuery.jqTextBox("mul_" + sw.Id + "_name", "text", sw.Name, PageName, 15, false);
                    strSB.AppendLine(textName.Build());
                }
                else
                {
                    strSB.AppendLine(HttpUtility.HtmlEncode(sw.Name));
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                if (m_editId == sw.Id)
                {
                    var textRoom = new clsJQuery.jqTextBox("mul_" + sw.Id + "_room", "text", sw.Room, PageName, 15, false);
                    strSB.AppendLine(textRoom.Build());
                }
                else
                {
                    strSB.AppendLine(HttpUtility.HtmlEncode(sw.Room));
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                var btnEdit = new clsJQuery.jqButton("mul_" + sw.Id + "_edit", "Edit", PageName, false);
                btnEdit.imagePathNormal = "images/HomeSeer/ui/Edit.png";
                btnEdit.toolTip = "Edit this Multi Switch";
                strSB.AppendLine(btnEdit.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                var btnDelete = new clsJQuery.jqButton("mul_" + sw.Id + "_delete", "Delete", PageName, false);
                btnDelete.imagePathNormal = "images/HomeSeer/ui/Delete.png";
                btnDelete.toolTip = "Delete this Multi Switch";
                strSB.AppendLine(btnDelete.Build());
                strSB.AppendLine("</td>");
                strSB.AppendLine("</tr>");

                if (numberOfRows > 1)
                {
                    strSB.AppendLine("<tr>");

                    strSB.AppendLine("<td class='tablecell' align='left'>");
                    strSB.AppendLine("</td>");

                    strSB.AppendLine("</tr>");
                }
            }

            strSB.AppendLine("</table>");

            return strSB.ToString();
        }

        /// <summary>
        /// Each shutter maps one device and four of its controls: Open, Close, Stop and Set Level.
        /// The four drop lists and four view-mode labels are filled in one pass over the device's
        /// controls, then either the lists (edit mode) or the labels (view mode) are written.
        /// Controls with a range feed only Set Level; all others feed Open, Close and Stop.
        /// </summary>
        private string BuildShuttersTab()
        {
            if (m_activeTab != TAB_SHUTTERS)
            {
                return "";
            }

            IHSApplication hs = m_objApp.HS;

            var strSB = new StringBuilder();
            strSB.AppendLine("<table cellspacing='0' cellpadding='5'  width='100%'>");
            strSB.AppendLine("<tr><td class='tableheader' colspan='7'>Shutters");
            strSB.AppendLine("&nbsp; &nbsp; &nbsp; &nbsp;");
            var btnAddShutter = new clsJQuery.jqButton("addshutter", "Add New Shutter", PageName, false);
            btnAddShutter.imagePathNormal = "images/HomeSeer/ui/Add_Below.png";
            btnAddShutter.toolTip = "Add New Shutter";
            strSB.AppendLine(btnAddShutter.Build());
            strSB.AppendLine("</td></tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecolumn' >Device Mapping</td>");
            strSB.AppendLine("<td class='tablecolumn' >Controls</td>");
            strSB.AppendLine("<td class='tablecolumn' >Name </td>");
            strSB.AppendLine("<td class='tablecolumn' >Group </td>");
            strSB.AppendLine("<td class='tablecolumn' >Edit </td>");
            strSB.AppendLine("<td class='tablecolumn' >Delete </td>");
            strSB.AppendLine("</tr>");

            foreach (Shutter shu in m_objApp.Shutters)
            {
                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td class='tablecell' align='left'>");

                if (m_editId == shu.Id)
                {
                    var droplistDevice = new clsJQuery.jqDropList("shu_" + shu.Id + "_dev", PageName, false);
                    droplistDevice.AddStyle("width: 300px");
                    droplistDevice.AddItem("(Select Shutter Device)", "0", false);
                    foreach (var curKey in m_sortedDeviceList)
                    {
                        droplistDevice.AddItem(curKey.Value, curKey.Key.ToString(), curKey.Key == shu.DvRef);
                    }
                    strSB.Append(droplistDevice.Build());
                }
                else if (m_objApp.AllDevices.ContainsKey(shu.DvRef))
                {
                    strSB.Append(m_objApp.AllDevices[shu.DvRef]);
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                var droplistControlOpen = new clsJQuery.jqDropList("shu_" + shu.Id + "_ctrlopen", PageName, false);
                // The placeholder's value is Shutter.UNKNOWN_CTRL, so choosing it posts that value
                // back as the selected control.
                droplistControlOpen.AddItem("(Select A Control)", Shutter.UNKNOWN_CTRL.ToString(), false);
                var droplistControlClose = new clsJQuery.jqDropList("shu_" + shu.Id + "_ctrlclose", PageName, false);
                droplistControlClose.AddItem("(Select A Control)", Shutter.UNKNOWN_CTRL.ToString(), false);
                var droplistControlStop = new clsJQuery.jqDropList("shu_" + shu.Id + "_ctrlstop", PageName, false);
                droplistControlStop.AddItem("(Select A Control)", Shutter.UNKNOWN_CTRL.ToString(), false);
                var droplistSetLevel = new clsJQuery.jqDropList("shu_" + shu.Id + "_ctrlsetlevel", PageName, false);
                droplistSetLevel.AddItem("(Select A Range)", Shutter.UNKNOWN_CTRL.ToString(), false);
                var strControlOpen = "";
                var strControlClose = "";
                var strControlStop = "";
                var strSetLevel = "";
                var controls = hs.CAPIGetControlEx(shu.DvRef, true);
                foreach (var control in controls)
                {
                    // A range control is stored by its RangeStart: that is the option value and
                    // what CtrlSetLevel is compared with. Example: a range from 0 to 99 shows
                    // 'Range [0, 99]' with value '0', and is selected when CtrlSetLevel is 0.
                    if (control.Range != null)
                    {
                        var curLabel = String.Format("Range [{0}, {1}]", control.Range.RangeStart, control.Range.RangeEnd);
                        droplistSetLevel.AddItem(curLabel, control.Range.RangeStart.ToString(), shu.CtrlSetLevel == control.Range.RangeStart);
                        if (shu.CtrlSetLevel == control.Range.RangeStart)
                        {
                            strSetLevel = curLabel;
                        }
                    }
                    else
                    {
                        droplistControlOpen.AddItem(control.Label, control.ControlValue.ToString(), shu.CtrlOpen == control.ControlValue);
                        droplistControlClose.AddItem(control.Label, control.ControlValue.ToString(), shu.CtrlClose == control.ControlValue);
                        droplistControlStop.AddItem(control.Label, control.ControlValue.ToString(), shu.CtrlStop == control.ControlValue);

                        // A control matching several roles labels each of them; with no match a
                        // label stays empty and view mode shows just the role name.
                        if (shu.CtrlOpen == control.ControlValue)
                        {
                            strControlOpen = control.Label;
                        }
                        if (shu.CtrlClose == control.ControlValue)
                        {
                            strControlClose = control.Label;
                        }
                        if (shu.CtrlStop == control.ControlValue)
                        {
                            strControlStop = control.Label;
                        }
                    }
                }
                if (m_editId == shu.Id)
                {
                    strSB.Append("Open:&nbsp&nbsp&nbsp" + droplistControlOpen.Build());
                    strSB.Append("<br>Close:&nbsp&nbsp&nbsp" + droplistControlClose.Build());
                    strSB.Append("<br>Stop:&nbsp&nbsp&nbsp" + droplistControlStop.Build());
                    strSB.Append("<br>Set Level:&nbsp&nbsp&nbsp" + droplistSetLevel.Build());
                }
                else
                {
                    strSB.Append("Open:&nbsp&nbsp&nbsp" + strControlOpen);
                    strSB.Append("<br>Close:&nbsp&nbsp&nbsp" + strControlClose);
                    strSB.Append("<br>Stop:&nbsp&nbsp&nbsp" + strControlStop);
                    strSB.Append("<br>Set Level:&nbsp&nbsp&nbsp" + strSetLevel);
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                if (m_editId == shu.Id)
                {
                    var textName = new clsJQuery.jqTextBox("shu_" + shu.Id + "_name", "text", shu.Name, PageName, 15, false);
                    strSB.AppendLine(textName.Build());
                }
                else
                {
                    strSB.AppendLine(HttpUtility.HtmlEncode(shu.Name));
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                if (m_editId == shu.Id)
                {
                    var textRoom = new clsJQuery.jqTextBox("shu_" + shu.Id + "_room", "text", shu.Room, PageName, 15, false);
                    strSB.AppendLine(textRoom.Build());
                }
                else
                {
                    strSB.AppendLine(HttpUtility.HtmlEncode(shu.Room));
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                var btnEdit = new clsJQuery.jqButton("shu_" + shu.Id + "_edit", "Edit", PageName, false);
                btnEdit.imagePathNormal = "images/HomeSeer/ui/Edit.png";
                btnEdit.toolTip = "Edit this Shutter";
                strSB.AppendLine(btnEdit.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' >");
                var btnDelete = new clsJQuery.jqButton("shu_" + shu.Id + "_delete", "Delete", PageName, false);
                btnDelete.imagePathNormal = "images/HomeSeer/ui/Delete.png";
                btnDelete.toolTip = "Delete this Shutter";
                strSB.AppendLine(btnDelete.Build());
                strSB.AppendLine("</td>");
                strSB.AppendLine("</tr>");
            }

            strSB.AppendLine("</table>");

            return strSB.ToString();
        }

        /// <summary>
        /// Each RGB light spans two to five rows: the On/Off device with its On and Off controls,
        /// an optional Dim device row, then one row per color channel device, one for ColorPicker
        /// and three otherwise. Dimmable, color model, name, group and buttons span all rows, so
        /// the row count computed first must match the rows actually emitted.
        /// </summary>
        private string BuildRGBLightsTab()
        {
            if (m_activeTab != TAB_RGBLIGHTS)
            {
                return "";
            }

            IHSApplication hs = m_objApp.HS;

            var strSB = new StringBuilder();
            strSB.AppendLine("<table cellspacing='0' cellpadding='5'  width='100%'>");
            strSB.AppendLine("<tr><td class='tableheader' colspan='8'>RGB Lights");
            strSB.AppendLine("&nbsp; &nbsp; &nbsp; &nbsp;");
            var btnAddRGBLight = new clsJQuery.jqButton("addrgblight", "Add New RGB Light", PageName, false);
            btnAddRGBLight.imagePathNormal = "images/HomeSeer/ui/Add_Below.png";
            btnAddRGBLight.toolTip = "Add New RGB Light";
            strSB.AppendLine(btnAddRGBLight.Build());
            strSB.AppendLine("</td></tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecolumn' >Dimmable</td>");
            strSB.AppendLine("<td class='tablecolumn' >Color Model</td>");
            strSB.AppendLine("<td class='tablecolumn' >Device Mapping</td>");
            strSB.AppendLine("<td class='tablecolumn' >Controls</td>");
            strSB.AppendLine("<td class='tablecolumn' >Name </td>");
            strSB.AppendLine("<td class='tablecolumn' >Group </td>");
            strSB.AppendLine("<td class='tablecolumn' >Edit </td>");
            strSB.AppendLine("<td class='tablecolumn' >Delete </td>");
            strSB.AppendLine("</tr>");

            foreach (RGBLight rgb in m_objApp.RGBLights)
            {
                // Traces: ColorPicker and not dimmable is main row plus X row, 2. Another color
                // system and dimmable is main, dim, X, Y and Z, 5. Changing which rows are emitted
                // needs the same change here.
                int numberOfRows = rgb.ColorSystem == ColorSystem.ColorPicker ? (rgb.Dimmable ? 3 : 2) : (rgb.Dimmable ? 5 : 4);

                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                // Always rendered but enabled only in edit mode; toggling posts 'dimmable', and
                // the rebuild adds or removes the Dim row along with its rowspan.
                var checkDimmable = new clsJQuery.jqCheckBox("rgb_" + rgb.Id + "_dimmable", "", PageName, true, false);
                checkDimmable.@checked = rgb.Dimmable;
                checkDimmable.enabled = m_editId == rgb.Id;
                strSB.AppendLine(checkDimmable.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                if (m_editId == rgb.Id)
                {
                    var droplistColorSystem = new clsJQuery.jqDropList("rgb_" + rgb.Id + "_colorsystem", PageName, false);
                    foreach (ColorSystem type in Enum.GetValues(typeof(ColorSystem)))
                    {
                        droplistColorSystem.AddItem(type.ToString(), type.ToString(), type == rgb.ColorSystem);
                    }
                    strSB.AppendLine(droplistColorSystem.Build());
                }
                else
                {
                    strSB.AppendLine(rgb.ColorSystem.ToString());
                }

                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                if (m_editId == rgb.Id)
                {
                    var droplistDevice = new clsJQuery.jqDropList("rgb_" + rgb.Id + "_onoffdev", PageName, false);
                    droplistDevice.AddStyle("width: 200px");
                    droplistDevice.AddItem("(Select On/Off Device)", "0", false);
                    foreach (var curKey in m_sortedDeviceList)
                    {
                        droplistDevice.AddItem(curKey.Value, curKey.Key.ToString(), curKey.Key == rgb.OnOffDvRef);
                    }
                    strSB.Append("On/Off:" + droplistDevice.Build());
                }
                else
                {
                    strSB.Append("On/Off: ");
                    if (m_objApp.AllDevices.ContainsKey(rgb.OnOffDvRef))
                    {
                        strSB.Append(m_objApp.AllDevices[rgb.OnOffDvRef]);
                    }
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                // These drop lists are always built, disabled outside edit mode, and filled from
                // the On/Off device's controls; with no device mapped they hold only the
                // placeholder carrying RGBLight.UNKNOWN_CTRL.
                var droplistControlOn = new clsJQuery.jqDropList("rgb_" + rgb.Id + "_ctrlon", PageName, false);
                droplistControlOn.enabled = m_editId == rgb.Id;
                droplistControlOn.AddItem("(Select A Control)", RGBLight.UNKNOWN_CTRL.ToString(), false);
                var droplistControlOff = new clsJQuery.jqDropList("rgb_" + rgb.Id + "_ctrloff", PageName, false);
                droplistControlOff.enabled = m_editId == rgb.Id;
                droplistControlOff.AddItem("(Select A Control)", RGBLight.UNKNOWN_CTRL.ToString(), false);
                var controls = hs.CAPIGetControlEx(rgb.OnOffDvRef, false);
                foreach (var control in controls)
                {
                    droplistControlOn.AddItem(control.Label, control.ControlValue.ToString(), rgb.CtrlOn == control.ControlValue);
                    droplistControlOff.AddItem(control.Label, control.ControlValue.ToString(), rgb.CtrlOff == control.ControlValue);
                }
                strSB.Append("On:&nbsp&nbsp&nbsp" + droplistControlOn.Build());
                strSB.Append("<br>Off:&nbsp&nbsp&nbsp" + droplistControlOff.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                if (m_editId == rgb.Id)
                {
                    var textName = new clsJQuery.jqTextBox("rgb_" + rgb.Id + "_name", "text", rgb.Name, PageName, 15, false);
                    strSB.AppendLine(textName.Build());
                }
                else
                {
                    strSB.AppendLine(HttpUtility.HtmlEncode(rgb.Name));
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                if (m_editId == rgb.Id)
                {
                    var textRoom = new clsJQuery.jqTextBox("rgb_" + rgb.Id + "_room", "text", rgb.Room, PageName, 15, false);
                    strSB.AppendLine(textRoom.Build());
                }
                else
                {
                    strSB.AppendLine(HttpUtility.HtmlEncode(rgb.Room));
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                var btnEdit = new clsJQuery.jqButton("rgb_" + rgb.Id + "_edit", "Edit", PageName, false);
                btnEdit.imagePathNormal = "images/HomeSeer/ui/Edit.png";
                btnEdit.toolTip = "Edit this RGB Light";
                strSB.AppendLine(btnEdit.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left' rowspan='" + numberOfRows + "'>");
                var btnDelete = new clsJQuery.jqButton("rgb_" + rgb.Id + "_delete", "Delete", PageName, false);
                btnDelete.imagePathNormal = "images/HomeSeer/ui/Delete.png";
                btnDelete.toolTip = "Delete this RGB Light";
                strSB.AppendLine(btnDelete.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("</tr>");


                if (rgb.Dimmable)
                {
                    strSB.AppendLine("<tr>");

                    strSB.AppendLine("<td class='tablecell' align='left'>");
                    if (m_editId == rgb.Id)
                    {
                        var droplistDevice = new clsJQuery.jqDropList("rgb_" + rgb.Id + "_dimdev", PageName, false);
                        droplistDevice.AddStyle("width: 200px");
                        droplistDevice.AddItem("(Select Dim Device)", "0", false);
                        foreach (var curKey in m_sortedDeviceList)
                        {
                            droplistDevice.AddItem(curKey.Value, curKey.Key.ToString(), curKey.Key == rgb.DimDvRef);
                        }
                        strSB.Append("Dim:" + droplistDevice.Build());
                    }
                    else
                    {
                        strSB.Append("Dim: ");
                        if (m_objApp.AllDevices.ContainsKey(rgb.DimDvRef))
                        {
                            strSB.Append(m_objApp.AllDevices[rgb.DimDvRef]);
                        }
                    }
                    strSB.AppendLine("</td>");

                    strSB.AppendLine("<td class='tablecell' align='left'>");
                    strSB.AppendLine("</td>");

                    strSB.AppendLine("</tr>");
                }

                // The channel names from RGBLight only feed the placeholder text; the label before
                // each drop list is a single character taken from the ColorSystem member name.
                var strColor1 = RGBLight.GetColorSystemNameX(rgb.ColorSystem);
                var strColor2 = RGBLight.GetColorSystemNameY(rgb.ColorSystem);
                var strColor3 = RGBLight.GetColorSystemNameZ(rgb.ColorSystem);

                strSB.AppendLine("<tr>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                // An empty X name leaves the cell blank, but the row is still emitted, which keeps
                // the count used for the rowspan correct.
                if (!String.IsNullOrEmpty(strColor1))
                {
                    if (m_editId == rgb.Id)
                    {
                        var droplistDevice = new clsJQuery.jqDropList("rgb_" + rgb.Id + "_colorx", PageName, false);
                        droplistDevice.AddStyle("width: 200px");
                        droplistDevice.AddItem("(Select " + strColor1 + " Device)", "0", false);
                        foreach (var curKey in m_sortedDeviceList)
                        {
                            droplistDevice.AddItem(curKey.Value, curKey.Key.ToString(), curKey.Key == rgb.DvRefColorX);
                        }
                        // X, Y and Z rows take characters 0, 1 and 2 of the member name as their
                        // labels. Y and Z rows exist only when the system is not ColorPicker, so
                        // every other member's name needs at least three characters or the indexer
                        // throws.
                        strSB.Append(rgb.ColorSystem.ToString()[0] + ": " + droplistDevice.Build());
                    }
                    else
                    {
                        strSB.Append(rgb.ColorSystem.ToString()[0] + ": ");
                        if (m_objApp.AllDevices.ContainsKey(rgb.DvRefColorX))
                        {
                            strSB.Append(m_objApp.AllDevices[rgb.DvRefColorX]);
                        }
                    }
                }
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                strSB.AppendLine("</td>");

                strSB.AppendLine("</tr>");


                // Only non-ColorPicker systems get the Y and Z rows, matching the extra two rows
                // counted in numberOfRows.
                if (rgb.ColorSystem != ColorSystem.ColorPicker)
                {
                    strSB.AppendLine("<tr>");

                    strSB.AppendLine("<td class='tablecell' align='left'>");
                    if (m_editId == rgb.Id)
                    {
                        var droplistDevice = new clsJQuery.jqDropList("rgb_" + rgb.Id + "_colory", PageName, false);
                        droplistDevice.AddStyle("width: 200px");
                        droplistDevice.AddItem("(Select " + strColor2 + " Device)", "0", false);
                        foreach (var curKey in m_sortedDeviceList)
                        {
                            droplistDevice.AddItem(curKey.Value, curKey.Key.ToString(), curKey.Key == rgb.DvRefColorY);
                        }
                        strSB.Append(rgb.ColorSystem.ToString()[1] + ": " + droplistDevice.Build());
                    }
                    else
                    {
                        strSB.Append(rgb.ColorSystem.ToString()[1] + ": ");
                        if (m_objApp.AllDevices.ContainsKey(rgb.DvRefColorY))
                        {
                            strSB.Append(m_objApp.AllDevices[rgb.DvRefColorY]);
                        }
                    }
                    strSB.AppendLine("</td>");

                    strSB.AppendLine("<td class='tablecell' align='left'>");
                    strSB.AppendLine("</td>");

                    strSB.AppendLine("</tr>");

                    strSB.AppendLine("<tr>");

                    strSB.AppendLine("<td class='tablecell' align='left'>");
                    if (m_editId == rgb.Id)
                    {
                        var droplistDevice = new clsJQuery.jqDropList("rgb_" + rgb.Id + "_colorz", PageName, false);
                        droplistDevice.AddStyle("width: 200px");
                        droplistDevice.AddItem("(Select " + strColor3 + " Device)", "0", false);
                        foreach (var curKey in m_sortedDeviceList)
                        {
                            droplistDevice.AddItem(curKey.Value, curKey.Key.ToString(), curKey.Key == rgb.DvRefColorZ);
                        }
                        strSB.Append(rgb.ColorSystem.ToString()[2] + ": " + droplistDevice.Build());
                    }
                    else
                    {
                        strSB.Append(rgb.ColorSystem.ToString()[2] + ": ");
                        if (m_objApp.AllDevices.ContainsKey(rgb.DvRefColorZ))
                        {
                            strSB.Append(m_objApp.AllDevices[rgb.DvRefColorZ]);
                        }
                    }
                    strSB.AppendLine("</td>");

                    strSB.AppendLine("<td class='tablecell' align='left'>");
                    strSB.AppendLine("</td>");

                    strSB.AppendLine("</tr>");
                }
            }

            strSB.AppendLine("</table>");

            return strSB.ToString();
        }

        /// <summary>
        /// Builds the body of one event group's sliding tab. It ignores m_activeTab and is called
        /// only from postBackProc for 'evg_' keys. A disabled group shows a hint instead of its
        /// events; an enabled one lists each event with a checkbox 'evt_&lt;ref&gt;', whose
        /// postback toggles that single event.
        /// </summary>
        private string BuildEventGroup(int groupId)
        {
            var hs = m_objApp.HS;

            var strSB = new StringBuilder();
            if (m_objApp.IsEventGroupEnabled(groupId))
            {
                strSB.AppendLine("<table cellspacing='0' cellpadding='5'  width='100%'>");

                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td class='tablecolumn' >Event</td>");
                strSB.AppendLine("<td class='tablecolumn' >Enabled</td>");
                strSB.AppendLine("</tr>");

                // A null result from HomeSeer leaves just the header row in the table.
                var events = hs.Event_Info_Group(groupId);
                if (events != null)
                {
                    for (int i = 0; i < events.Length; i++)
                    {
                        strSB.AppendLine("<tr><td class='tablecell'>");
                        strSB.AppendLine(events[i].Event_Name);
                        strSB.AppendLine("</td>");
                        strSB.AppendLine("<td class='tablecell'>");
                        var oEnable = new clsJQuery.jqCheckBox("evt_" + events[i].Event_Ref, "", PageName, true, false);
                        oEnable.@checked = m_objApp.IsEventEnabled(events[i].Event_Ref);
                        strSB.AppendLine(oEnable.Build());
                        strSB.AppendLine("</td></tr>");
                    }
                }

                strSB.AppendLine("</table>");
            }
            else
            {
                strSB.AppendLine("This event group is disabled, tick the checbox on the right to enable it");
            }

            return strSB.ToString();
        }

        /// <summary>
        /// Lists event groups as sliding tabs whose bodies start as empty divs named
        /// 'evg_&lt;id&gt;_div'; the events themselves are filled in by the 'evg_' postback through
        /// BuildEventGroup. Beside each group a checkbox 'evg_&lt;id&gt;_enable' turns the whole
        /// group on or off.
        /// </summary>
        private string BuildEventsTab()
        {
            if (m_activeTab != TAB_EVENTS)
            {
                return "";
            }

            var hs = m_objApp.HS;

            var strSB = new StringBuilder();
            strSB.AppendLine("<table cellspacing='0' cellpadding='5'  width='100%'>");

            strSB.AppendLine("<tr><td class='tablecell' colspan='8'>Untick the events or event groups you don't want to see in ImperiHome</td></tr>");

            var groups = hs.Event_Group_Info_All();
            if (groups != null)
            {
                for (int i = 0; i < groups.Length; i++)
                {
                    // Tab, div and checkbox all carry the group id so the postback can rebuild the
                    // right div from the key alone. Example: group 3 gets tab 'evg_3_tab', div
                    // 'evg_3_div' and checkbox 'evg_3_enable'.
                    var jqEvtGrp = new clsJQuery.jqSlidingTab("evg_" + groups[i].GroupID + "_tab", PageName, false);
                    var sb = new StringBuilder();
                    sb.AppendLine(DivStart("evg_" + groups[i].GroupID + "_div", ""));
                    sb.AppendLine(DivEnd());
                    jqEvtGrp.tab.AddContent(sb.ToString());
                    jqEvtGrp.tab.name = "evg_" + groups[i].GroupID + "_tab";
                    jqEvtGrp.tab.tabName.Selected = groups[i].GroupName;
                    jqEvtGrp.tab.tabName.Unselected = groups[i].GroupName;

                    strSB.AppendLine("<tr><td class='tablecell' colspan='7'>");
                    strSB.AppendLine(jqEvtGrp.Build());

                    strSB.AppendLine("</td>");
                    strSB.AppendLine("<td class='tablecell' style='vertical-align: top; text-align: center; width: 8%'>");
                    var oEnable = new clsJQuery.jqCheckBox("evg_" + groups[i].GroupID + "_enable", "", PageName, true, false);
                    oEnable.@checked = m_objApp.IsEventGroupEnabled(groups[i].GroupID);
                    strSB.AppendLine(oEnable.Build());
                    strSB.AppendLine("</td></tr>");
                }
            }

            strSB.AppendLine("</table>");

            return strSB.ToString();
        }

        private string BuildAutoGenDevicesTab(AutoGenDeviceType type, string idPrefix)
        {
            var strSB = new StringBuilder();
            strSB.AppendLine("<table cellspacing='0' cellpadding='5'  width='100%'>");

            strSB.AppendLine("<tr><td class='tablecell' colspan='2'>Untick the devices you don't want to see in ImperiHome</td></tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecolumn' >Name</td>");
            strSB.AppendLine("<td class='tablecolumn' >Enabled</td>");
            strSB.AppendLine("</tr>");
            // The collection for each kind is indexed by the enum value cast to int, and its
            // entries map a device key to the name shown.
            foreach (var curKey in m_objApp.AllAutoGenDevices[(int)type].OrderBy(keyValue => keyValue.Value))
            {
                strSB.AppendLine("<tr><td class='tablecell'>");
                strSB.AppendLine(curKey.Value);
                strSB.AppendLine("</td>");
                strSB.AppendLine("<td class='tablecell' style='vertical-align: top; text-align: center; width: 8%'>");
                var oEnable = new clsJQuery.jqCheckBox(idPrefix + "_" + curKey.Key + "_enable", "", PageName, true, false);
                oEnable.@checked = m_objApp.IsAutoGenDeviceEnabled(type, curKey.Key);
                strSB.AppendLine(oEnable.Build());
                strSB.AppendLine("</td></tr>");
            }

            strSB.AppendLine("</table>");

            return strSB.ToString();
        }

        /// <summary>
        /// These four tabs differ only in device kind and id prefix; 'ood', 'dim', 'lck' and 'sta'
        /// must match the StartsWith tests in postBackProc that map them back to the same kinds.
        /// </summary>
        private string BuildOnOffDevicesTab()
        {
            if (m_activeTab != TAB_ON_OFF_DEVICES)
            {
                return "";
            }

            return BuildAutoGenDevicesTab(AutoGenDeviceType.OnOffDevice, "ood");
        }

        private string BuildDimmersTab()
        {
            if (m_activeTab != TAB_DIMMERS)
            {
                return "";
            }

            return BuildAutoGenDevicesTab(AutoGenDeviceType.Dimmer, "dim");
        }

        private string BuildDoorLocksTab()
        {
            if (m_activeTab != TAB_DOOR_LOCKS)
            {
                return "";
            }

            return BuildAutoGenDevicesTab(AutoGenDeviceType.DoorLock, "lck");
        }

        private string BuildThermostatsTab()
        {
            if (m_activeTab != TAB_THERMOSTATS)
            {
                return "";
            }

            return BuildAutoGenDevicesTab(AutoGenDeviceType.Thermostat, "sta");
        }

        /// <summary>
        /// Lists Control API client devices by IP with editable port and name, then the speak proxy
        /// settings. New devices are added through the hidden IP textbox dialog, the same flow as
        /// cameras. Volume and forwarding appear only while the speak proxy is enabled; its
        /// checkbox postback rebuilds this tab to show or hide them.
        /// </summary>
        private string BuildControlAPITab()
        {
            if (m_activeTab != TAB_CONTROL_API)
            {
                return "";
            }

            var strSB = new StringBuilder();
            strSB.AppendLine("<table cellspacing='0' cellpadding='5'  width='100%'>");

            strSB.AppendLine("<tr><td class='tablecell' colspan='7'>Note: the Control API is only supported on Android devices</td></tr>");

            strSB.AppendLine("<tr><td class='tableheader' colspan='7'>Control API Devices");
            strSB.AppendLine("&nbsp; &nbsp; &nbsp; &nbsp;");
            var btnAddControlAPIDevice = new clsJQuery.jqButton("addcontrolapidevice", "Add New Device", PageName, false);
            btnAddControlAPIDevice.imagePathNormal = "images/HomeSeer/ui/Add_Below.png";
            btnAddControlAPIDevice.toolTip = "Add New Device";
            m_newControlAPIDeviceTB = new clsJQuery.jqTextBox("newcontrolapidevice", "text", "", PageName, 15, false);
            m_newControlAPIDeviceTB.visible = false;
            m_newControlAPIDeviceTB.dialogCaption = "Enter IP of the device";
            strSB.AppendLine(m_newControlAPIDeviceTB.Build());
            strSB.AppendLine(btnAddControlAPIDevice.Build());
            strSB.AppendLine("</td></tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td class='tablecolumn' >IP Address </td>");
            strSB.AppendLine("<td class='tablecolumn' >Port </td>");
            strSB.AppendLine("<td class='tablecolumn' >Name </td>");
            strSB.AppendLine("<td class='tablecolumn' >Delete </td>");
            strSB.AppendLine("</tr>");

            foreach (var cap in m_objApp.ControlAPIDevices)
            {
                strSB.AppendLine("<tr>");

                strSB.AppendLine("<td class='tablecell' >" + HttpUtility.HtmlEncode(cap.IP) + " </td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                var oPort = new clsJQuery.jqTextBox("cap_" + cap.Id + "_port", "text", cap.Port.ToString(), PageName, 6, false);
                strSB.AppendLine(oPort.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                var oName = new clsJQuery.jqTextBox("cap_" + cap.Id + "_name", "text", cap.Name.ToString(), PageName, 30, false);
                strSB.AppendLine(oName.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("<td class='tablecell' align='left'>");
                var btnDeleteControlAPIDevice = new clsJQuery.jqButton("cap_" + cap.Id + "_delete", "Delete", PageName, false);
                btnDeleteControlAPIDevice.imagePathNormal = "images/HomeSeer/ui/Delete.png";
                btnDeleteControlAPIDevice.toolTip = "Delete this device";
                strSB.AppendLine(btnDeleteControlAPIDevice.Build());
                strSB.AppendLine("</td>");

                strSB.AppendLine("</tr>");
            }

            strSB.AppendLine("<tr><td class='tablecell' colspan='7'>&nbsp; &nbsp; &nbsp; &nbsp;</td></tr>");

            strSB.AppendLine("<tr><td class='tableheader' colspan='7'>Speak Proxy</td></tr>");

            strSB.AppendLine("<tr>");
            strSB.AppendLine("<td  class='tablecell' >Enable Speak Proxy </td><td class='tablecell' colspan='6'>");
            var oSpeakProxy = new clsJQuery.jqCheckBox("enable_speak_proxy", "", PageName, true, false);
            oSpeakProxy.@checked = m_objApp.ActAsSpeakProxy;
            strSB.AppendLine(oSpeakProxy.Build());
            strSB.AppendLine("</td></tr>");

            if (m_objApp.ActAsSpeakProxy)
            {
                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td  class='tablecell' >Volume </td><td class='tablecell' colspan='6'>");
                var oVolume = new clsJQuery.jqDropList("volume", PageName, false);
                // -1 stands for the default volume, then 0 to 100 give 101 percent options, 102
                // items in all; the one equal to SpeakProxyVolume is selected.
                oVolume.AddItem("Default", "-1", m_objApp.SpeakProxyVolume == -1);
                for (int vol = 0; vol <= 100; vol++)
                {
                    oVolume.AddItem(vol + "%", vol.ToString(), m_objApp.SpeakProxyVolume == vol);
                }
                strSB.Append(oVolume.Build());
                strSB.AppendLine("</td></tr>");

                strSB.AppendLine("<tr>");
                strSB.AppendLine("<td  class='tablecell' >Forward Speak Actions to HS Speakers </td><td class='tablecell' colspan='6'>");
                var oForwardSpeak = new clsJQuery.jqCheckBox("forward_speak_actions_to_hs", "", PageName, true, false);
                oForwardSpeak.@checked = m_objApp.ForwardSpeakActionsToHS;
                strSB.AppendLine(oForwardSpeak.Build());
                strSB.AppendLine("</td></tr>");
            }

            strSB.AppendLine("</table>");

            return strSB.ToString();
        }

        /// <summary>
        /// Each changed widget posts back as URL-encoded key/value data. The loop dispatches each
        /// key by exact name first, then by its four-character prefix, so exact names such as
        /// 'port' are never mistaken for prefixed keys. Handlers write through to the app, Logger
        /// or server object and usually queue a rebuilt tab in divToUpdate. The whole loop sits in
        /// one try, so the first exception is logged and stops the remaining keys.
        /// </summary>
        public override string postBackProc(string page, string data, string user, int userRights)
        {
            try
            {
                var parts = HttpUtility.ParseQueryString(data);
                foreach (var p in parts.AllKeys)
                {
                    // The 'id' key and null keys are skipped since no handler below uses them.
                    if (p == null || p == "id")
                        continue;

                    else if (p == "tabs")
                    {
                        // A tab switch drops edit mode, records the new tab and queues all
                        // thirteen divs. Since only the active tab builds content, the old tab's
                        // div is emptied and the new one filled in one response.
                        m_editId = -1;
                        m_activeTab = parts[p];
                        this.divToUpdate.Add(TAB_SETTINGS, BuildSettingsTab());
                        this.divToUpdate.Add(TAB_SECURITY, BuildSecurityTab());
                        this.divToUpdate.Add(TAB_SENSORS, BuildSensorsTab());
                        this.divToUpdate.Add(TAB_MULTISWITCHS, BuildMultiSwitchsTab());
                        this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                        this.divToUpdate.Add(TAB_SHUTTERS, BuildShuttersTab());
                        this.divToUpdate.Add(TAB_CAMERAS, BuildCamerasTab());
                        this.divToUpdate.Add(TAB_EVENTS, BuildEventsTab());
                        this.divToUpdate.Add(TAB_ON_OFF_DEVICES, BuildOnOffDevicesTab());
                        this.divToUpdate.Add(TAB_DIMMERS, BuildDimmersTab());
                        this.divToUpdate.Add(TAB_DOOR_LOCKS, BuildDoorLocksTab());
                        this.divToUpdate.Add(TAB_THERMOSTATS, BuildThermostatsTab());
                        this.divToUpdate.Add(TAB_CONTROL_API, BuildControlAPITab());
                    }
                    ////////////////////////////////////// Settings Tab //////////////////////////////////////
                    else if (p == "usecustomhttpserver")
                    {
                        m_objApp.UseCustomHttpServer = parts[p] == "checked";
                        this.divToUpdate.Add(TAB_SETTINGS, BuildSettingsTab());
                    }
                    else if (p == "port")
                    {
                        // These handlers cast to ISSServerCustom; the fields posting them are
                        // shown only while the custom server is in use.
                        var issServer = m_objApp.ISSServer as ISSServerCustom;
                        issServer.Port = Convert.ToInt32(parts[p]);
                        this.divToUpdate.Add(TAB_SETTINGS, BuildSettingsTab());
                    }
                    else if (p == "sslport")
                    {
                        var issServer = m_objApp.ISSServer as ISSServerCustom;
                        issServer.SslPort = Convert.ToInt32(parts[p]);
                        this.divToUpdate.Add(TAB_SETTINGS, BuildSettingsTab());
                    }
                    else if (p == "sslenabled")
                    {
                        var issServer = m_objApp.ISSServer as ISSServerCustom;
                        issServer.SslEnabled = parts[p] == "checked";
                        this.divToUpdate.Add(TAB_SETTINGS, BuildSettingsTab());
                    }
                    else if (p == "username")
                    {
                        var issServer = m_objApp.ISSServer as ISSServerCustom;
                        issServer.Username = parts[p];
                        this.divToUpdate.Add(TAB_SETTINGS, BuildSettingsTab());
                    }
                    else if (p == "password")
                    {
                        var issServer = m_objApp.ISSServer as ISSServerCustom;
                        issServer.Password = parts[p];
                        this.divToUpdate.Add(TAB_SETTINGS, BuildSettingsTab());
                    }
                    else if (p == "stop_server")
                    {
                        m_objApp.ISSServer.Stop();
                        this.divToUpdate.Add(TAB_SETTINGS, BuildSettingsTab());
                    }
                    else if (p == "start_server")
                    {
                        m_objApp.ISSServer.Start();
                        this.divToUpdate.Add(TAB_SETTINGS, BuildSettingsTab());
                    }
                    else if (p == "rebuild_cache")
                    {
                        // Device list first, then the cache; no tab is rebuilt afterwards.
                        m_objApp.RebuildListOfAllDevices();
                        m_objApp.ISSCache.Build();
                    }
                    else if (p == "loglevel")
                    {
                        // The posted text is the enum's integer as written by the Settings drop
                        // list; non-numeric text throws and leaves the level unchanged.
                        Logger.LogLevel = (Logger.ELogLevel)Convert.ToInt32(parts[p]);
                    }
                    else if (p == "fileloglevel")
                    {
                        Logger.FileLogLevel = (Logger.ELogLevel)Convert.ToInt32(parts[p]);
                    }
                    else if (p == "logtofileenabled")
                    {
                        Logger.LogToFileEnabled = parts[p] == "checked";
                        this.divToUpdate.Add(TAB_SETTINGS, BuildSettingsTab());
                    }
                    else if (p == "groupby")
                    {
                        m_objApp.GroupDevicesBy = parts[p];
                    }
                    else if (p == "eventsenabledbydefault")
                    {
                        m_objApp.EventsEnabledByDefault = parts[p] == "checked";
                        this.divToUpdate.Add(TAB_EVENTS, BuildEventsTab());
                    }
                    else if (p == "onoffdevicesenabledbydefault")
                    {
                        m_objApp.OnOffDevicesEnabledByDefault = parts[p] == "checked";
                        this.divToUpdate.Add(TAB_ON_OFF_DEVICES, BuildOnOffDevicesTab());
                    }
                    else if (p == "dimmersenabledbydefault")
                    {
                        m_objApp.DimmerEnabledByDefault = parts[p] == "checked";
                        this.divToUpdate.Add(TAB_DIMMERS, BuildDimmersTab());
                    }
                    else if (p == "doorlocksenabledbydefault")
                    {
                        m_objApp.DoorLocksEnabledByDefault = parts[p] == "checked";
                        this.divToUpdate.Add(TAB_DOOR_LOCKS, BuildDoorLocksTab());
                    }
                    else if (p == "thermostatsenabledbydefault")
                    {
                        m_objApp.ThermostatEnabledByDefault = parts[p] == "checked";
                        this.divToUpdate.Add(TAB_THERMOSTATS, BuildThermostatsTab());
                    }
                    ////////////////////////////////////// Add buttons //////////////////////////////////////
                    else if (p == "addsensor")
                    {
                        // Each add button creates an item through the app and stores the returned
                        // id in m_editId, so the new row opens in edit mode when its tab is
                        // rebuilt.
                        m_editId = m_objApp.AddNewSensor();
                        this.divToUpdate.Add(TAB_SENSORS, BuildSensorsTab());
                    }
                    else if (p == "addsecuritydevice")
                    {
                        m_editId = m_objApp.AddNewSecurityDevice();
                        this.divToUpdate.Add(TAB_SECURITY, BuildSecurityTab());
                    }
                    else if (p == "addmultiswitch")
                    {
                        m_editId = m_objApp.AddNewMultiSwitch();
                        this.divToUpdate.Add(TAB_MULTISWITCHS, BuildMultiSwitchsTab());
                    }
                    else if (p == "addrgblight")
                    {
                        m_editId = m_objApp.AddNewRGBLight();
                        this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                    }
                    else if (p == "addshutter")
                    {
                        m_editId = m_objApp.AddNewShutter();
                        this.divToUpdate.Add(TAB_SHUTTERS, BuildShuttersTab());
                    }
                    ////////////////////////////////////// Cameras Tab//////////////////////////////////////
                    else if (p == "addcamera")
                    {
                        // Opens the hidden textbox's dialog, whose id is the textbox id plus
                        // 'dialog'; the name typed there arrives in a later postback as
                        // 'newcamera'.
                        this.pageCommands.Add("opendialog", m_newCameraTB.id + "dialog");
                    }
                    else if (p == "newcamera")
                    {
                        // Blank or whitespace-only names are ignored and nothing is rebuilt.
                        if (!String.IsNullOrWhiteSpace(parts[p]))
                        {
                            var newCam = new Camera(parts[p], 0);
                            m_objApp.AddCamera(newCam);
                            this.divToUpdate.Add(TAB_CAMERAS, BuildCamerasTab());
                        }
                    }
                    ////////////////////////////////////// Control API Tab //////////////////////////////////////
                    else if (p == "addcontrolapidevice")
                    {
                        this.pageCommands.Add("opendialog", m_newControlAPIDeviceTB.id + "dialog");
                    }
                    else if (p == "newcontrolapidevice")
                    {
                        // Any non-blank text is passed on as the IP; no format check happens here.
                        if (!String.IsNullOrWhiteSpace(parts[p]))
                        {
                            m_objApp.AddControlAPIDevice(parts[p]);
                            this.divToUpdate.Add(TAB_CONTROL_API, BuildControlAPITab());
                        }
                    }
                    else if (p == "enable_speak_proxy")
                    {
                        // Compared after Trim and ToLower, unlike the Settings checkboxes, which
                        // compare with 'checked' exactly.
                        m_objApp.ActAsSpeakProxy = parts[p].Trim().ToLower() == "checked";
                        this.divToUpdate.Add(TAB_CONTROL_API, BuildControlAPITab());
                    }
                    else if (p == "forward_speak_actions_to_hs")
                    {
                        m_objApp.ForwardSpeakActionsToHS = parts[p].Trim().ToLower() == "checked";
                    }
                    else if (p == "volume")
                    {
                        // Receives the drop list value: -1 for default or 0 to 100.
                        m_objApp.SpeakProxyVolume = Convert.ToInt32(parts[p]);
                    }
                    ////////////////////////////////////// Event Groups Tab //////////////////////////////////////
                    else if (p.StartsWith("evg_"))
                    {
                        // Example 'evg_3_enable': idx is 5, group id 3 and suffix 'enable', which
                        // stores the flag and rebuilds the group's div. Any other suffix, such as
                        // the sliding tab's own 'evg_3_tab', only refreshes that div, which is how
                        // a group's events get loaded.
                        var idx = p.LastIndexOf("_");
                        var groupId = Convert.ToInt32(p.Substring(4, idx - 4));
                        if (p.Substring(idx + 1) == "enable")
                        {
                            m_objApp.SetEventGroupEnabled(groupId, parts[p] == "checked");
                            var div = "evg_" + groupId + "_div";
                            this.divToUpdate.Add(div, BuildEventGroup(groupId));
                        }
                        else
                        {
                            var div = "evg_" + groupId + "_div";
                            this.divToUpdate.Add(div, BuildEventGroup(groupId));
                        }
                    }
                    else if (p.StartsWith("evt_"))
                    {
                        // Example 'evt_42' gives event ref 42; nothing is rebuilt, since the
                        // checkbox already shows the new state.
                        var evtId = Convert.ToInt32(p.Substring(4));
                        m_objApp.SetEventEnabled(evtId, parts[p] == "checked");
                    }
                    else if (p.StartsWith("ood_"))
                    {
                        // Example 'ood_17_enable': idx is 6 and device id 17; the suffix after the
                        // last underscore isn't checked. The three branches below follow the same
                        // parse with their own kinds.
                        var idx = p.LastIndexOf("_");
                        var deviceId = Convert.ToInt32(p.Substring(4, idx - 4));
                        m_objApp.SetAutoGenDeviceEnabled(AutoGenDeviceType.OnOffDevice, deviceId, parts[p] == "checked");
                    }
                    else if (p.StartsWith("dim_"))
                    {
                        var idx = p.LastIndexOf("_");
                        var deviceId = Convert.ToInt32(p.Substring(4, idx - 4));
                        m_objApp.SetAutoGenDeviceEnabled(AutoGenDeviceType.Dimmer, deviceId, parts[p] == "checked");
                    }
                    else if (p.StartsWith("lck_"))
                    {
                        var idx = p.LastIndexOf("_");
                        var deviceId = Convert.ToInt32(p.Substring(4, idx - 4));
                        m_objApp.SetAutoGenDeviceEnabled(AutoGenDeviceType.DoorLock, deviceId, parts[p] == "checked");
                    }
                    else if (p.StartsWith("sta_"))
                    {
                        var idx = p.LastIndexOf("_");
                        var deviceId = Convert.ToInt32(p.Substring(4, idx - 4));
                        m_objApp.SetAutoGenDeviceEnabled(AutoGenDeviceType.Thermostat, deviceId, parts[p] == "checked");
                    }
                    ////////////////////////////////////// Security Tab //////////////////////////////////////
                    else if (p.StartsWith("sec_"))
                    {
                        // Example 'sec_5_statusok': idx is 5, id 5 and attribute 'statusok'.
                        // Attributes matching none of the branches are ignored.
                        var idx = p.LastIndexOf("_");
                        var id = Convert.ToInt32(p.Substring(4, idx - 4));

                        var att = p.Substring(idx + 1);
                        if (att == "delete")
                        {
                            m_objApp.DeleteSecurityDevice(id);
                            this.divToUpdate.Add(TAB_SECURITY, BuildSecurityTab());
                        }
                        else if (att == "edit")
                        {
                            // Clicking Edit on the row being edited closes it; on any other row it
                            // moves edit mode there.
                            if (m_editId == id)
                                m_editId = -1;
                            else
                                m_editId = id;
                            this.divToUpdate.Add(TAB_SECURITY, BuildSecurityTab());
                        }
                        else if (att == "name")
                        {
                            m_objApp.SetSecurityDeviceName(id, parts[p]);
                            this.divToUpdate.Add(TAB_SECURITY, BuildSecurityTab());
                        }
                        else if (att == "room")
                        {
                            m_objApp.SetSecurityDeviceRoom(id, parts[p]);
                            this.divToUpdate.Add(TAB_SECURITY, BuildSecurityTab());
                        }
                        else if (att == "type")
                        {
                            // Enum.Parse accepts the member name written as the option value; an
                            // unknown name throws and is logged.
                            m_objApp.SetSecurityDeviceType(id, (ISSDeviceType)Enum.Parse(typeof(ISSDeviceType), parts[p]));
                            this.divToUpdate.Add(TAB_SECURITY, BuildSecurityTab());
                        }
                        else if (att == "device1")
                        {
                            m_objApp.SetSecurityDeviceDevice(id, 1, Convert.ToInt32(parts[p]));
                            this.divToUpdate.Add(TAB_SECURITY, BuildSecurityTab());
                        }
                        else if (att == "device2")
                        {
                            m_objApp.SetSecurityDeviceDevice(id, 2, Convert.ToInt32(parts[p]));
                            this.divToUpdate.Add(TAB_SECURITY, BuildSecurityTab());
                        }
                        else if (att == "statusok")
                        {
                            // Status values are doubles like the HomeSeer pair values; the
                            // placeholder's '-1' is stored as -1.
                            m_objApp.SetSecurityDeviceStatusOK(id, Convert.ToDouble(parts[p]));
                            this.divToUpdate.Add(TAB_SECURITY, BuildSecurityTab());
                        }
                        else if (att == "statusalarm")
                        {
                            m_objApp.SetSecurityDeviceStatusAlarm(id, Convert.ToDouble(parts[p]));
                            this.divToUpdate.Add(TAB_SECURITY, BuildSecurityTab());
                        }
                    }
                    ////////////////////////////////////// Sensors Tab //////////////////////////////////////
                    else if (p.StartsWith("sen_"))
                    {
                        var idx = p.LastIndexOf("_");
                        var id = Convert.ToInt32(p.Substring(4, idx - 4));

                        var att = p.Substring(idx + 1);
                        if (att == "delete")
                        {
                            m_objApp.DeleteSensor(id);
                            this.divToUpdate.Add(TAB_SENSORS, BuildSensorsTab());
                        }
                        else if (att == "edit")
                        {
                            if (m_editId == id)
                                m_editId = -1;
                            else
                                m_editId = id;
                            this.divToUpdate.Add(TAB_SENSORS, BuildSensorsTab());
                        }
                        else if (att == "name")
                        {
                            m_objApp.SetSensorName(id, parts[p]);
                            this.divToUpdate.Add(TAB_SENSORS, BuildSensorsTab());
                        }
                        else if (att == "room")
                        {
                            m_objApp.SetSensorRoom(id, parts[p]);
                            this.divToUpdate.Add(TAB_SENSORS, BuildSensorsTab());
                        }
                        else if (att == "type")
                        {
                            // The rebuild after a type change recomputes NumberOfDeviceNeeded, so
                            // the second device row can appear or disappear.
                            m_objApp.SetSensorType(id, (ISSDeviceType)Enum.Parse(typeof(ISSDeviceType), parts[p]));
                            this.divToUpdate.Add(TAB_SENSORS, BuildSensorsTab());
                        }
                        else if (att == "device1")
                        {
                            m_objApp.SetSensorDevice(id, 1, Convert.ToInt32(parts[p]));
                            this.divToUpdate.Add(TAB_SENSORS, BuildSensorsTab());
                        }
                        else if (att == "device2")
                        {
                            m_objApp.SetSensorDevice(id, 2, Convert.ToInt32(parts[p]));
                            this.divToUpdate.Add(TAB_SENSORS, BuildSensorsTab());
                        }
                        else if (att == "unit1")
                        {
                            m_objApp.SetSensorUnit(id, 1, parts[p]);
                            this.divToUpdate.Add(TAB_SENSORS, BuildSensorsTab());
                        }
                        else if (att == "unit2")
                        {
                            m_objApp.SetSensorUnit(id, 2, parts[p]);
                            this.divToUpdate.Add(TAB_SENSORS, BuildSensorsTab());
                        }
                        else if (att == "stringstatus")
                        {
                            m_objApp.SetSensorStringStatus(id, parts[p].Trim().ToLower() == "checked");
                            this.divToUpdate.Add(TAB_SENSORS, BuildSensorsTab());
                        }
                        else if (att == "graphable1")
                        {
                            m_objApp.SetSensorGraphable(id, 1, parts[p].Trim().ToLower() == "checked");
                            this.divToUpdate.Add(TAB_SENSORS, BuildSensorsTab());
                        }
                    }
                    ////////////////////////////////////// Multi Switchs Tab //////////////////////////////////////
                    else if (p.StartsWith("mul_"))
                    {
                        // Example 'mul_7_control_2.5': the text after 'mul_' is '7_control_2.5',
                        // its first underscore is at 1, so id is 7 and attribute 'control_2.5'.
                        // Splitting at the last underscore, as other tabs do, would give attribute
                        // '2.5' instead.
                        var index = p.Substring(4).IndexOf("_");
                        var id = Convert.ToInt32(p.Substring(4, index));

                        var att = p.Substring(4 + index + 1);
                        if (att == "delete")
                        {
                            m_objApp.DeleteMultiSwitch(id);
                            this.divToUpdate.Add(TAB_MULTISWITCHS, BuildMultiSwitchsTab());
                        }
                        else if (att == "edit")
                        {
                            if (m_editId == id)
                                m_editId = -1;
                            else
                                m_editId = id;
                            this.divToUpdate.Add(TAB_MULTISWITCHS, BuildMultiSwitchsTab());
                        }
                        else if (att == "name")
                        {
                            m_objApp.SetMultiSwitchName(id, parts[p]);
                            this.divToUpdate.Add(TAB_MULTISWITCHS, BuildMultiSwitchsTab());
                        }
                        else if (att == "room")
                        {
                            m_objApp.SetMultiSwitchRoom(id, parts[p]);
                            this.divToUpdate.Add(TAB_MULTISWITCHS, BuildMultiSwitchsTab());
                        }
                        else if (att == "device")
                        {
                            m_objApp.SetMultiSwitchDevice(id, Convert.ToInt32(parts[p]));
                            this.divToUpdate.Add(TAB_MULTISWITCHS, BuildMultiSwitchsTab());
                        }
                        else if (att.StartsWith("control_"))
                        {
                            // Skips the eight characters of 'control_' to read the value back;
                            // Double.Parse and the string concatenation that built the id both use
                            // the current culture's number format.
                            var controlValue = Double.Parse(att.Substring(8));
                            m_objApp.SetMultiSwitchControlHidden(id, controlValue, parts[p].Trim().ToLower() != "checked");
                            this.divToUpdate.Add(TAB_MULTISWITCHS, BuildMultiSwitchsTab());
                        }
                    }
                    ////////////////////////////////////// RGB Lights Tab //////////////////////////////////////
                    else if (p.StartsWith("rgb_"))
                    {
                        // Example 'rgb_9_colorx': idx is 5, id 9 and attribute 'colorx'.
                        var idx = p.LastIndexOf("_");
                        var id = Convert.ToInt32(p.Substring(4, idx - 4));

                        var att = p.Substring(idx + 1);
                        if (att == "delete")
                        {
                            m_objApp.DeleteRGBLight(id);
                            this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                        }
                        else if (att == "edit")
                        {
                            if (m_editId == id)
                                m_editId = -1;
                            else
                                m_editId = id;
                            this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                        }
                        else if (att == "name")
                        {
                            m_objApp.SetRGBLightName(id, parts[p]);
                            this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                        }
                        else if (att == "room")
                        {
                            m_objApp.SetRGBLightRoom(id, parts[p]);
                            this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                        }
                        else if (att == "onoffdev")
                        {
                            m_objApp.SetRGBLightOnOffDevice(id, Convert.ToInt32(parts[p]));
                            this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                        }
                        else if (att == "ctrlon")
                        {
                            m_objApp.SetRGBLightOnCtrl(id, Convert.ToDouble(parts[p]));
                            this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                        }
                        else if (att == "ctrloff")
                        {
                            m_objApp.SetRGBLightOffCtrl(id, Convert.ToDouble(parts[p]));
                            this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                        }
                        else if (att == "dimmable")
                        {
                            m_objApp.SetRGBLightDimmable(id, parts[p].Trim().ToLower() == "checked");
                            this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                        }
                        else if (att == "dimdev")
                        {
                            m_objApp.SetRGBLightDimDevice(id, Convert.ToInt32(parts[p]));
                            this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                        }
                        else if (att == "colorsystem")
                        {
                            // Changing the color system changes the row count on rebuild, adding
                            // or removing the Y and Z rows.
                            m_objApp.SetRGBLightColorSystem(id, (ColorSystem)(Enum.Parse(typeof(ColorSystem), parts[p])));
                            this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                        }
                        else if (att == "colorx")
                        {
                            m_objApp.SetRGBLightColorXDevice(id, Convert.ToInt32(parts[p]));
                            this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                        }
                        else if (att == "colory")
                        {
                            m_objApp.SetRGBLightColorYDevice(id, Convert.ToInt32(parts[p]));
                            this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                        }
                        else if (att == "colorz")
                        {
                            m_objApp.SetRGBLightColorZDevice(id, Convert.ToInt32(parts[p]));
                            this.divToUpdate.Add(TAB_RGBLIGHTS, BuildRGBLightsTab());
                        }
                    }
                    //////////////////////////////////////// Shutter Tab //////////////////////////////////
                    else if (p.StartsWith("shu_"))
                    {
                        // Example 'shu_2_ctrlopen': idx is 5, id 2 and attribute 'ctrlopen'.
                        var idx = p.LastIndexOf("_");
                        var id = Convert.ToInt32(p.Substring(4, idx - 4));

                        var att = p.Substring(idx + 1);
                        if (att == "delete")
                        {
                            m_objApp.DeleteShutter(id);
                            this.divToUpdate.Add(TAB_SHUTTERS, BuildShuttersTab());
                        }
                        else if (att == "edit")
                        {
                            if (m_editId == id)
                                m_editId = -1;
                            else
                                m_editId = id;
                            this.divToUpdate.Add(TAB_SHUTTERS, BuildShuttersTab());
                        }
                        else if (att == "name")
                        {
                            m_objApp.SetShutterName(id, parts[p]);
                            this.divToUpdate.Add(TAB_SHUTTERS, BuildShuttersTab());
                        }
                        else if (att == "room")
                        {
                            m_objApp.SetShutterRoom(id, parts[p]);
                            this.divToUpdate.Add(TAB_SHUTTERS, BuildShuttersTab());
                        }
                        else if (att == "dev")
                        {
                            m_objApp.SetShutterDevice(id, Convert.ToInt32(parts[p]));
                            this.divToUpdate.Add(TAB_SHUTTERS, BuildShuttersTab());
                        }
                        else if (att == "ctrlopen")
                        {
                            // Open and Close share SetShutterPulseControl, told apart by the
                            // boolean; Stop and Set Level have their own setters.
                            m_objApp.SetShutterPulseControl(id, true, Convert.ToDouble(parts[p]));
                            this.divToUpdate.Add(TAB_SHUTTERS, BuildShuttersTab());
                        }
                        else if (att == "ctrlclose")
                        {
                            m_objApp.SetShutterPulseControl(id, false, Convert.ToDouble(parts[p]));
                            this.divToUpdate.Add(TAB_SHUTTERS, BuildShuttersTab());
                        }
                        else if (att == "ctrlstop")
                        {
                            m_objApp.SetShutterStopControl(id, Convert.ToDouble(parts[p]));
                            this.divToUpdate.Add(TAB_SHUTTERS, BuildShuttersTab());
                        }
                        else if (att == "ctrlsetlevel")
                        {
                            m_objApp.SetShutterSetLevelControl(id, Convert.ToDouble(parts[p]));
                            this.divToUpdate.Add(TAB_SHUTTERS, BuildShuttersTab());
                        }
                    }
                    ////////////////////////////////////// Cameras Tab //////////////////////////////////////
                    else if (p.StartsWith("cam_"))
                    {
                        // Example 'cam_4_localjpegurl': idx is 5, id 4 and attribute
                        // 'localjpegurl'.
                        var idx = p.LastIndexOf("_");
                        var id = Convert.ToInt32(p.Substring(4, idx - 4));

                        var att = p.Substring(idx + 1);
                        if (att == "deletecamera")
                        {
                            m_objApp.DeleteCamera(id);
                            this.divToUpdate.Add(TAB_CAMERAS, BuildCamerasTab());
                        }
                        else if (att == "room")
                        {
                            m_objApp.SetCameraRoom(id, parts[p]);
                            this.divToUpdate.Add(TAB_CAMERAS, BuildCamerasTab());
                        }
                        else if (att == "localjpegurl")
                        {
                            m_objApp.SetCameraLocalJpegUrl(id, parts[p]);
                            this.divToUpdate.Add(TAB_CAMERAS, BuildCamerasTab());
                        }
                        else if (att == "localmjpegurl")
                        {
                            m_objApp.SetCameraLocalMjpegUrl(id, parts[p]);
                            this.divToUpdate.Add(TAB_CAMERAS, BuildCamerasTab());
                        }
                        else if (att == "remotejpegurl")
                        {
                            m_objApp.SetCameraRemoteJpegUrl(id, parts[p]);
                            this.divToUpdate.Add(TAB_CAMERAS, BuildCamerasTab());
                        }
                        else if (att == "remotemjpegurl")
                        {
                            m_objApp.SetCameraRemoteMjpegUrl(id, parts[p]);
                            this.divToUpdate.Add(TAB_CAMERAS, BuildCamerasTab());
                        }
                        else if (att == "login")
                        {
                            m_objApp.SetCameraLogin(id, parts[p]);
                            this.divToUpdate.Add(TAB_CAMERAS, BuildCamerasTab());
                        }
                        else if (att == "password")
                        {
                            m_objApp.SetCameraPassword(id, parts[p]);
                            this.divToUpdate.Add(TAB_CAMERAS, BuildCamerasTab());
                        }
                    }
                    else if (p.StartsWith("cap_"))
                    {
                        // Example 'cap_2_port': idx is 5, id 2 and attribute 'port'; the port text
                        // goes through Convert.ToInt32.
                        var idx = p.LastIndexOf("_");
                        var id = Convert.ToInt32(p.Substring(4, idx - 4));

                        var att = p.Substring(idx + 1);
                        if (att == "delete")
                        {
                            m_objApp.DeleteControlAPIDevice(id);
                            this.divToUpdate.Add(TAB_CONTROL_API, BuildControlAPITab());
                        }
                        else if (att == "name")
                        {
                            m_objApp.SetControlAPIDeviceName(id, parts[p]);
                            this.divToUpdate.Add(TAB_CONTROL_API, BuildControlAPITab());
                        }
                        else if (att == "port")
                        {
                            m_objApp.SetControlAPIDevicePort(id, Convert.ToInt32(parts[p]));
                            this.divToUpdate.Add(TAB_CONTROL_API, BuildControlAPITab());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged the same way as in GetPagePlugin; the exception stops the key loop but
                // not the response.
                Logger.LogError(ex.Message);
                Logger.LogDebug(ex.StackTrace);
            }

            // Reached on both the success and failure paths, after any divs and page commands were
            // queued, and its result is returned to the caller.
            return base.postBackProc(page, data, user, userRights);
        }
    }
}
