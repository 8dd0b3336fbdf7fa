/*
 * Tests printer discovery, model lookup and printer dates against simulated printers on loopback
 * addresses, which TestPrinter starts and stops on dispose. Discover runs a whole discovery and
 * returns its final status, and Macs reads a group's members from the database. Each test sets a
 * scope or adds printers, then checks the status and the groups the printers landed in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Obrefen.UAT.BusinessObjects;
using Xunit;

namespace Obrefen.UAT.ServerCore.Tests
{
    public class DiscoveryTests
    {
        private readonly CUATDiscovery discovery = new CUATDiscovery();
        private readonly CUATDiscoverySettings settings = new CUATDiscoverySettings();

        /// <summary>
        /// A second CUATDiscovery must be refused while the first runs, so the running state
        /// reaches beyond one instance. Status is polled every 100 ms until it leaves
        /// DiscoveryProgress or three minutes pass. On timeout, DiscoveryProgress is returned and
        /// the caller's assert fails.
        /// </summary>
        private DISCOVERY_STATUS Discover()
        {
            Assert.Equal(0, discovery.StartDiscovery());
            Assert.Equal((int)enErrorCodes.UAT_E_DISCOVERY_ALREADY_RUNNING, new CUATDiscovery().StartDiscovery());
            Stopwatch watch = Stopwatch.StartNew();
            int status;
            do
            {
                Thread.Sleep(100);
                discovery.GetDiscoveryStatus(out status);
            }
            while (status == (int)DISCOVERY_STATUS.DiscoveryProgress && watch.Elapsed < TimeSpan.FromMinutes(3));
            return (DISCOVERY_STATUS)status;
        }

        /// <summary>
        /// An unknown group gives an empty array, so the Contains checks need no null test.
        /// </summary>
        private static string[] Macs(string groupName)
        {
            CPrinterGroup group = new CPrintersData().GetPrinterGroup(groupName);
            return group == null ? new string[0] : group.printerCollection.Select(p => p.MacAddress).ToArray();
        }

        [Fact]
        public void BroadcastFindsPrintersAndNewModels()
        {
            settings.SetDiscoveryScope(new[] { "127.0.0.255" }, 1, true);
            using (TestPrinter supported = new TestPrinter("127.0.0.21", TestPrinter.SupportedSysObjectId, "Obrefen Phaser 8800DN;PS 3.0"))
            using (TestPrinter unknown = new TestPrinter("127.0.0.22", "1.3.6.1.4.1.253.8.62.1.25.1.1", "Obrefen Phaser 6180MFP;PS 3.0"))
            using (TestPrinter unsupported = new TestPrinter("127.0.0.23", "1.3.6.1.4.1.253.8.62.1.5.1.1", "Obrefen LabelPrint 100;PS 3.0"))
            {
                // The supported printer is expected in its model group at once. Only the unknown
                // model, not the unsupported one, is reported as new.
                Assert.Equal(DISCOVERY_STATUS.NewModelsFound, Discover());
                Assert.Contains(supported.MacAddress, Macs(TestPrinter.SupportedModel));
                Assert.True(new CPrintersData().GetPrinterGroup(TestPrinter.SupportedModel).IsModelGroup);

                string[] models; int size;
                Assert.Equal(0, discovery.GetDiscoveredNewPrinterModels(out models, out size));
                Assert.Equal(new[] { "Phaser 6180" }, models);
                // Only the models to be discovered are added: the UI makes the model supported first.
                Assert.Equal(0, discovery.UpdateNewPrinterModels(models, size));
                Assert.DoesNotContain(unknown.MacAddress, Macs("Phaser 6180"));
                Assert.Equal(0, settings.AddSupportedPrinterModels(models, size));
                Assert.Equal(0, discovery.UpdateNewPrinterModels(models, size));
                Assert.Contains(unknown.MacAddress, Macs("Phaser 6180"));

                // With every model now known, a run ends in DiscoveryComplete. Once the printers
                // are disposed, nothing answers and the status is NoPrinterFound.
                Assert.Equal(DISCOVERY_STATUS.DiscoveryComplete, Discover());
            }
            Assert.Equal(DISCOVERY_STATUS.NoPrinterFound, Discover());
        }

        [Fact]
        public void SweepFindsPrinters()
        {
            settings.SetDiscoveryScope(new[] { "127.0.0.255" }, 1, false);
            using (TestPrinter printer = new TestPrinter("127.0.0.31", TestPrinter.SupportedSysObjectId, "Obrefen Phaser 8800DN;PS 3.0"))
            {
                // With the last scope argument false and only a supported model answering, the
                // expected status is NewPrintersFound rather than NewModelsFound.
                Assert.Equal(DISCOVERY_STATUS.NewPrintersFound, Discover());
                Assert.Contains(printer.MacAddress, Macs(TestPrinter.SupportedModel));
            }
        }

        [Fact]
        public void PrintersAreAddedByIP()
        {
            string group = TestSupport.Unique("By IP ");
            Assert.Equal(0, new CPrinterGroupManager().AddPrinterGroup(group));
            using (TestPrinter supported = new TestPrinter("127.0.0.41", TestPrinter.SupportedSysObjectId, "Obrefen Phaser 8800DN;PS 3.0"))
            using (TestPrinter unknown = new TestPrinter("127.0.0.42", "1.3.6.1.4.1.253.8.62.1.26.1.1", "Obrefen Phaser 7500DT;PS 3.0"))
            {
                // On success AddPrinterByIP returns a discovery status, not 0. It puts both
                // printers in the user group, in either order, and makes the unknown model
                // supported.
                Assert.Equal((int)DISCOVERY_STATUS.DiscoveryComplete, new CUATDiscovery().AddPrinterByIP(new[] { "127.0.0.41", "127.0.0.42" }, group));
                Assert.Equal(new[] { supported.MacAddress, unknown.MacAddress }.OrderBy(m => m), Macs(group).OrderBy(m => m));
                string[] supportedModels; int size;
                settings.GetSupportedPrinterModels(out supportedModels, out size);
                Assert.Contains("Phaser 7500", supportedModels);
            }
        }

        [Fact]
        public void PrinterModelAndDateComeFromThePrinter()
        {
            using (TestPrinter printer = new TestPrinter("127.0.0.51", "1.3.6.1.4.1.253.8.62.1.27.1.1", "Obrefen Phaser 3300MFP;PCL"))
            using (TestPrinter otherDay = new TestPrinter("127.0.0.52", TestPrinter.SupportedSysObjectId, "Obrefen Phaser 8800DN;PS",
                "1.3.6.1.2.1.25.1.2.0 hex 07:E5:02:1C:0C:00:00:00"))
            {
                // The test expects the shortened model name taken from the description, and null
                // for an address where no test printer answers.
                Assert.Equal("Phaser 3300", new CSNMPSearch().GetPrinterModel("127.0.0.51"));
                Assert.Null(new CSNMPSearch().GetPrinterModel("127.0.0.53"));
                CJobDataDownloadThread download = new CJobDataDownloadThread(new CPrinter());
                Assert.Equal(DateTime.Today, download.GetPrinterDate("127.0.0.51"));
                // The first printer lacks the extra value the second one answers with, and is
                // expected to report today's date. The second printer's date is read from that
                // value.
                Assert.Equal(new DateTime(2021, 2, 28), download.GetPrinterDate("127.0.0.52"));
            }
        }
    }
}
