using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using HomeSeerAPI;
using ImperiHomeTablet;
using Xunit;

namespace HSPI_ImperiHome.Tests
{
    public class TabletTests
    {
        // A tablet stand-in on a free loopback port; Heard is what it printed
        private sealed class Stand : IDisposable
        {
            private readonly StringWriter m_out = new StringWriter();
            private readonly Tablet m_tablet;
            /// <summary>
            /// Property initializers run before the constructor body, so Port is set when the
            /// Tablet is built.
            /// </summary>
            public int Port { get; } = Plugin.FreePort();
            public string Name { get; }
            public string Heard => m_out.ToString();

            public Stand(string name, string camera = null)
            {
                Name = name;
                // The one camera is listed under the name "Door", which the action UI shows as the
                // option text.
                m_tablet = new Tablet(Port, name, camera == null ? null : new Dictionary<string, string> { { camera, "Door" } }, m_out);
                m_tablet.Start();
            }

            public void Dispose() => m_tablet.Dispose();
        }

        // The tablets already added (ids 1, 2...), as the Control API tab saves them
        private static string Added(params Stand[] tablets)
        {
            return "[CONTROL_API_DEVICES]\n" + string.Concat(tablets.Select((t, i) => $"{i + 1}###ip=127.0.0.1\n{i + 1}###port={t.Port}\n{i + 1}###name={t.Name}\n"));
        }

        // What HomeSeer's event page posts for the action (pairs "key=value"), kept as the action's data
        private static IPlugInAPI.strTrigActInfo Posted(HSPI hspi, params string[] pairs)
        {
            var post = new NameValueCollection();
            // Empty pairs are skipped, so a case with no extra field can pass "".
            foreach (string pair in pairs.Where(p => p != ""))
            {
                // The pair is split at the first '=' only, and nothing is URL-decoded. Values such
                // as "Hi ... & welcome" reach the plug-in as written.
                post.Add(pair.Substring(0, pair.IndexOf('=')), pair.Substring(pair.IndexOf('=') + 1));
            }
            // UID 7 matches the "_7" suffix of every field name. DataOut becomes DataIn, as
            // HomeSeer stores an action's data.
            return new IPlugInAPI.strTrigActInfo { UID = 7, evRef = 50, DataIn = hspi.ActionProcessPostUI(post, new IPlugInAPI.strTrigActInfo { UID = 7, evRef = 50 }).DataOut };
        }

        [Fact]
        public void ControlApiTab_AddsByIpAsksNameOnPortChange_RenamesDeletes_KeptAcrossRestart()
        {
            using var kitchen = new Stand("Kitchen");
            using var hall = new Stand("Hall");
            string dir, cap;
            int id;
            using (var plugin = new Plugin())
            {
                dir = plugin.Dir;
                // The config page is loaded before any post to it.
                plugin.Page();
                plugin.Post("tabs=controlapi");
                Assert.Contains("newcontrolapidevicedialog", plugin.Post("addcontrolapidevice=x").ToString());
                plugin.Post("newcontrolapidevice=tablet.local");
                // Only an IP address is accepted; a host name is logged and nothing is added.
                Assert.Contains("ImperiHome Error: tablet.local is not a valid IP Address", plugin.HS.Log);
                Assert.Empty(plugin.App.ControlAPIDevices);

                plugin.Post("newcontrolapidevice=127.0.0.1");
                var dev = Assert.Single(plugin.App.ControlAPIDevices);
                id = dev.Id;
                cap = "cap_" + id;
                // A port change asks the tablet for its name. The reply carries the port field
                // back.
                Assert.Contains(cap + "_port", plugin.Post($"{cap}_port={kitchen.Port}").ToString());
                Assert.Equal("Kitchen", dev.Name);
                // Each port change asks again, so the name follows the tablet now on that port.
                plugin.Post($"{cap}_port={hall.Port}");
                Assert.Equal("Hall", dev.Name);
                // A typed name is saved under "<id>###name".
                plugin.Post($"{cap}_name=Lounge");
                Assert.Equal("Lounge", plugin.Ini("CONTROL_API_DEVICES", id + "###name"));
            }
            using (var plugin = new Plugin(dir: dir))
            {
                var dev = Assert.Single(plugin.App.ControlAPIDevices);
                // After the restart the hall port and the typed name are read back, not a freshly
                // asked one.
                Assert.Equal((id, "127.0.0.1", hall.Port, "Lounge"), (dev.Id, dev.IP, dev.Port, dev.Name));
                plugin.Page();
                plugin.Post("tabs=controlapi");
                plugin.Post($"{cap}_delete=Delete");
                Assert.Empty(plugin.App.ControlAPIDevices);
                // Deleting removes the tablet's ini keys too.
                Assert.Null(plugin.Ini("CONTROL_API_DEVICES", id + "###ip"));
            }
        }

        [Fact]
        public void EventAction_EachTypeBuiltPostedReadBackAndSentToTheTablet_AlsoFromAHouseEvent()
        {
            using var kitchen = new Stand("Kitchen", "cam1");
            using var plugin = new Plugin(ini: Added(kitchen));
            HSPI hspi = plugin.Hspi;
            Assert.Equal("ImperiHome Action", hspi.get_ActionName(1));
            // With no type chosen, only the type selector is built.
            string blank = hspi.ActionBuildUI("", new IPlugInAPI.strTrigActInfo { UID = 7 });
            Assert.Contains("id='actiontype_7'", blank);
            Assert.DoesNotContain("deviceid_7", blank);

            // Each case holds the type, its extra field, a fragment of the built UI, the summary
            // text and the tablet's printout.
            var cases = new[]
            {
                ("Go To Dashboard Page", "pageidx_7=3", "id='pageidx_7' name='pageidx_7' size='5' value='3'", "Page index = 3", "shows dashboard page 3"),
                ("Wake Up", "", "", "ImperiHome: Wake Up", "wakes up the screen"),
                ("Speak", "volume_7=40", "<option value='40' selected>40%</option>", "Volume = 40%", "says \"Hi Alice & welcome\" at volume 40"),
                ("View Camera", "cameraid_7=cam1", "<option value='cam1' selected>Door</option>", "Camera ID = cam1", "shows camera cam1"),
            };
            foreach (var (type, extra, ui, format, heard) in cases)
            {
                Assert.Contains($"<option value='{type}'>{type}</option>", blank);
                // Device and speech text are posted for every type, even those that do not use
                // them.
                var info = Posted(hspi, "actiontype_7=" + type, "deviceid_7=1", "tts_7=Hi $$GLOBALVAR:Guest: & welcome", extra);
                string built = hspi.ActionBuildUI("", info);
                Assert.Contains("<option value='1' selected>Kitchen</option>", built);
                Assert.Contains(ui, built);
                Assert.True(hspi.ActionConfigured(info), type);
                Assert.Contains("Device = Kitchen", hspi.ActionFormatUI(info));
                Assert.Contains(format, hspi.ActionFormatUI(info));
                Assert.True(hspi.HandleAction(info), type);
                // EndsWith checks only the last printout, so each action must add exactly one
                // line.
                Assert.EndsWith("-> " + heard + Environment.NewLine, kitchen.Heard);
            }

            // An event run by HomeSeer must also end in a line spoken on the kitchen tablet.
            plugin.HS.TriggerEventByRef(103);
            Assert.EndsWith("-> says \"Good night Alice\" at volume 40" + Environment.NewLine, kitchen.Heard);
        }

        [Fact]
        public void SpeakProxy_EnabledOnTheTab_SpeaksOnNamedOrAllTabletsAtItsVolume_ForwardsToHSAsSet()
        {
            using var kitchen = new Stand("Kitchen");
            using var hall = new Stand("Hall");
            using var plugin = new Plugin(ini: Added(kitchen, hall));
            plugin.Page();
            plugin.Post("tabs=controlapi");
            plugin.Post("enable_speak_proxy=checked");
            Assert.Equal("ImperiHome", plugin.HS.SpeakProxyPlugIn);
            plugin.Post("volume=30");

            // "imperihome:<name>" speaks only on that tablet and nothing goes to HomeSeer.
            plugin.HS.Speak("Hello $$GLOBALVAR:Guest:", "imperihome:Kitchen");
            Assert.Contains("-> says \"Hello Alice\" at volume 30", kitchen.Heard);
            Assert.Equal("", hall.Heard);
            Assert.Empty(plugin.HS.Spoken);

            // HomeSeer gets the hosts that are not tablets
            plugin.HS.Speak("Doorbell", "imperihome:Hall,Office");
            Assert.Contains("-> says \"Doorbell\" at volume 30", hall.Heard);
            Assert.Equal(new[] { "Office: Doorbell" }, plugin.HS.Spoken);

            // An empty host speaks on every tablet and is also passed to HomeSeer, as forwarding
            // starts on.
            plugin.HS.Speak("Dinner", "");
            Assert.Contains("-> says \"Dinner\" at volume 30", kitchen.Heard);
            Assert.Contains("-> says \"Dinner\" at volume 30", hall.Heard);
            Assert.Equal(new[] { "Office: Doorbell", "Dinner" }, plugin.HS.Spoken);

            // With forwarding off, HomeSeer gets nothing more.
            plugin.Post("forward_speak_actions_to_hs=unchecked");
            plugin.HS.Speak("Lights out", "");
            Assert.Contains("-> says \"Lights out\"", hall.Heard);
            Assert.Equal(new[] { "Office: Doorbell", "Dinner" }, plugin.HS.Spoken);

            // Once the proxy is off, HomeSeer speaks by itself and the tablets hear nothing.
            plugin.Post("enable_speak_proxy=unchecked");
            Assert.Null(plugin.HS.SpeakProxyPlugIn);
            plugin.HS.Speak("Back to HS", "");
            Assert.DoesNotContain("Back to HS", hall.Heard);
            Assert.Contains("Back to HS", plugin.HS.Spoken);
        }

        [Fact]
        public void UnknownTabletName_UnconfiguredAction_SilentTablet_AreLoggedAndNothingSent()
        {
            // Not in a using block because it is stopped mid-test to make the tablet silent.
            var kitchen = new Stand("Kitchen", "cam1");
            using var plugin = new Plugin(ini: Added(kitchen));
            HSPI hspi = plugin.Hspi;
            plugin.App.ActAsSpeakProxy = true;
            plugin.HS.Speak("Hi", "imperihome:Attic");
            Assert.Contains("ImperiHome Error: Cannot find control API device imperihome:Attic", plugin.HS.Log);
            Assert.Empty(plugin.HS.Spoken);

            var none = new IPlugInAPI.strTrigActInfo { UID = 7 };
            Assert.False(hspi.ActionConfigured(none));
            Assert.Equal("Error, actInfo.DataIn is null", hspi.ActionFormatUI(none));
            // Each case lacks one required value: the type, a device (-1), speech text, or a
            // camera (-1).
            Assert.False(hspi.ActionConfigured(Posted(hspi, "deviceid_7=1")));
            Assert.False(hspi.ActionConfigured(Posted(hspi, "actiontype_7=Wake Up", "deviceid_7=-1")));
            Assert.False(hspi.ActionConfigured(Posted(hspi, "actiontype_7=Speak", "deviceid_7=1", "tts_7=")));
            Assert.False(hspi.ActionConfigured(Posted(hspi, "actiontype_7=View Camera", "deviceid_7=1", "cameraid_7=-1")));
            // An unconfigured action is refused and nothing reaches the tablet.
            Assert.False(hspi.HandleAction(Posted(hspi, "actiontype_7=Wake Up", "deviceid_7=-1")));
            Assert.Equal("", kitchen.Heard);

            kitchen.Dispose();
            // With the tablet gone its cameras cannot be listed, so the UI falls back to a text
            // box.
            Assert.Contains("id='cameraid_7' name='cameraid_7' size='15'", hspi.ActionBuildUI("", Posted(hspi, "actiontype_7=View Camera", "deviceid_7=1")));
            // The result is not checked; only the logged WebException, prefixed with the tablet
            // name, is.
            hspi.HandleAction(Posted(hspi, "actiontype_7=Wake Up", "deviceid_7=1"));
            Assert.Contains(plugin.HS.Log, l => l.StartsWith("ImperiHome Error: Kitchen: WebException"));
        }
    }
}
