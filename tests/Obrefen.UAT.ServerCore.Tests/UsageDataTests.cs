/*
 * Drives CUsageDataManager over three imported jobs of one manually added printer and checks what
 * each query returns: usage and a summary for a user, layouts that filter and sort, user and
 * printer groups, report filters, deletion by date, and the import error codes. Every test imports
 * the jobs anew and reads results back from the XML the manager returns. The database keeps rows
 * from other tests, so checks that could meet those rows go through OwnUsers.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using Obrefen.UAT.BusinessObjects;
using Xunit;

namespace Obrefen.UAT.ServerCore.Tests
{
    public class UsageDataTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own two user names and
        /// MAC address, and its imported jobs do not collide with another test's.
        /// </summary>
        private readonly CUsageDataManager manager = new CUsageDataManager();
        private readonly string userA = TestSupport.Unique("a"), userB = TestSupport.Unique("b");
        private readonly string macAddress = TestSupport.NewMacAddress();

        /// <summary>
        /// Imports three jobs of a manually added printer: Monday 2 November 2026 (userA, black),
        /// Tuesday (userB, cyan, LPR) and Wednesday (userA, transparency).
        /// </summary>
        private void ImportJobs()
        {
            JobDataDownloadTests.SetCosts(TestPrinter.SupportedModel);
            string file = Path.Combine(Path.GetTempPath(), TestSupport.Unique("jar") + ".xml");
            File.WriteAllText(file, JobFiles.Xml(TestPrinter.SupportedModel,
                new Job { User = userA, End = new DateTime(2026, 11, 2, 9, 0, 0), Sheets = 1, BlackUsed = 10 },
                new Job { User = userB, End = new DateTime(2026, 11, 3, 9, 0, 0), Sheets = 2, BlackUsed = 0, CyanUsed = 20, Protocol = "LPR" },
                new Job { User = userA, End = new DateTime(2026, 11, 4, 9, 0, 0), Sheets = 3, MediaType = "Transparency" }));
            // Imports under macAddress as a new printer named "imported"; 0 means success.
            Assert.Equal(0, manager.ImportJAR(macAddress, "imported", "127.0.0.99", file));
        }

        /// <summary>
        /// Lists USER_NAME of every record in the order the manager returned them, so the
        /// assertions also check sort order.
        /// </summary>
        private static string[] Users(string usageXml)
        {
            return TestSupport.FromXml<CUsageRecordCollection>(usageXml).Select(r => r.USER_NAME).ToArray();
        }

        /// <summary>
        /// Keeps only this test's printer, for queries that span all printers and so also return
        /// rows from other tests.
        /// </summary>
        private string[] OwnUsers(string usageXml)
        {
            return TestSupport.FromXml<CUsageRecordCollection>(usageXml).Where(r => r.MAC_ADDRESS == macAddress).Select(r => r.USER_NAME).ToArray();
        }

        [Fact]
        public void UsageOfAUserWithItsSummary()
        {
            ImportJobs();
            string data, summaryXml;
            Assert.Equal(0, manager.GetUserUsageData(userA, "", out data, out summaryXml));
            Assert.Equal(new[] { userA, userA }, Users(data));
            CUsageSummary summary = TestSupport.FromXml<CUsageSummary>(summaryXml);
            // The two jobs have 1 and 3 sheets, giving 4 sheets and 2.0 sheets per job. The total
            // cost of 1.15 is the paper job's 1.1 plus the transparency job's 0.05.
            Assert.Equal((2L, 4L, 1.15, 2.0), (summary.TotalJobs, summary.TotalSheets, summary.TotalCost, summary.SheetsPerJob));
            // Paper: 1 sheet costing 1.0 for black and 0.1 for the sheet; transparency: 3 sheets, 0.05 for black.
            Assert.Equal((1L, 3L, 1.1, 0.02), (summary.TotalPaperJobs, summary.TotalTransparencyJobs, summary.CostPerPaper, summary.CostPerTransparency));
        }

        [Fact]
        public void LayoutsFilterAndSortThePrinterUsage()
        {
            ImportJobs();
            CUILayoutManager layouts = new CUILayoutManager();
            string tuesdays = TestSupport.Unique("Tuesdays ");
            // November, Tuesday and Wednesday only, sorted by sheets: userB's 2-sheet Tuesday job
            // comes before userA's 3-sheet Wednesday job, and Monday is left out.
            CUILayout layout = new CUILayout
            {
                m_viewName = tuesdays,
                m_startDate = new CUILayoutDate { m_dateTime = new DateTime(2026, 11, 1) },
                m_endDate = new CUILayoutDate { m_dateTime = new DateTime(2026, 11, 30, 23, 59, 59) },
                m_dayOfWeek = new CUILayoutDayOfWeek { m_tuesday = 1, m_wenesday = 1 },
                m_columns = new[] { new CUILayoutColumn { m_name = "JAT_SHEETS_PRINTED", m_sortPriority = 1 } }
            };
            // Serialize returns the text that is saved, so changing layout afterwards for oneDay
            // leaves this saved view as it is.
            layouts.SaveLayout("en", tuesdays, layout.Serialize(null));
            string byUser = TestSupport.Unique("By user ");
            // All records, sorted by user name first and end time second.
            layouts.SaveLayout("en", byUser, new CUILayout
            {
                m_viewName = byUser, m_isViewAllRecords = 1,
                m_columns = new[] { new CUILayoutColumn { m_name = "JAT_END_TIME", m_sortPriority = 2 }, new CUILayoutColumn { m_name = "USER_NAME", m_sortPriority = 1 } }
            }.Serialize(null));
            string oneDay = TestSupport.Unique("One day ");
            layout.m_viewName = oneDay;
            // Start and end are both midnight of 2 November, yet the Monday 9:00 job is expected,
            // so the end date has to cover its whole day. The empty day-of-week set replaces the
            // Tuesday and Wednesday filter.
            layout.m_startDate.m_dateTime = layout.m_endDate.m_dateTime = new DateTime(2026, 11, 2);
            layout.m_dayOfWeek = new CUILayoutDayOfWeek();
            layouts.SaveLayout("en", oneDay, layout.Serialize(null));
            string weekdays = TestSupport.Unique("Weekdays ");
            // Only Tuesday is chosen, with no dates, so the jobs are selected by weekday alone.
            layouts.SaveLayout("en", weekdays, new CUILayout { m_viewName = weekdays, m_dayOfWeek = new CUILayoutDayOfWeek { m_tuesday = 1 } }.Serialize(null));

            string data, summary;
            Assert.Equal(0, manager.GetPrinterUsageData(macAddress, tuesdays, out data, out summary));
            Assert.Equal(new[] { userB, userA }, Users(data));
            manager.GetPrinterUsageData(macAddress, byUser, out data, out summary);
            string[] expected = new[] { userA, userB }.OrderBy(u => u, StringComparer.Ordinal).ToArray();
            // userA's two jobs stay together and are placed before or after userB by ordinal
            // comparison of the names.
            Assert.Equal(userA == expected[0] ? new[] { userA, userA, userB } : new[] { userB, userA, userA }, Users(data));
            manager.GetPrinterUsageData(macAddress, oneDay, out data, out summary);
            Assert.Equal(new[] { userA }, Users(data));
            // The same day on a machine whose culture writes dates otherwise.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Running the same view under German culture checks that stored dates are read the
            // same way whatever the current culture. The finally block restores the culture so
            // that later tests, which run one at a time in this process, are not affected.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                manager.GetPrinterUsageData(macAddress, oneDay, out data, out summary);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(new[] { userA }, Users(data));
            // Weekdays without dates.
            Assert.Equal(0, manager.GetPrinterUsageData(macAddress, weekdays, out data, out summary));
            Assert.Equal(new[] { userB }, Users(data));
        }

        [Fact]
        public void UsageOfUserGroupsAndPrinterGroups()
        {
            ImportJobs();
            CUserGroupManager userGroups = new CUserGroupManager();
            string group = TestSupport.Unique("Team ");
            userGroups.AddUserGroup(group);
            // Only userB joins the new group, so the group query below should return userB's
            // Tuesday job alone.
            userGroups.AddUsersToGroup(TestSupport.ToXml(new CUserCollection { new CUser { UserName = userB } }), group);

            string data, summary;
            Assert.Equal(0, manager.GetUserGroupUsageData(group, "", false, out data, out summary));
            Assert.Equal(new[] { userB }, Users(data));
            // With the flag set and no group name, only userB, the one of the two users who is in
            // a group, is expected among this printer's rows.
            manager.GetUserGroupUsageData("", "", true, out data, out summary);
            Assert.Equal(new[] { userB }, OwnUsers(data));
            // With the flag clear and no group name, all three jobs are expected in the order of
            // their days.
            manager.GetUserGroupUsageData("", "", false, out data, out summary);
            Assert.Equal(new[] { userA, userB, userA }, OwnUsers(data));

            // The imported printer cannot download: it is in the manual, not the default, node of its model.
            Assert.Equal(0, manager.GetPrinterGroupUsageData("", "", false, "manualgroup", out data, out summary));
            Assert.Equal(3, OwnUsers(data).Length);
            manager.GetPrinterGroupUsageData("", "", false, "defaultgroup", out data, out summary);
            Assert.Empty(OwnUsers(data));
            string printers = TestSupport.Unique("Printers ");
            new CPrinterGroupManager().AddPrinterGroup(printers);
            new CPrintersData().AddPrintersToGroup(new CPrinterCollection { new CPrinter { MacAddress = macAddress } }, printers);
            manager.GetPrinterGroupUsageData(printers, "", false, "customgroup", out data, out summary);
            Assert.Equal(3, Users(data).Length);
            manager.GetPrinterGroupUsageData("", "", true, "customgroup", out data, out summary);
            Assert.Equal(3, OwnUsers(data).Length);
        }

        [Fact]
        public void ReportRecordsAreFiltered()
        {
            ImportJobs();
            StringCollection printers = new StringCollection { macAddress };
            CUsageRecordCollection records;
            string[] all = { "All Media" }, anyProtocol = { "All Protocol" };
            // Dates are passed as month/day/year strings. Sorting by JAT_SHEETS_PRINTED gives the
            // jobs in 1, 2, 3 order.
            Assert.Equal(0, manager.GetReportUsageRecords(all, 0, anyProtocol, printers, null, new StringCollection { "JAT_SHEETS_PRINTED" }, "11/1/2026", "11/30/2026", out records));
            Assert.Equal(new uint[] { 1, 2, 3 }, records.Select(r => r.JAT_SHEETS_PRINTED));
            manager.GetReportUsageRecords(all, 0, anyProtocol, printers, null, null, "11/3/2026", "11/3/2026", out records);
            Assert.Equal(new[] { userB }, records.Select(r => r.USER_NAME));
            // Colour selects only userB's cyan job. Mono with IPP below gets the other two, which
            // set no protocol.
            manager.GetReportUsageRecords(all, (byte)enPrinterType.Colour, anyProtocol, printers, null, null, "11/1/2026", "11/30/2026", out records);
            Assert.Equal(new[] { userB }, records.Select(r => r.USER_NAME));
            manager.GetReportUsageRecords(all, (byte)enPrinterType.Mono, new[] { "IPP" }, printers, null, null, "11/1/2026", "11/30/2026", out records);
            Assert.Equal(2, records.Count);
            // The filters combine: plain paper, LPR and userB together still select userB's job.
            manager.GetReportUsageRecords(new[] { "Plain Paper A4" }, 0, new[] { "LPR" }, printers, new StringCollection { userB }, null, "11/1/2026", "11/30/2026", out records);
            Assert.Equal(new[] { userB }, records.Select(r => r.USER_NAME));
            // Media names shorter than "Plain Paper", first and after another.
            manager.GetReportUsageRecords(new[] { "Label A4", "Transparency A4", "Film A4" }, 0, anyProtocol, printers, null, null, "11/1/2026", "11/30/2026", out records);
            Assert.Equal(new uint[] { 3 }, records.Select(r => r.JAT_SHEETS_PRINTED));
            // Null media and protocol lists and no printers still work when users are given,
            // returning userA's two jobs.
            manager.GetReportUsageRecords(null, 0, null, null, new StringCollection { userA }, null, "11/1/2026", "11/30/2026", out records);
            Assert.Equal(2, records.Count);
            // With neither printers nor users there is nothing to select from, and the call throws
            // ReportInsufficientInput instead of returning a code.
            Assert.Equal(enErrorCodes.ReportInsufficientInput,
                Assert.Throws<UATException>(() => manager.GetReportUsageRecords(all, 0, anyProtocol, null, null, null, "11/1/2026", "11/30/2026", out records)).ErrorCode);
        }

        [Fact]
        public void UsageIsDeletedBetweenDates()
        {
            ImportJobs();
            string printers = TestSupport.ToXml(new CPrinterCollection { new CPrinter { MacAddress = macAddress } });
            // Deletes this printer's rows from 2 to 3 November inclusive, which removes the Monday
            // and Tuesday jobs and leaves userA's Wednesday job.
            Assert.Equal(0, manager.DeleteUsageData(printers, "11/2/2026", "11/3/2026", false));
            string data, summary;
            manager.GetPrinterUsageData(macAddress, "", out data, out summary);
            Assert.Equal(new[] { userA }, Users(data));
            // An empty printer list with the flag set is still expected to remove this printer's
            // Wednesday job.
            Assert.Equal(0, manager.DeleteUsageData(TestSupport.ToXml(new CPrinterCollection()), "11/4/2026", "11/4/2026", true));
            manager.GetPrinterUsageData(macAddress, "", out data, out summary);
            Assert.Empty(Users(data));
        }

        [Fact]
        public void ImportRulesAnswerTheirCodes()
        {
            ImportJobs();
            CPrinter printer = new CPrintersData().GetPrinter(macAddress);
            Assert.Equal(TestPrinter.SupportedModel, printer.PrinterModel);
            Assert.False(printer.CanDownload);

            string file = Path.Combine(Path.GetTempPath(), TestSupport.Unique("jar") + ".xml");
            File.WriteAllText(file, JobFiles.Xml(TestPrinter.SupportedModel, new Job()));
            // Each import below checks one rule: a MAC that is already known, an unsupported
            // model, and a file without jobs each answer with their own code instead of throwing.
            Assert.Equal((int)enPgmErrorCode.ERROR_PRINTER_ALREADY_EXIST, manager.ImportJAR(macAddress, "again", "127.0.0.99", file));
            File.WriteAllText(file, JobFiles.Xml("Obrefen LabelPrint 100", new Job()));
            Assert.Equal((int)enPgmErrorCode.ERROR_UNSUPPORTED_PRINTER, manager.ImportJAR(TestSupport.NewMacAddress(), "label", "127.0.0.98", file));
            File.WriteAllText(file, JobFiles.Xml(TestPrinter.SupportedModel));
            Assert.Equal((int)enPgmErrorCode.UISvrErr_No_JobRecords, manager.ImportJAR(TestSupport.NewMacAddress(), "empty", "127.0.0.97", file));
        }
    }
}
