/*
 * Drives a Plugin through its config page the way HomeSeer does: fetch the page, post a tab
 * switch, then post one "id=value" per control, reading back the returned tab HTML from the
 * answer's "divs". Each test checks a change in up to three places: the INI file through
 * plugin.Ini or the INI section, the device list served by plugin.Device and the room ids from
 * Rooms. Settings tests also call the ISS HTTP API directly through Get to see which servers,
 * ports and logins are live. The last test disposes a Plugin and opens a new one on the same
 * directory to check what persists.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HSPI_ImperiHome.Tests
{
    // The config page as HomeSeer serves it: GET the page, switch to a tab, post each control's "id=value"
    public class ConfigPageTests
    {
        /// <summary>
        /// One client is shared by all tests; accepting any server certificate lets the HTTPS
        /// request on the ISS SSL port succeed whatever certificate that server presents.
        /// </summary>
        private static readonly HttpClient s_http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator });

        /// <summary>
        /// The page is fetched before the tab switch, matching the order the page itself uses; the
        /// caller owns the Plugin and must dispose it.
        /// </summary>
        private static Plugin Open(string tab)
        {
            var plugin = new Plugin();
            plugin.Page();
            plugin.Post("tabs=" + tab);
            return plugin;
        }

        /// <summary>
        /// Only the value is escaped, so spaces, '&amp;', '=' or '°' in it cannot split the form
        /// body; "Front Door" goes out as "Front%20Door". With a div name, the result is that tab's
        /// HTML from the answer, otherwise null.
        /// </summary>
        private static string Set(Plugin plugin, string id, string value, string div = null)
        {
            var answer = plugin.Post(id + "=" + Uri.EscapeDataString(value));
            return div == null ? null : (string)answer["divs"][div];
        }

        // posts "att=value" for each control whose id starts with prefix
        private static void SetAll(Plugin plugin, string prefix, params string[] values)
        {
            // Each entry is cut at '=' and only the first two pieces are used: "name=Strip" with
            // prefix "rgb_3_" posts rgb_3_name=Strip, and an entry with no '=' throws
            // IndexOutOfRangeException.
            foreach (var value in values)
            {
                Set(plugin, prefix + value.Split('=')[0], value.Split('=')[1]);
            }
        }

        /// <summary>
        /// Room ids carry a prefix: "L" plus a location name, or "G" plus an event group id, as the
        /// assertions below rely on.
        /// </summary>
        private static string[] Rooms(Plugin plugin) => plugin.Iss("rooms")["rooms"].Select(r => (string)r["id"]).ToArray();

        /// <summary>
        /// Values come back in the order of keys; a key that no param has makes First throw, which
        /// fails the test.
        /// </summary>
        private static string[] Params(JObject device, params string[] keys) => keys.Select(k => (string)device["params"].First(p => (string)p["key"] == k)["value"]).ToArray();

        /// <summary>
        /// Per-device INI keys are "id###key", so id 3 and "type" read key "3###type" from the
        /// section.
        /// </summary>
        private static string[] Ini(Plugin plugin, string section, int id, params string[] keys) => keys.Select(k => plugin.Ini(section, id + "###" + k)).ToArray();

        // the device's name and room in /issapi, and its room among the rooms
        private static void Listed(Plugin plugin, string issId, string name, string room)
        {
            var device = plugin.Device(issId);
            // The room is expected as "L" plus the room name, e.g. "Entrance" gives "LEntrance".
            Assert.Equal(new[] { name, "L" + room }, new[] { (string)device["name"], (string)device["room"] });
            Assert.Contains("L" + room, Rooms(plugin));
        }

        // Delete takes it off the page, the INI, /issapi and its room off the rooms
        private static void Deleted(Plugin plugin, string tab, string prefix, int id, string button, string section, string issId, string room)
        {
            // Posting the delete button returns the redrawn tab, which must no longer hold any
            // control id starting "prefix_id_", e.g. "sec_5_".
            Assert.DoesNotContain($"{prefix}_{id}_", Set(plugin, $"{prefix}_{id}_{button}", "Delete", tab));
            // No "id###" key may remain in the section for the deleted device.
            Assert.DoesNotContain(id + "###", plugin.HS.GetINISection(section, plugin.App.IniFile));
            Assert.Null(plugin.Device(issId));
            Assert.DoesNotContain("L" + room, Rooms(plugin));
        }

        // status code and body
        private static string Get(string url, string login = "")
        {
            // A Basic header is always sent; the default empty login encodes to empty credentials,
            // which the ISS server answers with 401.
            var request = new HttpRequestMessage(HttpMethod.Get, url) { Headers = { Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(login))) } };
            // Send throws HttpRequestException when nothing listens on the port, which the
            // stopped-server assertions depend on.
            var response = s_http.Send(request);
            // The status code is prepended to the body, e.g. "401 ...", so callers test the status
            // with StartsWith.
            return (int)response.StatusCode + " " + response.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void PageOpensWithItsTabsAndATabSwitchShowsThatTab()
        {
            using var plugin = new Plugin();
            string page = plugin.Page();
            foreach (var title in new[] { "Settings", "Security Devices", "Sensors", "Multi Switchs", "RGB Lights", "Shutters", "Cameras", "Events", "On/Off Devices", "Dimmers", "Door Locks", "Thermostats", "Control API" })
            {
                Assert.Contains(">" + title + "</button>", page);
            }
            Assert.Contains("id='usecustomhttpserver'", page);
            var answer = plugin.Post("tabs=sensors");
            // A tab switch answers with a div per tab: the chosen one filled, settings here empty.
            Assert.Contains("id='addsensor'", (string)answer["divs"]["sensors"]);
            Assert.Equal("", (string)answer["divs"]["settings"]);
        }

        [Fact]
        public void SettingsRunTheIssServerAsSet()
        {
            using var plugin = Open("settings");
            int port = Plugin.FreePort(), sslPort = Plugin.FreePort();
            string api = $"http://127.0.0.1:{port}/issapi/system";
            // The settings tab comes back with the new port as the port box's value.
            Assert.Contains($"name='port' size='8' value='{port}'", Set(plugin, "port", port.ToString(), "settings"));
            // The SSL port is set before SSL is enabled, so the redrawn settings show the URL with
            // that port.
            Set(plugin, "sslport", sslPort.ToString());
            Assert.Contains($":{sslPort}/issapi", Set(plugin, "sslenabled", "checked", "settings"));
            SetAll(plugin, "", "username=bob", "password=pw");
            Assert.Equal(new[] { port.ToString(), "True", sslPort.ToString(), "bob", "pw" }, new[] { "port", "ssl_enabled", "ssl_port", "username", "password" }.Select(k => plugin.Ini("ISS", k)));
            // Without the username and password set above, the API refuses the request.
            Assert.StartsWith("401", Get(api));
            Assert.Contains("apiversion", Get(api, "bob:pw"));
            Assert.Contains("apiversion", Get($"https://127.0.0.1:{sslPort}/issapi/system", "bob:pw"));

            Assert.Contains("ISS Server is NOT running", Set(plugin, "stop_server", "Stop", "settings"));
            // Once stopped, the port refuses connections rather than answering.
            Assert.ThrowsAny<HttpRequestException>(() => Get(api));
            Assert.Contains("ISS Server is running", Set(plugin, "start_server", "Start", "settings"));
            Assert.Contains("apiversion", Get(api, "bob:pw"));

            // or the ISS API through HomeSeer's own web server
            Assert.Contains("/ImperiHomeISS", Set(plugin, "usecustomhttpserver", "unchecked", "settings"));
            Assert.Equal("False", plugin.Ini("GENERAL", "use_custom_http_server"));
            Assert.ThrowsAny<HttpRequestException>(() => Get(api));
            Assert.Contains("\"D1\"", Get($"http://127.0.0.1:{plugin.WebPort}/ImperiHomeISS/devices"));
            Assert.Contains("ISS Server is running", Set(plugin, "usecustomhttpserver", "checked", "settings"));
            Assert.Contains("apiversion", Get(api, "bob:pw"));
        }

        [Fact]
        public void SettingsGroupByAndEnabledByDefaultShapeTheDevicesAndRooms()
        {
            using var plugin = Open("settings");
            Set(plugin, "groupby", "location2");
            Assert.Equal("location2", plugin.Ini("DEVICES", "group_by"));
            // The device's room is checked only after Rebuild, which regroups it by location2,
            // here "Ground Floor".
            Set(plugin, "rebuild_cache", "Rebuild");
            Assert.Equal("LGround Floor", (string)plugin.Device("D1")["room"]);
            Assert.Contains("<option value='location2' selected>", Set(plugin, "tabs", "settings", "settings"));

            // Each tuple is a tab id, the ref of a device from that tab and its INI key prefix;
            // unticking "enabled by default" drops device D{ref} from /issapi.
            foreach (var (id, dvRef, key) in new[] { ("onoffdevices", 4, "onoffdevice"), ("dimmers", 2, "dimmer"), ("doorlocks", 3, "doorlock"), ("thermostats", 10, "thermostat") })
            {
                Set(plugin, id + "enabledbydefault", "unchecked");
                Assert.Equal("False", plugin.Ini("DEVICES", key + "_enabled_by_default"));
                Assert.Null(plugin.Device("D" + dvRef));
            }
            Assert.DoesNotContain("LOutside", Rooms(plugin));
            // Events off by default drop event E100 and the G1 group room.
            Set(plugin, "eventsenabledbydefault", "unchecked");
            Assert.Equal("False", plugin.Ini("EVENTS", "events_enabled_by_default"));
            Assert.Null(plugin.Device("E100"));
            Assert.DoesNotContain("G1", Rooms(plugin));
            // A box that is not ticked has no "checked", so its name is followed straight by
            // onchange.
            Assert.Contains("id='ood_1_enable' name='ood_1_enable' onchange", Set(plugin, "tabs", "onoffdevices", "onoffdevices"));
        }

        [Fact]
        public void SettingsSetTheLogLevelsAndTheLogFile()
        {
            using var plugin = Open("settings");
            // Posted levels are numbers and stored as names: "1" is saved as Debug and "0" as
            // Trace.
            Set(plugin, "loglevel", "1");
            // The file log level control only appears once logging to a file is ticked.
            Assert.Contains("id='fileloglevel'", Set(plugin, "logtofileenabled", "checked", "settings"));
            Set(plugin, "fileloglevel", "0");
            Assert.Equal(new[] { "Debug", "True", "Trace" }, new[] { "log_level", "log_to_file", "file_log_level" }.Select(k => plugin.Ini("GENERAL", k)));
            plugin.Iss("system");
            // An ISS request is made so the Trace file log has a request line to find; the path is
            // relative to the working directory.
            Assert.Contains("ISSServer Request: /issapi/system", File.ReadAllText("Logs/ImperiHome.log"));
            Assert.Contains("<option value='1' selected>Debug</option>", Set(plugin, "tabs", "settings", "settings"));
        }

        [Fact]
        public void SecurityDeviceIsAddedEditedAndDeleted()
        {
            using var plugin = Open("security");
            plugin.Post("addsecuritydevice=Add");
            int id = plugin.App.SecurityDevices.Last().Id;
            Set(plugin, $"sec_{id}_device1", "22");
            Assert.Equal("DevDoor", (string)plugin.Device("Y" + id)["type"]);
            // Changing the type takes the device off /issapi until its devices are set again by
            // the SetAll below.
            Set(plugin, $"sec_{id}_type", "DevMotion");
            Assert.Null(plugin.Device("Y" + id));
            SetAll(plugin, $"sec_{id}_", "device1=23", "statusok=1", "statusalarm=0", "name=PIR", "room=Entrance");
            string shown = Set(plugin, "tabs", "security", "security");
            // The status text uses "&nbsp" without semicolons, so it is matched literally.
            Assert.Contains("OK:&nbsp&nbsp&nbspMotion", shown);
            Assert.Contains("Alarm:No Motion", shown);
            Listed(plugin, "Y" + id, "PIR", "Entrance");
            var y = plugin.Device("Y" + id);
            Assert.Equal(new[] { "DevMotion", "1" }, new[] { (string)y["type"], Params(y, "Tripped")[0] });
            Assert.Equal(new[] { "DevMotion", "23", "1", "0" }, Ini(plugin, "SECURITY_DEVICES", id, "type", "dvref1", "statusok", "statusalarm"));
            Deleted(plugin, "security", "sec", id, "delete", "SECURITY_DEVICES", "Y" + id, "Entrance");
        }

        [Fact]
        public void SensorIsAddedEditedAndDeleted()
        {
            using var plugin = Open("sensors");
            plugin.Post("addsensor=Add");
            int id = plugin.App.Sensors.Last().Id;
            // With the string status ticked, the Value param shows device 22's status text instead
            // of its number.
            SetAll(plugin, $"sen_{id}_", "device1=22", "stringstatus=checked");
            Assert.Equal("Closed", Params(plugin.Device("S" + id), "Value")[0]);
            Set(plugin, $"sen_{id}_type", "DevTempHygro");
            // The new type empties the sensor until device1 and device2 are chosen again.
            Assert.Null(plugin.Device("S" + id));
            SetAll(plugin, $"sen_{id}_", "device1=20", "device2=21", "unit1=°F", "unit2=pct", "graphable1=checked", "name=Weather");
            Assert.Contains("value='Patio'", Set(plugin, $"sen_{id}_room", "Patio", "sensors"));
            Listed(plugin, "S" + id, "Weather", "Patio");
            // Each param becomes unit, value and graphable joined; "°F"+"12.5"+"True" gives
            // "°F12.5True", and the second param has no graphable value, so only "pct65" remains.
            var temp = plugin.Device("S" + id)["params"].Select(p => (string)p["unit"] + p["value"] + p["graphable"]);
            Assert.Equal(new[] { "°F12.5True", "pct65" }, temp);
            Assert.Equal(new[] { "DevTempHygro", "21", "°F", "True" }, Ini(plugin, "SENSORS", id, "type", "dvref2", "unit1", "graphable1"));
            Deleted(plugin, "sensors", "sen", id, "delete", "SENSORS", "S" + id, "Patio");
        }

        [Fact]
        public void MultiSwitchIsAddedEditedAndDeleted()
        {
            using var plugin = Open("multiswitchs");
            plugin.Post("addmultiswitch=Add");
            int id = plugin.App.MultiSwitchs.Last().Id;
            Set(plugin, $"mul_{id}_device", "30");
            Assert.Equal("Disarmed,Home,Away,Night", Params(plugin.Device("M" + id), "Choices")[0]);
            // Choices are indexed from 0, so unticking control_2 hides "Away", stored as hidden
            // "2".
            Assert.Contains($"name='mul_{id}_control_2' onchange", Set(plugin, $"mul_{id}_control_2", "unchecked", "multiswitchs"));
            SetAll(plugin, $"mul_{id}_", "name=Alarm", "room=Security");
            Listed(plugin, "M" + id, "Alarm", "Security");
            Assert.Equal("Disarmed,Home,Night", Params(plugin.Device("M" + id), "Choices")[0]);
            Assert.Equal(new[] { "30", "2" }, Ini(plugin, "MULTI_SWITCH", id, "dvref", "hidden"));
            Deleted(plugin, "multiswitchs", "mul", id, "delete", "MULTI_SWITCH", "M" + id, "Security");
        }

        [Fact]
        public void RGBLightIsAddedEditedAndDeleted()
        {
            using var plugin = Open("rgblights");
            // Device values are set before the light is added so its params read them from the
            // start.
            foreach (var (dvRef, value) in new[] { (40, 1), (41, 50), (42, 0), (43, 255), (44, 0) })
            {
                plugin.HS.SetDeviceValue(dvRef, value);
            }
            plugin.Post("addrgblight=Add");
            int id = plugin.App.RGBLights.Last().Id;
            SetAll(plugin, $"rgb_{id}_", "onoffdev=40", "ctrlon=1", "ctrloff=0", "dimmable=checked", "dimdev=41", "colorx=42", "colory=43", "colorz=44", "name=Strip", "room=Bed");
            Listed(plugin, "R" + id, "Strip", "Bed");
            // Status 1 matches device 40's value 1, which is the "on" control value, and Level is
            // device 41's 50.
            Assert.Equal(new[] { "1", "1", "50", "FF00FF00" }, Params(plugin.Device("R" + id), "dimmable", "Status", "Level", "color"));
            Assert.Equal(new[] { "40", "True", "41", "44" }, Ini(plugin, "RGB_LIGHTS", id, "dvref", "dimmable", "dvrefdim", "dvrefcolorz"));

            // With ColorPicker only the colorx device is stored with the color system; setting it
            // changes the color param.
            Set(plugin, $"rgb_{id}_colorsystem", "ColorPicker");
            Assert.Contains("<option value='45' selected>", Set(plugin, $"rgb_{id}_colorx", "45", "rgblights"));
            Assert.Equal("FFFF8000", Params(plugin.Device("R" + id), "color")[0]);
            Assert.Equal(new[] { "ColorPicker", "45" }, Ini(plugin, "RGB_LIGHTS", id, "colorsystem", "dvrefcolorx"));
            Deleted(plugin, "rgblights", "rgb", id, "delete", "RGB_LIGHTS", "R" + id, "Bed");
        }

        [Fact]
        public void ShutterIsAddedEditedAndDeleted()
        {
            using var plugin = Open("shutters");
            plugin.HS.SetDeviceValue(50, 75);
            plugin.Post("addshutter=Add");
            int id = plugin.App.Shutters.Last().Id;
            Set(plugin, $"shu_{id}_dev", "50");
            // With no stop control set, stopable is "0"; setting ctrlstop below turns it to "1".
            Assert.Equal(new[] { "75", "0" }, Params(plugin.Device("H" + id), "Level", "stopable"));
            SetAll(plugin, $"shu_{id}_", "ctrlopen=100", "ctrlclose=0", "ctrlstop=255", "ctrlsetlevel=1", "name=Blind", "room=Lounge");
            Listed(plugin, "H" + id, "Blind", "Lounge");
            Assert.Equal(new[] { "76", "1" }, Params(plugin.Device("H" + id), "Level", "stopable"));
            Assert.Equal(new[] { "50", "100", "0", "255", "1" }, Ini(plugin, "SHUTTERS", id, "dvref", "open", "close", "stop", "setlevel"));
            string tab = Set(plugin, $"shu_{id}_edit", "Edit", "shutters");
            Assert.Contains("Set Level:&nbsp&nbsp&nbspRange [1, 99]", tab);
            // Splitting on "<tr" and on "</tr>" gives equal counts when every opened row in the
            // edit view is closed.
            Assert.Equal(tab.Split("<tr").Length, tab.Split("</tr>").Length);
            Deleted(plugin, "shutters", "shu", id, "delete", "SHUTTERS", "H" + id, "Lounge");
        }

        [Fact]
        public void CameraIsAddedInTheDialogEditedAndDeleted()
        {
            using var plugin = Open("cameras");
            // Adding a camera answers with a command whose second item names the dialog to open;
            // the camera is created only when its name is posted.
            Assert.Equal("newcameradialog", (string)plugin.Post("addcamera=Add New Camera")["commands"][0][1]);
            Assert.Contains("Front Door", Set(plugin, "newcamera", "Front Door", "cameras"));
            int id = plugin.App.Cameras.Last().Id;
            SetAll(plugin, $"cam_{id}_", "room=Porch", "localjpegurl=http://c/1", "localmjpegurl=http://c/2", "remotejpegurl=https://x/3", "remotemjpegurl=https://x/4", "login=bob");
            Assert.Contains("value='s3cret'", Set(plugin, $"cam_{id}_password", "s3cret", "cameras"));
            Listed(plugin, "C" + id, "Front Door", "Porch");
            // The login and password go into each URL in /issapi as "bob:s3cret@", while the INI
            // keeps the URLs, login and password apart.
            Assert.Equal(new[] { "http://bob:s3cret@c/1", "http://bob:s3cret@c/2", "https://bob:s3cret@x/3", "https://bob:s3cret@x/4" }, Params(plugin.Device("C" + id), "localjpegurl", "localmjpegurl", "remotejpegurl", "remotemjpegurl"));
            Assert.Equal(new[] { "Porch", "https://x/4", "bob", "s3cret" }, Ini(plugin, "CAMERAS", id, "room", "remotemjpegurl", "login", "password"));
            Deleted(plugin, "cameras", "cam", id, "deletecamera", "CAMERAS", "C" + id, "Porch");
        }

        [Fact]
        public void EventsAndEventGroupsAreTickedOffAndOn()
        {
            using var plugin = Open("events");
            // An event group's div is filled only when its tab is opened, so it is opened again to
            // see each change.
            Assert.Contains("name='evt_101' checked", Set(plugin, "evg_1_tab", "open", "evg_1_div"));
            Set(plugin, "evt_101", "unchecked");
            // Unticked events are stored by id in disabled_events and leave /issapi.
            Assert.Equal("101", plugin.Ini("EVENTS", "disabled_events"));
            Assert.Null(plugin.Device("E101"));
            Assert.Contains("name='evt_101' onchange", Set(plugin, "evg_1_tab", "open", "evg_1_div"));
            Set(plugin, "evt_101", "checked");
            Assert.NotNull(plugin.Device("E101"));

            // Unticking a group stores its id in disabled_event_groups and removes both its events
            // and its G room.
            Assert.Contains("disabled", Set(plugin, "evg_2_enable", "unchecked", "evg_2_div"));
            Assert.Equal("2", plugin.Ini("EVENTS", "disabled_event_groups"));
            Assert.Null(plugin.Device("E102"));
            Assert.DoesNotContain("G2", Rooms(plugin));
            Assert.Contains("Arm Alarm", Set(plugin, "evg_2_enable", "checked", "evg_2_div"));
            Assert.NotNull(plugin.Device("E102"));
            Assert.Contains("G2", Rooms(plugin));
        }

        [Fact]
        public void HomeSeerDevicesAreTickedOffAndOnInTheirTabs()
        {
            using var plugin = new Plugin();
            plugin.Page();
            // Each tuple is a tab, the control prefix of that tab, a device ref and the INI key
            // suffix for its disabled list.
            foreach (var (tab, prefix, dvRef, key) in new[] { ("onoffdevices", "ood", 4, "onoffdevice"), ("dimmers", "dim", 2, "dimmer"), ("doorlocks", "lck", 3, "doorlock"), ("thermostats", "sta", 10, "thermostat") })
            {
                string box = $"name='{prefix}_{dvRef}_enable'";
                Assert.Contains(box + " checked", Set(plugin, "tabs", tab, tab));
                Set(plugin, $"{prefix}_{dvRef}_enable", "unchecked");
                Assert.Equal(dvRef.ToString(), plugin.Ini("DEVICES", "disabled_" + key));
                Assert.Null(plugin.Device("D" + dvRef));
                Assert.Contains(box + " onchange", Set(plugin, "tabs", tab, tab));
                Set(plugin, $"{prefix}_{dvRef}_enable", "checked");
                Assert.NotNull(plugin.Device("D" + dvRef));
            }
            // Unticking device 4 also takes Garden out of the rooms.
            Set(plugin, "ood_4_enable", "unchecked");
            Assert.DoesNotContain("LGarden", Rooms(plugin));
        }

        [Fact]
        public void SettingsAndConfiguredDevicesSurviveARestart()
        {
            // No using here: this Plugin is disposed before a second one opens the same directory.
            var plugin = Open("settings");
            int port = Plugin.FreePort();
            SetAll(plugin, "", "port=" + port, "groupby=location2", "tabs=cameras", "newcamera=Gate");
            int id = plugin.App.Cameras.Last().Id;
            // Tab switches and opening event group 1 are posted among the controls, as the page
            // would, before its controls are set.
            SetAll(plugin, "", $"cam_{id}_room=Drive", "tabs=events", "evg_1_tab=open", "evt_100=unchecked", "tabs=doorlocks", "lck_3_enable=unchecked");
            plugin.Dispose();

            // A new Plugin on the same directory must restore the port, grouping, camera, disabled
            // event and disabled door lock from what the first one saved.
            using var again = new Plugin(dir: plugin.Dir);
            Assert.Equal(port, again.IssPort);
            Assert.Contains($"value='{port}'", again.Page());
            // The location2 grouping applies at start without a Rebuild.
            Assert.Equal("LGround Floor", (string)again.Device("D1")["room"]);
            Listed(again, "C" + id, "Gate", "Drive");
            Assert.Null(again.Device("E100"));
            Assert.Null(again.Device("D3"));
        }
    }
}
