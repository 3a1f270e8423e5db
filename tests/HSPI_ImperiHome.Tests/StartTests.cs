using System.IO;
using System.Linq;
using HSPI_ImperiHome;
using Xunit;

namespace HSPI_ImperiHome.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsRegistersServesAndStopsCleanly()
        {
            var plugin = new Plugin();
            Assert.True(plugin.HS.Running);
            Assert.Contains(plugin.HS.Links, l => l.link == "imperihomeconfig" && l.linktext == "Config");
            Assert.Contains("ImperiHome Plugin", plugin.Page());
            Assert.Equal(1, (int)plugin.Iss("system")["apiversion"]);
            Assert.True(File.Exists("Data/ImperiHome/imperihome.db"));

            // Device ref 1 is expected to show as ISS device D1, with value 100 reported as Status
            // "1".
            plugin.HS.SetDeviceValue(1, 100);
            Plugin.Eventually(() => Plugin.Param(plugin.Device("D1"), "Status") == "1");

            // Disposed by hand rather than by using, so the state after shutdown can be checked.
            plugin.Dispose();
            Assert.False(plugin.HS.Running);
            Assert.True(plugin.App.WillShutDown);
            Assert.Null(plugin.App.ISSServer);
        }

        [Fact]
        public void SecondInstanceKeepsItsOwnIniDbAndPage()
        {
            string dir;
            // The first run sets a non-default grouping in the shared folder. The second instance
            // must still read the default, proving each instance keeps its own ini.
            using (var first = new Plugin())
            {
                first.App.GroupDevicesBy = "location2";
                dir = first.Dir;
            }
            using var second = new Plugin(instance: "Upstairs", dir: dir);
            Assert.Equal("ImperiHome_Upstairs.ini", second.App.IniFile);
            Assert.Equal("location1", second.App.GroupDevicesBy);
            Assert.True(File.Exists("Data/ImperiHome/imperihome_Upstairs.db"));
            Assert.Equal("HS3 " + System.Environment.MachineName + " Upstairs", (string)second.Iss("system")["id"]);
            // The instance name follows the page name after a colon, and the page posts back to
            // that same name.
            string page = second.Page("imperihomeconfig:Upstairs");
            Assert.Contains("hsPost(&#39;imperihomeconfig:Upstairs&#39;", page);
        }
    }
}
