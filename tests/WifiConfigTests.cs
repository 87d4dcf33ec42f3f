/*
 * Checks WifiConfig's XML key store: a key in a missing file reads as empty, saving creates the
 * file inside a folder that does not exist yet, and saving a key again replaces its value.
 */
using System.IO;
using System.Xml.Linq;
using WifiSearcher;
using Xunit;

namespace Tests
{
    /// <summary>005's WifiConfig, through the built program (no WPF type is touched).</summary>
    public class WifiConfigTests
    {
        [Fact]
        public void WifiConfig_SavesReadsAndReplacesKeys_AndGivesEmptyWhenMissing()
        {
            string path = Path.Combine(TestDir.Make(), "ALRAVO", "WiFiConfig.xml");
            Assert.Equal("", WifiConfig.GetConfigFromxml(path, "WiFiname"));

            WifiConfig.SaveConfigToxml(path, "WiFiname", "教室展台");
            WifiConfig.SaveConfigToxml(path, "NoticeFlag", "one");
            WifiConfig.SaveConfigToxml(path, "NoticeFlag", "zero");
            Assert.Equal("教室展台", WifiConfig.GetConfigFromxml(path, "WiFiname"));
            Assert.Equal("zero", WifiConfig.GetConfigFromxml(path, "NoticeFlag"));
            Assert.Equal("", WifiConfig.GetConfigFromxml(path, "Once_Notice"));
            // Replacing a key keeps a single element of that name under the root rather than
            // adding another.
            Assert.Single(XDocument.Load(path).Root.Elements("NoticeFlag"));
        }
    }
}
