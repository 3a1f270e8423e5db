using System;
using System.Linq;
using HSPI_ImperiHome;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HSPI_ImperiHome.Tests
{
    // What the ImperiHome app asks of the ISS API, against the stand-in's sample house
    public class IssApiTests
    {
        private static JObject Act(Plugin plugin, string id, string action, string param = "")
        {
            return plugin.Iss($"devices/{id}/action/{action}/{param}");
        }

        private static void AssertDone(JObject answer)
        {
            Assert.True((bool)answer["success"], (string)answer["errormsg"]);
        }

        [Fact]
        public void SystemAndRooms()
        {
            using var plugin = new Plugin(ini: "system_id=My House\n");
            Assert.Equal("My House", (string)plugin.Iss("system")["id"]);
            var rooms = plugin.Iss("rooms")["rooms"].Select(r => (string)r["id"] + "=" + (string)r["name"]).ToList();
            Assert.Contains("LLiving Room=Living Room", rooms);
            Assert.Contains("G2=Security", rooms);
        }

        [Fact]
        public void DevicesBuiltFromHomeSeerControls()
        {
            using var plugin = new Plugin(ini: "[DEVICES]\ndisabled_onoffdevice=4\n");
            Assert.Equal("DevSwitch", (string)plugin.Device("D1")["type"]);
            Assert.Equal("1", Plugin.Param(plugin.Device("D3"), "Status"));
            var thermostat = plugin.Device("D10");
            Assert.Equal("DevThermostat", (string)thermostat["type"]);
            Assert.Equal("20.5", Plugin.Param(thermostat, "curtemp"));
            Assert.Equal("Heat", Plugin.Param(thermostat, "curmode"));
            Assert.Equal("Off,Heat,Cool,Auto", Plugin.Param(thermostat, "availablemodes"));
            Assert.Equal("25", Plugin.Param(thermostat, "cursetpoint1"));
            Assert.Equal("DevDimmer", (string)plugin.Device("D2")["type"]);
            Assert.Null(plugin.Device("D4"));

            // a disabled device stays out when its value changes
            plugin.HS.SetDeviceValue(4, 100);
            plugin.HS.SetDeviceValue(1, 100);
            Plugin.Eventually(() => Plugin.Param(plugin.Device("D1"), "Status") == "1");
            Assert.Null(plugin.Device("D4"));
        }

        [Fact]
        public void SwitchDimmerAndLockActions()
        {
            using var plugin = new Plugin();
            AssertDone(Act(plugin, "D1", "setStatus", "1"));
            Assert.Equal(100, plugin.Value(1));
            AssertDone(Act(plugin, "D2", "setLevel", "40"));
            Assert.Equal(40, plugin.Value(2));
            Plugin.Eventually(() => Plugin.Param(plugin.Device("D2"), "Level") == "40");
            AssertDone(Act(plugin, "D3", "setStatus", "0"));
            Assert.Equal(0, plugin.Value(3));
            Plugin.Eventually(() => Plugin.Param(plugin.Device("D3"), "Status") == "0");
        }

        [Fact]
        public void BadRequestsAnswerWhatIsWrong()
        {
            using var plugin = new Plugin();
            var answer = Act(plugin, "D1", "setStatus", "2");
            Assert.False((bool)answer["success"]);
            Assert.Equal("cannot parse params 2 for setStatus action", (string)answer["errormsg"]);
            Assert.Equal("cannot parse params 140 for setLevel action", (string)Act(plugin, "D2", "setLevel", "140")["errormsg"]);
            Assert.Equal("can't find Dim control for device 1", (string)Act(plugin, "D1", "setLevel", "40")["errormsg"]);
            Assert.Equal("cannot find ISS device id: d99", (string)Act(plugin, "D99", "setStatus", "1")["errormsg"]);
            Assert.Equal("action dance non implemented", (string)Act(plugin, "D1", "dance")["errormsg"]);
            Assert.Equal("action setstatus non implemented", (string)Act(plugin, "E100", "setStatus", "1")["errormsg"]);
            Assert.Equal(0, plugin.Value(1));
        }

        [Fact]
        public void ThermostatActionsReachTheChildDevices()
        {
            using var plugin = new Plugin();
            AssertDone(Act(plugin, "D10", "setMode", "Cool"));
            Assert.Equal(2, plugin.Value(13));
            AssertDone(Act(plugin, "D10", "setFanMode", "On"));
            Assert.Equal(1, plugin.Value(14));
            AssertDone(Act(plugin, "D10", "setSetPoint", "22.5"));
            Assert.Equal(22.5, plugin.Value(12));
            AssertDone(Act(plugin, "D10", "setSetPoint1", "24"));
            Assert.Equal(24, plugin.Value(15));
            Plugin.Eventually(() => Plugin.Param(plugin.Device("D10"), "curfanmode") == "On" && Plugin.Param(plugin.Device("D10"), "cursetpoint") == "22.5");
            Assert.Equal("Cool", Plugin.Param(plugin.Device("D10"), "curmode"));
            Assert.False((bool)Act(plugin, "D10", "setMode", "Turbo")["success"]);
        }

        [Fact]
        public void ScenesAreListedAndLaunched()
        {
            using var plugin = new Plugin();
            Assert.Equal("G1", (string)plugin.Device("E100")["room"]);
            AssertDone(Act(plugin, "E100", "launchScene"));
            Assert.True(plugin.HS.Event_Info_All().First(e => e.Event_Ref == 100).Last_Triggered > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void SecurityDeviceTrips()
        {
            using var plugin = new Plugin();
            int id = plugin.App.AddNewSecurityDevice();
            plugin.App.SetSecurityDeviceType(id, ISSDeviceType.DevDoor);
            plugin.App.SetSecurityDeviceDevice(id, 1, 22);
            var door = plugin.Device("Y" + id);
            Assert.Equal("Back Door Sensor", (string)door["name"]);
            Assert.Equal("0", Plugin.Param(door, "Tripped"));
            plugin.HS.SetDeviceValue(22, 1);
            Plugin.Eventually(() => Plugin.Param(plugin.Device("Y" + id), "Tripped") == "1");
            Assert.True(long.Parse(Plugin.Param(plugin.Device("Y" + id), "lasttrip")) > 0);
        }

        [Fact]
        public void SensorHistoryComesBackFromTheDatabase()
        {
            using var plugin = new Plugin(ini: "[SENSORS]\npolling_interval=100\n");
            int id = plugin.App.AddNewSensor();
            plugin.App.SetSensorType(id, ISSDeviceType.DevTemperature);
            plugin.App.SetSensorDevice(id, 1, 20);
            plugin.App.SetSensorGraphable(id, 1, true);
            long start = (long)Util.DateTimeToUnixTimestamp(DateTime.Now);
            Plugin.Eventually(() => plugin.Iss($"devices/S{id}/Value/histo/{start}/{start + 60000}")["values"].Any());
            var value = plugin.Iss($"devices/S{id}/Value/histo/{start}/{start + 60000}")["values"].First();
            Assert.Equal(12.5, (double)value["value"]);
            Assert.Empty(plugin.Iss($"devices/S{id}/Value/histo/0/{start - 1}")["values"]);
        }

        [Fact]
        public void MultiSwitchListsChoicesAndSelectsOne()
        {
            using var plugin = new Plugin();
            int id = plugin.App.AddNewMultiSwitch();
            plugin.App.SetMultiSwitchDevice(id, 30);
            plugin.App.SetMultiSwitchControlHidden(id, 3, true);
            var multi = plugin.Device("M" + id);
            Assert.Equal("Alarm Mode", (string)multi["name"]);
            Assert.Equal("Disarmed,Home,Away", Plugin.Param(multi, "Choices"));
            AssertDone(Act(plugin, "M" + id, "setChoice", "Away"));
            Assert.Equal(2, plugin.Value(30));
            Plugin.Eventually(() => Plugin.Param(plugin.Device("M" + id), "Value") == "Away");
            Assert.False((bool)Act(plugin, "M" + id, "setChoice", "Party")["success"]);
        }

        [Fact]
        public void RgbLightInEachColorSystem()
        {
            using var plugin = new Plugin();
            int id = plugin.App.AddNewRGBLight();
            plugin.App.SetRGBLightOnOffDevice(id, 40);
            plugin.App.SetRGBLightOnCtrl(id, 1);
            plugin.App.SetRGBLightOffCtrl(id, 0);
            plugin.App.SetRGBLightDimmable(id, true);
            plugin.App.SetRGBLightDimDevice(id, 41);
            plugin.App.SetRGBLightColorSystem(id, ColorSystem.RGB);
            plugin.App.SetRGBLightColorXDevice(id, 42);
            plugin.App.SetRGBLightColorYDevice(id, 43);
            plugin.App.SetRGBLightColorZDevice(id, 44);

            AssertDone(Act(plugin, "R" + id, "setStatus", "1"));
            Assert.Equal(1, plugin.Value(40));
            AssertDone(Act(plugin, "R" + id, "setLevel", "40"));
            Assert.Equal(40, plugin.Value(41));
            AssertDone(Act(plugin, "R" + id, "setColor", "FFFF8000"));
            Assert.Equal(new double[] { 255, 128, 0 }, new[] { plugin.Value(42), plugin.Value(43), plugin.Value(44) });
            Plugin.Eventually(() => Plugin.Param(plugin.Device("R" + id), "color") == "FFFF8000" && Plugin.Param(plugin.Device("R" + id), "Level") == "40");
            Assert.Equal("1", Plugin.Param(plugin.Device("R" + id), "Status"));

            // hue 240 of 360, full saturation, value 1 (HSV) or lightness 20 of 100 (HSL), on 0-255 devices
            foreach (var (system, color, z) in new[] { (ColorSystem.HSV, "FF0000FF", 255d), (ColorSystem.HSL, "FF000066", 51d) })
            {
                plugin.App.SetRGBLightColorSystem(id, system);
                plugin.App.SetRGBLightColorXDevice(id, 42);
                plugin.App.SetRGBLightColorYDevice(id, 43);
                plugin.App.SetRGBLightColorZDevice(id, 44);
                AssertDone(Act(plugin, "R" + id, "setColor", color));
                Assert.Equal(new double[] { 170, 255, z }, new[] { plugin.Value(42), plugin.Value(43), plugin.Value(44) });
                Plugin.Eventually(() => Plugin.Param(plugin.Device("R" + id), "color") == color);
            }

            plugin.App.SetRGBLightColorSystem(id, ColorSystem.ColorPicker);
            plugin.App.SetRGBLightColorXDevice(id, 45);
            Assert.Equal("FFFF8000", Plugin.Param(plugin.Device("R" + id), "color"));
            AssertDone(Act(plugin, "R" + id, "setColor", "FF00FF00"));
            Assert.Equal("00ff00", ((Scheduler.Classes.DeviceClass)plugin.HS.GetDeviceByRef(45)).get_devString(null));
            Plugin.Eventually(() => Plugin.Param(plugin.Device("R" + id), "color") == "FF00FF00");
        }

        [Fact]
        public void ShutterLevelStopAndPulse()
        {
            using var plugin = new Plugin();
            int id = plugin.App.AddNewShutter();
            plugin.App.SetShutterDevice(id, 50);
            plugin.App.SetShutterPulseControl(id, true, 100);
            plugin.App.SetShutterPulseControl(id, false, 0);
            plugin.App.SetShutterStopControl(id, 255);
            plugin.App.SetShutterSetLevelControl(id, 1);
            Assert.Equal("1", Plugin.Param(plugin.Device("H" + id), "stopable"));

            AssertDone(Act(plugin, "H" + id, "setLevel", "40"));
            Assert.Equal(40, plugin.Value(50));
            Plugin.Eventually(() => Plugin.Param(plugin.Device("H" + id), "Level") == "40");
            AssertDone(Act(plugin, "H" + id, "stopShutter"));
            Assert.Equal(255, plugin.Value(50));
            AssertDone(Act(plugin, "H" + id, "pulseShutter", "up"));
            Assert.Equal(100, plugin.Value(50));
            Plugin.Eventually(() => Plugin.Param(plugin.Device("H" + id), "Level") == "100");
            AssertDone(Act(plugin, "H" + id, "pulseShutter", "down"));
            Assert.Equal(0, plugin.Value(50));
            Assert.Equal("cannot parse params sideways for pulseShutter action", (string)Act(plugin, "H" + id, "pulseShutter", "sideways")["errormsg"]);

            // a set-level control the device no longer has: the shutter stays listed, and setLevel says so
            plugin.App.SetShutterSetLevelControl(id, 5);
            Assert.Equal("0", Plugin.Param(plugin.Device("H" + id), "Level"));
            Assert.Equal("can't find  control for device 50", (string)Act(plugin, "H" + id, "setLevel", "40")["errormsg"]);
        }

        [Fact]
        public void CameraUrlsCarryTheLogin()
        {
            using var plugin = new Plugin();
            var camera = new Camera("Porch");
            plugin.App.AddCamera(camera);
            plugin.App.SetCameraLogin(camera.Id, "admin");
            plugin.App.SetCameraPassword(camera.Id, "secret");
            plugin.App.SetCameraLocalJpegUrl(camera.Id, "http://192.0.2.10/snap.jpg");
            plugin.App.SetCameraRoom(camera.Id, "Garden");
            var device = plugin.Device("C" + camera.Id);
            Assert.Equal("DevCamera", (string)device["type"]);
            Assert.Equal("LGarden", (string)device["room"]);
            Assert.Equal("http://admin:secret@192.0.2.10/snap.jpg", Plugin.Param(device, "localjpegurl"));
        }

        [Fact]
        public void HomeSeerChangesShowWithoutRestart()
        {
            using var plugin = new Plugin();
            plugin.HS.RenameDevice(1, "Lounge Light");
            Plugin.Eventually(() => (string)plugin.Device("D1")["name"] == "Lounge Light");
            plugin.HS.DeleteDevice(4);
            Plugin.Eventually(() => plugin.Device("D4") == null);
            plugin.HS.SetDeviceValue(11, 19);
            Plugin.Eventually(() => Plugin.Param(plugin.Device("D10"), "curtemp") == "19");
        }
    }
}
