using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Obrefen.UAT.BusinessObjects;
using Xunit;

namespace Obrefen.UAT.ServerCore.Tests
{
    /// <summary>
    /// Each test sets costs for the model it uses and runs printers on addresses of its own, so
    /// results can be checked to the cent.
    /// </summary>
    public class JobDataDownloadTests
    {
        public const string MonoSysObjectId = "1.3.6.1.4.1.253.8.62.1.19.2.1";
        public const string MonoModel = "Obrefen Phaser 4510";
        /// <summary>
        /// The form is "oid type value". "int 3" lets the job data be downloaded, and "int 1" in
        /// DownloadStatusesTellWhatHappened gives JobDataDownloadDisabled.
        /// </summary>
        private const string DownloadEnabled = "1.3.6.1.4.1.253.8.83.1.1.2.1.7.1 int 3";
        private readonly CUsageDataManager manager = new CUsageDataManager();

        /// <summary>Black at 20 for two cartridges (10 a full one) and, for a model that prices media, A4 paper at 10 for 100 sheets.</summary>
        internal static void SetCosts(string model)
        {
            CConsumableCostCollection costs = new CConsumableCostCollection
            {
                new CConsumableCost { PrinterModel = model, ConsumableName = "Standard Black", NewCost = 20, Quantity = 2, EffectiveDate = new DateTime(2026, 1, 1) },
                new CConsumableCost { PrinterModel = model, ConsumableName = "Paper A4", ConsumableMedia = true, NewCost = 10, Quantity = 100, EffectiveDate = new DateTime(2026, 1, 1) }
            };
            Assert.Equal(0, new CConsumableCostManager().UpdateNewCost("en", TestSupport.ToXml(costs)));
        }

        /// <summary>
        /// Polls every 100 ms for up to three minutes. Returns the last status, which may still be
        /// JobDataDownloadProgress.
        /// </summary>
        private JOB_DATA_DOWNLOAD_STATUS WaitForDownload(string macAddress)
        {
            Stopwatch watch = Stopwatch.StartNew();
            int status;
            do
            {
                Thread.Sleep(100);
                Assert.Equal(0, manager.GetJobDataDownloadStatus(macAddress, out status));
            }
            while (status == (int)JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadProgress && watch.Elapsed < TimeSpan.FromMinutes(3));
            return (JOB_DATA_DOWNLOAD_STATUS)status;
        }

        /// <summary>
        /// The download may be started by printer MAC or by group name, but its status is always
        /// polled per printer MAC.
        /// </summary>
        private JOB_DATA_DOWNLOAD_STATUS Download(string printerMacOrGroupName, string macAddress)
        {
            Assert.Equal(0, manager.StartJobDataDownload(printerMacOrGroupName));
            return WaitForDownload(macAddress);
        }

        private CUsageRecordCollection PrinterUsage(string macAddress, out CUsageSummary summary)
        {
            string data, summaryXml;
            Assert.Equal(0, manager.GetPrinterUsageData(macAddress, "", out data, out summaryXml));
            summary = TestSupport.FromXml<CUsageSummary>(summaryXml);
            return TestSupport.FromXml<CUsageRecordCollection>(data);
        }

        /// <summary>
        /// The first job uses Job's defaults apart from 50 % black. The second ends at 10:00 today
        /// and prints 3 sheets. The totals of 5 sheets below mean the first counts 2.
        /// </summary>
        private static Job[] TwoJobs(string user)
        {
            return new[] { new Job { User = user, BlackUsed = 50 }, new Job { User = user, End = DateTime.Today.AddHours(10), Sheets = 3 } };
        }

        [Fact]
        public void XmlJobFileIsDownloadedPricedStoredAndWrittenToCsv()
        {
            SetCosts(TestPrinter.SupportedModel);
            string csvPath = Path.Combine(Path.GetTempPath(), TestSupport.Unique("csv"));
            Directory.CreateDirectory(csvPath);
            // True here and false after the downloads bracket the runs whose records are written
            // as CSV into csvPath.
            Assert.Equal(0, manager.SetSNMPCommunityName("public", csvPath, true));
            string user = TestSupport.Unique("u");
            using (TestPrinter printer = new TestPrinter("127.0.0.61", TestPrinter.SupportedSysObjectId, "Obrefen Phaser 8800DN;PS", DownloadEnabled))
            {
                CPrinter added = TestSupport.AddDiscoveredPrinter(printer, TestPrinter.SupportedModel);
                // A copy job is not a print job: it is left out.
                File.WriteAllText(Path.Combine(printer.Folder, "jobacct.xml"),
                    JobFiles.Xml(TestPrinter.SupportedModel, TwoJobs(user).Append(new Job { Type = "Copy", User = user }).ToArray()));
                // The file is saved in the current directory, named after the printer's address.
                Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "127.0.0.61.xml"), new CXMLJobDataDownload().DownloadJobRecords(added));

                Assert.Equal(JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadComplete, Download(printer.MacAddress, printer.MacAddress));
                // A second download of the same file stores nothing twice.
                Assert.Equal(JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadComplete, Download(printer.MacAddress, printer.MacAddress));
                manager.SetSNMPCommunityName("public", csvPath, false);

                CUsageSummary summary;
                CUsageRecordCollection jobs = PrinterUsage(printer.MacAddress, out summary);
                Assert.Equal(new[] { user, user }, jobs.Select(j => j.USER_NAME));
                // First job: 50 % black at 10 a cartridge is 5.0, plus 2 sheets at 10 for 100 is
                // 0.2, giving 5.2. Second job: 0.5 % black is 0.05, plus 3 sheets at 0.3, giving
                // 0.35.
                Assert.Equal(new[] { 5.2, 0.35 }, jobs.Select(j => Math.Round(j.JAT_TOTAL_JOB_COST, 6)));
                Assert.Equal(new[] { 0.2, 0.3 }, jobs.Select(j => Math.Round(j.JAT_MEDIA_COST, 6)));
                // 2 + 3 sheets; 5.2 + 0.35 = 5.55; 5.55 / 5 sheets = 1.11 a sheet.
                Assert.Equal((2L, 5L, 5.55, 1.11), (summary.TotalJobs, summary.TotalSheets, summary.TotalCost, summary.CostPerPaper));

                string groups;
                new CUserGroupManager().GetUserGroups(out groups);
                // A user with no group is listed in the group whose name is empty.
                Assert.Contains(TestSupport.FromXml<CUserGroupCollection>(groups).Single(g => g.GroupName == "").userCollection, u => u.UserName == user);
                CPrinter stored = new CPrintersData().GetPrinter(printer.MacAddress);
                // The last job date is the latest job end, 10:00 today.
                Assert.Equal(DateTime.Today.AddHours(10), stored.LastJobDate);
                Assert.Equal(DateTime.Today, stored.LastDownloadDate.Date);
                string[] csv = File.ReadAllLines(Path.Combine(csvPath, "127.0.0.61.dat")).Where(l => l != "").ToArray();
                // A header and two jobs: the second download wrote no rows, just as it stored
                // none.
                Assert.Equal(3, csv.Length);
                string[] header = csv[0].Split('\t'), row = csv[2].Split('\t');
                Assert.Equal(header.Length, row.Length);
                var values = header.Zip(row).ToDictionary(column => column.First, column => column.Second);
                // These are the second job's values, so black is "0.5" with the costs worked out
                // above.
                Assert.Equal((user, TestPrinter.SupportedModel, "0.5", 0.35, 0.3), (values["USER_NAME"], values["PRINTER_MODEL"], values["JAT_STD_BLACK_USED"],
                    Math.Round(double.Parse(values["JAT_TOTAL_JOB_COST"]), 6), Math.Round(double.Parse(values["JAT_MEDIA_COST"]), 6)));
            }
        }

        [Fact]
        public void DatFileOfAGroupIsDownloaded()
        {
            SetCosts(MonoModel);
            string user = TestSupport.Unique("u");
            string group = TestSupport.Unique("Dat ");
            using (TestPrinter printer = new TestPrinter("127.0.0.62", MonoSysObjectId, "Obrefen Phaser 4510DT;PCL", DownloadEnabled))
            {
                CPrinter stored = TestSupport.AddDiscoveredPrinter(printer, MonoModel);
                new CPrinterGroupManager().AddPrinterGroup(group);
                // The group holds only this printer, so a download by group name reaches just it.
                new CPrintersData().AddPrintersToGroup(new CPrinterCollection { stored }, group);
                File.WriteAllText(Path.Combine(printer.Folder, "jobacct.dat"), JobFiles.Dat(TwoJobs(user)));
                string file = new CHttpJobDataDownload().DownloadJobRecords(stored);
                Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "127.0.0.62.dat"), file);
                File.Delete(file);

                Assert.Equal(JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadComplete, Download(group, printer.MacAddress));
                CUsageSummary summary;
                CUsageRecordCollection jobs = PrinterUsage(printer.MacAddress, out summary);
                Assert.Equal(new[] { "report.pdf", "report.pdf" }, jobs.Select(j => j.JAT_JOB_NAME));
                // The model leaves media out of its costs.
                Assert.Equal(new[] { 5.0, 0.05 }, jobs.Select(j => Math.Round(j.JAT_TOTAL_JOB_COST, 6)));
                Assert.Equal(DateTime.Today.AddHours(10), jobs[1].JAT_END_TIME);
            }
        }

        [Fact]
        public void JobMibsAreReadWhenThePrinterServesNoFile()
        {
            // Two printers serve no job file, so their records come from job MIBs in two formats.
            // The third serves a file but is disabled with EnablePrinter.
            string pwgUser = TestSupport.Unique("p"), gpidUser = TestSupport.Unique("g");
            using (TestPrinter pwg = new TestPrinter("127.0.0.63", TestPrinter.SupportedSysObjectId, "Obrefen Phaser 8800DN;PS",
                new[] { DownloadEnabled }.Concat(JobFiles.Pwg(TwoJobs(pwgUser))).ToArray()))
            using (TestPrinter gpid = new TestPrinter("127.0.0.64", MonoSysObjectId, "Obrefen Phaser 4510DT;PCL",
                new[] { DownloadEnabled }.Concat(JobFiles.Gpid(TwoJobs(gpidUser))).ToArray()))
            using (TestPrinter disabled = new TestPrinter("127.0.0.68", TestPrinter.SupportedSysObjectId, "Obrefen Phaser 8800DN;PS", DownloadEnabled))
            {
                TestSupport.AddDiscoveredPrinter(pwg, TestPrinter.SupportedModel);
                TestSupport.AddDiscoveredPrinter(gpid, MonoModel);
                TestSupport.AddDiscoveredPrinter(disabled, TestPrinter.SupportedModel);
                File.WriteAllText(Path.Combine(disabled.Folder, "jobacct.xml"), JobFiles.Xml(TestPrinter.SupportedModel, TwoJobs(pwgUser)));
                Assert.Equal(0, manager.EnablePrinter(disabled.MacAddress, false));

                // All printers: every printer of a model group that may be downloaded.
                Assert.Equal(0, manager.StartJobDataDownload(""));
                Assert.Equal(JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadComplete, WaitForDownload(pwg.MacAddress));
                Assert.Equal(JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadComplete, WaitForDownload(gpid.MacAddress));
                // The status is not checked. Waiting keeps the empty-usage check below from
                // running before the download ends.
                WaitForDownload(disabled.MacAddress);

                CUsageSummary summary;
                CUsageRecordCollection jobs = PrinterUsage(pwg.MacAddress, out summary);
                Assert.Equal(new[] { pwgUser, pwgUser }, jobs.Select(j => j.USER_NAME));
                Assert.Equal(new[] { DateTime.Today.AddHours(9), DateTime.Today.AddHours(10) }, jobs.Select(j => j.JAT_END_TIME));
                // 2 + 3 sheets, the same as from a job file.
                Assert.Equal(5L, summary.TotalSheets);
                jobs = PrinterUsage(gpid.MacAddress, out summary);
                Assert.Equal(new[] { gpidUser, gpidUser }, jobs.Select(j => j.USER_NAME));
                Assert.Equal(new[] { "Paper", "Paper" }, jobs.Select(j => j.JAT_MEDIA_TYPE));
                Assert.Empty(PrinterUsage(disabled.MacAddress, out summary));
            }
        }

        [Fact]
        public void StoringJobsTellsADateChangeAndAFailure()
        {
            CPrinter printer = TestSupport.AddDiscoveredPrinters(TestPrinter.SupportedModel, 1)[0];
            // The record ends the day before the stored last job date, which sets dateChange.
            printer.LastJobDate = DateTime.Today;
            CDownloadedJobRecordCollection jobs = new CDownloadedJobRecordCollection();
            jobs.Add(new CDownloadedJobRecord { UserName = TestSupport.Unique("u"), EndTime = DateTime.Today.AddDays(-1) });
            bool dateChange = false;
            new CJobDatabase().AddJobRecords(printer, jobs, ref dateChange);
            Assert.True(dateChange);

            // The database is not reachable.
            string config = File.ReadAllText("UAT.config");
            // Port 1 makes the database unreachable. The config is restored in finally so later
            // tests can reach the database again. Any exception type passes.
            File.WriteAllText("UAT.config", config.Replace("Port=5432", "Port=1"));
            try
            {
                Assert.ThrowsAny<Exception>(() => new CJobDatabase().AddJobRecords(printer, jobs, ref dateChange));
            }
            finally
            {
                File.WriteAllText("UAT.config", config);
            }
        }

        [Fact]
        public void DownloadStatusesTellWhatHappened()
        {
            string user = TestSupport.Unique("u");
            using (TestPrinter disabled = new TestPrinter("127.0.0.65", TestPrinter.SupportedSysObjectId, "Obrefen Phaser 8800DN;PS",
                "1.3.6.1.4.1.253.8.83.1.1.2.1.7.1 int 1"))
            using (TestPrinter otherDay = new TestPrinter("127.0.0.66", TestPrinter.SupportedSysObjectId, "Obrefen Phaser 8800DN;PS",
                DownloadEnabled, "1.3.6.1.2.1.25.1.2.0 hex 07:E5:02:1C:0C:00:00:00"))
            using (TestPrinter empty = new TestPrinter("127.0.0.67", TestPrinter.SupportedSysObjectId, "Obrefen Phaser 8800DN;PS", DownloadEnabled))
            {
                foreach (TestPrinter printer in new[] { disabled, otherDay, empty })
                {
                    TestSupport.AddDiscoveredPrinter(printer, TestPrinter.SupportedModel);
                }
                File.WriteAllText(Path.Combine(otherDay.Folder, "jobacct.xml"), JobFiles.Xml(TestPrinter.SupportedModel, TwoJobs(user)));
                // A job file with no jobs gives JobDataDownloadNoRecordsToUpdate.
                File.WriteAllText(Path.Combine(empty.Folder, "jobacct.xml"), JobFiles.Xml(TestPrinter.SupportedModel));

                Assert.Equal(JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadDisabled, Download(disabled.MacAddress, disabled.MacAddress));
                Assert.Equal(JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadDateMismatch, Download(otherDay.MacAddress, otherDay.MacAddress));
                Assert.Equal(JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadNoRecordsToUpdate, Download(empty.MacAddress, empty.MacAddress));
            }
            // An unknown MAC throws UATException rather than returning an error code.
            Assert.Equal(enErrorCodes.ERROR_PRINTER_NOT_FOUND,
                Assert.Throws<UATException>(() => manager.StartJobDataDownload(TestSupport.NewMacAddress())).ErrorCode);

            // With cancel set, even an unknown MAC reads as cancelled. The flag is cleared before
            // the assertion, so a failure does not leave it set for other tests.
            manager.IsCancelClicked(true);
            int status;
            manager.GetJobDataDownloadStatus(TestSupport.NewMacAddress(), out status);
            manager.IsCancelClicked(false);
            Assert.Equal((int)JOB_DATA_DOWNLOAD_STATUS.jobDataDownloadCancelled, status);
        }
    }
}
