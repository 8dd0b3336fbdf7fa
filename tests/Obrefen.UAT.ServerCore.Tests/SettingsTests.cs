/*
 * Tests CUATDiscoverySettings and CUsageDataManager through the settings they persist, mainly
 * UAT.config and files in the working folder, and also checks CRefManager's counter. Values are
 * set, read back and compared. Some expectations are taken from the test machine: the first
 * discovery scope entry depends on the netmask of its first non-loopback IPv4 interface, and the
 * default download folder depends on where the assembly sits. Tests that rewrite UAT.config
 * restore its original text in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Obrefen.UAT.BusinessObjects;
using Xunit;

namespace Obrefen.UAT.ServerCore.Tests
{
    public class DiscoverySettingsTests
    {
        private readonly CUATDiscoverySettings settings = new CUATDiscoverySettings();

        /// <summary>The mask of this machine's first IPv4 address that is not loopback.</summary>
        private static byte[] MachineMask()
        {
            // First throws if the machine has no non-loopback IPv4 address, so the scope test
            // needs a network interface.
            return NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .First(a => a.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a.Address)).IPv4Mask.GetAddressBytes();
        }

        [Fact]
        public void ScopeAndTypeAreSetAndReadBack()
        {
            byte[] mask = MachineMask();
            byte[] subnet = { 127, 0, 0, 0 };
            // ORs each subnet byte with its inverted mask byte. For mask bytes 255,255,255,0, the
            // subnet bytes 127,0,0,0 become 127,0,0,255.
            string broadcast = string.Join(".", subnet.Select((b, i) => (byte)(b | (mask[i] ^ 255))));

            // The count 2 covers both entries; false leaves broadcast discovery off.
            Assert.Equal(0, settings.SetDiscoveryScope(new[] { "127.0.0.0", "127.0.1.255" }, 2, false));
            string[] scope; int size; bool isBroadcast;
            Assert.Equal(0, settings.GetDiscoveryScope(out scope, out size, out isBroadcast));
            // The network address given first comes back as its broadcast under the machine's
            // mask, and the second entry is kept as given. An all-ones broadcast entry is
            // appended, making 3 entries.
            Assert.Equal(new[] { broadcast, "127.0.1.255", "255.255.255.255" }, scope);
            Assert.Equal(3, size);
            Assert.False(isBroadcast);

            Assert.Equal(0, settings.SetDiscoveryScope(new[] { "127.0.0.255" }, 1, true));
            Assert.Equal(0, settings.GetDiscoveryScope(out scope, out size, out isBroadcast));
            Assert.Equal(new[] { "127.0.0.255", "255.255.255.255" }, scope);
            Assert.True(isBroadcast);
            // Saved back as read, the scope stays as it is.
            Assert.Equal(0, settings.SetDiscoveryScope(scope, size, isBroadcast));
            Assert.Equal(0, settings.GetDiscoveryScope(out scope, out size, out isBroadcast));
            Assert.Equal(new[] { "127.0.0.255", "255.255.255.255" }, scope);
        }

        [Fact]
        public void ModelsToDiscoverAndSupportedModels()
        {
            string[] models; int size;
            Assert.Equal(0, settings.GetSupportedPrinterModels(out models, out size));
            // Only the first two supported models are checked, and in this order.
            Assert.Equal(new[] { "Obrefen Phaser 8800", "Obrefen Phaser 4510" }, models.Take(2));

            // Discovery is narrowed to one model, and the last call restores both models for the
            // other tests.
            Assert.Equal(0, settings.SetPrinterModelsToDiscover(new[] { "Obrefen Phaser 4510" }, 1));
            Assert.Equal(0, settings.GetPrinterModelsToDiscover(out models, out size));
            Assert.Equal(new[] { "Obrefen Phaser 4510" }, models);
            Assert.Equal(0, settings.SetPrinterModelsToDiscover(new[] { "Obrefen Phaser 8800", "Obrefen Phaser 4510" }, 2));
        }

        [Fact]
        public void NewModelsAreAddedToTheSupportedModels()
        {
            // Three models found by discovery, each with its SysObjectID. They are written to the
            // file that AddSupportedPrinterModels reads them from.
            CPrinterGroupCollection found = new CPrinterGroupCollection
            {
                new CPrinterGroup { GroupName = "Obrefen PhotoPrint 300", SysObjectID = "1.3.6.1.4.1.253.8.62.1.30.1.1" },
                new CPrinterGroup { GroupName = "LabelPrint 100", SysObjectID = "1.3.6.1.4.1.253.8.62.1.5.1.1" },
                new CPrinterGroup { GroupName = "Obrefen Other 1", SysObjectID = "1.3.6.1.4.1.253.8.62.1.31.1.1" }
            };
            using (FileStream file = File.Create(CUATDiscovery.NEW_PRINTER_MODELS_FILE))
            {
                new XmlSerializer(typeof(CPrinterGroupCollection)).Serialize(file, found);
            }

            // Two models are asked for but only the first is accepted. The third model was found
            // but never asked for, so it is not added.
            Assert.Equal(0, settings.AddSupportedPrinterModels(new[] { "Obrefen PhotoPrint 300", "LabelPrint 100" }, 2));
            string[] models; int size;
            settings.GetSupportedPrinterModels(out models, out size);
            Assert.Contains("Obrefen PhotoPrint 300", models);
            Assert.DoesNotContain("LabelPrint 100", models);
            Assert.DoesNotContain("Obrefen Other 1", models);
            string url;
            // The consumable cost URL of the newly supported model is expected to be built from
            // its name.
            new CConsumableCostManager().GetConsumableCostURL("Obrefen PhotoPrint 300", out url);
            Assert.Equal("http://localhost/supplies/Obrefen/PhotoPrint", url);

            // With no supported models yet, only the supported ones are stored.
            string config = File.ReadAllText("UAT.config");
            try
            {
                // Removes the supported_models section from the config. Singleline lets ".*" match
                // across line breaks.
                File.WriteAllText("UAT.config", Regex.Replace(config, "<supported_models>.*</supported_models>", "", RegexOptions.Singleline));
                Assert.Equal(0, settings.AddSupportedPrinterModels(new[] { "Obrefen PhotoPrint 300", "LabelPrint 100" }, 2));
                Assert.Equal(0, settings.GetSupportedPrinterModels(out models, out size));
                Assert.Equal(new[] { "Obrefen PhotoPrint 300" }, models);
            }
            finally
            {
                File.WriteAllText("UAT.config", config);
            }
        }

        [Fact]
        public void DiscoveryScheduleGetsItsNextOccurrence()
        {
            // Every day at 23:59, so the next occurrence is today unless that minute has already
            // begun.
            DiscoverySchedule schedule = new DiscoverySchedule();
            schedule.scheduleOption.enable = true;
            schedule.scheduleOption.time.hour = 23;
            schedule.scheduleOption.time.minute = 59;
            schedule.scheduleOption.weekly.Sun = schedule.scheduleOption.weekly.Mon = schedule.scheduleOption.weekly.Tue = true;
            schedule.scheduleOption.weekly.Wed = schedule.scheduleOption.weekly.Thu = schedule.scheduleOption.weekly.Fri = true;
            schedule.scheduleOption.weekly.Sat = true;
            Assert.Equal(0, settings.SetDiscoverySchedule(DiscoverySchedule.SerializeDiscoverySchedule(schedule)));

            string xml;
            Assert.Equal(0, settings.GetDiscoverySchedule(out xml));
            DiscoverySchedule stored = DiscoverySchedule.DeSerializeDiscoverySchedule(xml);
            DateTime expected = DateTime.Today.Add(new TimeSpan(23, 59, 0));
            // Within the final minute of the day, 23:59 today has passed, so tomorrow is expected
            // instead.
            if (DateTime.Now.TimeOfDay >= new TimeSpan(23, 59, 0))
            {
                expected = expected.AddDays(1);
            }
            Assert.Equal(expected, stored.nextOccurance);
            Assert.True(stored.scheduleOption.enable);
            // Text that is not XML returns the discovery-schedule failure code.
            Assert.Equal((int)enErrorCodes.UAT_E_DISCOVERY_SCHEDULE_FAILED, settings.SetDiscoverySchedule("not xml"));
        }

        [Fact]
        public void BroadcastAddressOfAnIP()
        {
            string broadcast;
            Assert.Equal(0, settings.GetBroadcastAddress("127.0.3.17", out broadcast));
            // The broadcast address keeps the first three parts of the address and sets the last
            // to 255.
            Assert.Equal("127.0.3.255", broadcast);
            // A one-part address returns 70 instead of 0.
            Assert.Equal(70, settings.GetBroadcastAddress("127", out broadcast));
        }
    }

    public class UsageSettingsTests
    {
        [Fact]
        public void CommunityAndCsvSettingsAreSetAndReadBack()
        {
            CUsageDataManager manager = new CUsageDataManager();
            string csvPath = Path.Combine(Path.GetTempPath(), TestSupport.Unique("csv"));
            // The arguments are the community name, the CSV folder and the enable flag, and they
            // come back in that order from GetSNMPCommunityName.
            Assert.Equal(0, manager.SetSNMPCommunityName("private", csvPath, true));
            string community, path; bool enabled;
            Assert.Equal(0, manager.GetSNMPCommunityName(out community, out path, out enabled));
            Assert.Equal(("private", csvPath, true), (community, path, enabled));
            Assert.Equal(0, manager.SetSNMPCommunityName("public", csvPath, false));
            manager.GetSNMPCommunityName(out community, out path, out enabled);
            Assert.Equal(("public", false), (community, enabled));
            // The default folder is Download beside the assembly.
            Assert.Equal(0, manager.SetSNMPCommunityName("public", "default", false));
            manager.GetSNMPCommunityName(out community, out path, out enabled);
            Assert.Equal(Path.Combine(Path.GetDirectoryName(typeof(CUsageDataManager).Assembly.Location), "Download"), path);
            Assert.True(Directory.Exists(path));
        }

        [Fact]
        public void MediaCostFlagOfAModel()
        {
            CUsageDataManager manager = new CUsageDataManager();
            bool included;
            // The include flag comes from the model's settings. An unknown model reads false.
            Assert.Equal(0, manager.GetIsMediaCostIncluded("Obrefen Phaser 8800", out included));
            Assert.True(included);
            manager.GetIsMediaCostIncluded("Obrefen Phaser 4510", out included);
            Assert.False(included);
            manager.GetIsMediaCostIncluded("Unknown model", out included);
            Assert.False(included);
        }

        [Fact]
        public void CancelFlagAndReferenceCount()
        {
            CUsageDataManager manager = new CUsageDataManager();
            // isCancelClick is static, so the flag set through one instance is what every instance
            // and test sees.
            Assert.Equal(0, manager.IsCancelClicked(true));
            Assert.True(CUsageDataManager.isCancelClick);
            manager.IsCancelClicked(false);
            Assert.False(CUsageDataManager.isCancelClick);

            CRefManager references = new CRefManager();
            // After the count is reset to zero, two calls with 1 and one call with 2 should leave
            // a count that a call with 0 returns as 1. An argument of 3 returns -1.
            references.SetReferenceCount(0);
            references.GetReferenceCount(1);
            references.GetReferenceCount(1);
            references.GetReferenceCount(2);
            Assert.Equal(1, references.GetReferenceCount(0));
            Assert.Equal(-1, references.GetReferenceCount(3));
        }
    }
}
