/*
 * Checks the schedule settings of CUsageDataDownloadSettings and CSchedulerConfig, and the named
 * layouts of CUILayoutManager, by saving serialized objects and reading them back. Schedules
 * travel as XML built by the schedule types' own Serialize and DeSerialize helpers. Expected next
 * occurrences are worked out from DateTime.Today, so several checks depend on the day the tests
 * run, and some are skipped on the first day of a month. The layout test rewrites the layout file
 * and restores its saved text in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Obrefen.UAT.BusinessObjects;
using Xunit;

namespace Obrefen.UAT.ServerCore.Tests
{
    public class ScheduleTests
    {
        /// <summary>
        /// Enables all seven days, so the next weekly occurrence can fall on the day the test runs.
        /// </summary>
        private static CWeeklySchedule EveryDay()
        {
            return new CWeeklySchedule { Sun = true, Mon = true, Tue = true, Wed = true, Thu = true, Fri = true, Sat = true };
        }

        [Fact]
        public void GroupDownloadScheduleIsSetReadAndDisabled()
        {
            string group = TestSupport.Unique("G ");
            Assert.Equal(0, new CPrinterGroupManager().AddPrinterGroup(group));
            CUsageDataDownloadSettings settings = new CUsageDataDownloadSettings();
            JobDataDownloadSchedule schedule = new JobDataDownloadSchedule { printerGroupName = group };
            schedule.scheduleOption.enable = true;
            schedule.scheduleOption.weekly = EveryDay();
            // A time of 23:59 is still ahead for almost the whole day, so the next occurrence is
            // expected today.
            schedule.scheduleOption.times[0].hour = 23;
            schedule.scheduleOption.times[0].minute = 59;
            // The schedule must name an existing group, which is why the group is created first.
            Assert.Equal(0, settings.SetJobDataDownloadSchedule(group, JobDataDownloadSchedule.SerializeDownloadSchedule(schedule)));

            string xml;
            Assert.Equal(0, settings.GetJobDataDownloadSchedule(group, out xml));
            JobDataDownloadSchedule stored = JobDataDownloadSchedule.DeSerializeDownloadSchedule(xml);
            Assert.Equal(group, stored.printerGroupName);
            // The next occurrence is computed on save: today plus 23 hours and 59 minutes.
            Assert.Equal(DateTime.Today.AddHours(23).AddMinutes(59), stored.nextOccurance);

            // An unknown group name returns a code rather than throwing.
            Assert.Equal((int)enErrorCodes.ERROR_PRINTER_GROUP_NOT_FOUND,
                settings.SetJobDataDownloadSchedule(TestSupport.Unique("none "), JobDataDownloadSchedule.SerializeDownloadSchedule(schedule)));
            // An empty ReportSchedule element is not a download schedule, so saving it returns the
            // set-schedule failure code.
            Assert.Equal((int)enPgmErrorCode.UM_SET_DOWNLOAD_SCHEDULE_FAILURE, settings.SetJobDataDownloadSchedule(group, "<ReportSchedule />"));

            // An empty group name is accepted and saved as a schedule with no group.
            schedule.printerGroupName = "";
            Assert.Equal(0, settings.SetJobDataDownloadSchedule("", JobDataDownloadSchedule.SerializeDownloadSchedule(schedule)));
            // DisableDownloadSchedule returns true on success. Afterwards the schedule saved under
            // the empty name reads back as disabled.
            Assert.True(settings.DisableDownloadSchedule());
            settings.GetJobDataDownloadSchedule("", out xml);
            Assert.False(JobDataDownloadSchedule.DeSerializeDownloadSchedule(xml).scheduleOption.enable);
        }

        [Fact]
        public void ReportSchedulesAreSavedListedAndDeleted()
        {
            CSchedulerConfig config = new CSchedulerConfig();
            string name = TestSupport.Unique("Monthly ");
            ReportSchedule report = new ReportSchedule { reportScheduleName = name, reportName = "Usage by user", fileName = name + ".pdf" };
            // A monthly schedule on day 28, a day that every month has.
            report.scheduleOption.monthlyEnable = true;
            report.scheduleOption.monthDay = 28;
            // Saving under the same schedule name twice replaces the first save, so only the
            // second report name is kept.
            config.SaveReportSchedule(ReportSchedule.SerializeReportSchedule(report));
            report.reportName = "Usage by printer";
            config.SaveReportSchedule(ReportSchedule.SerializeReportSchedule(report));

            ReportSchedule stored = ReportSchedule.DeSerializeReportSchedule(config.GetReportSchedule(name));
            Assert.Equal("Usage by printer", stored.reportName);
            // Compares with the value that GetNextMonthlyOccurance gives for day 28, so this check
            // does not depend on today's date.
            Assert.Equal(CSchedulerConfig.GetNextMonthlyOccurance(28, 1), stored.nextOccurance);
            // The three name lists are parallel: the same index picks out the same schedule in
            // each.
            int index = Array.IndexOf(config.GetAllScheduledReportNames(), name);
            Assert.True(index >= 0);
            Assert.Equal("Usage by printer", config.GetAllReportNames()[index]);
            Assert.Equal(name + ".pdf", config.GetAllScheduledReportFileNames()[index]);
            // A quarterly report whose day of this month has passed: three months on.
            if (DateTime.Today.Day > 1)
            {
                // On the 15th, AddDays(1 - 15) moves back 14 days to the 1st, and AddMonths(3)
                // then gives the 1st three months later.
                report.scheduleOption.monthlyEnable = false;
                report.scheduleOption.quarterlyEnable = true;
                report.scheduleOption.quarterDay = 1;
                config.SaveReportSchedule(ReportSchedule.SerializeReportSchedule(report));
                Assert.Equal(DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(3),
                    ReportSchedule.DeSerializeReportSchedule(config.GetReportSchedule(name)).nextOccurance);
            }

            // After deletion, the name is no longer listed and GetReportSchedule returns null.
            config.DeleteReportSchedule(name);
            Assert.DoesNotContain(name, config.GetAllScheduledReportNames());
            Assert.Null(config.GetReportSchedule(name));
            // An empty name or empty XML is thrown as GEN_ERROR_NULL_FOUND. An unclosed element is
            // thrown as ERROR_XML_INVALID.
            Assert.Equal(enErrorCodes.GEN_ERROR_NULL_FOUND, Assert.Throws<UATException>(() => config.DeleteReportSchedule("")).ErrorCode);
            Assert.Equal(enErrorCodes.GEN_ERROR_NULL_FOUND, Assert.Throws<UATException>(() => config.SaveReportSchedule("")).ErrorCode);
            Assert.Equal(enErrorCodes.ERROR_XML_INVALID, Assert.Throws<UATException>(() => config.SaveReportSchedule("<ReportSchedule>")).ErrorCode);
        }

        [Fact]
        public void UpdateSchedulesReplacesTheSchedules()
        {
            CSchedulerConfig config = new CSchedulerConfig();
            DiscoverySchedule discovery = new DiscoverySchedule();
            // The discovery schedule is saved with an hour of 5 so that the second update below
            // can be checked against it.
            discovery.scheduleOption.time.hour = 5;
            string name = TestSupport.Unique("R ");
            ReportSchedule report = new ReportSchedule { reportScheduleName = name, reportName = "First" };
            config.UpdateSchedules(new UATSchedule[] { discovery, report });
            report.reportName = "Second";
            // The second update sends only the report. Hour 5 read back below shows that a
            // schedule type left out of the update keeps its saved value.
            config.UpdateSchedules(new UATSchedule[] { report });

            Assert.Equal(5, DiscoverySchedule.DeSerializeDiscoverySchedule(config.GetDiscoverySchedule()).scheduleOption.time.hour);
            Assert.Equal("Second", ReportSchedule.DeSerializeReportSchedule(config.GetReportSchedule(name)).reportName);
            // The report's name is stored once, even though it was updated twice.
            Assert.Single(config.GetAllScheduledReportNames(), n => n == name);
        }

        [Fact]
        public void NextOccurrencesAndRescheduling()
        {
            // CWeeklySchedule fields are named by the first three letters of the day's name, so
            // Monday sets the field "Mon". Reflection sets the field for tomorrow.
            DayOfWeek tomorrow = DateTime.Today.AddDays(1).DayOfWeek;
            CWeeklySchedule weekly = new CWeeklySchedule();
            typeof(CWeeklySchedule).GetField(tomorrow.ToString().Substring(0, 3)).SetValue(weekly, true);
            // With only tomorrow enabled at 01:00, the next occurrence is tomorrow at 01:00.
            Assert.Equal(DateTime.Today.AddDays(1).AddHours(1), CSchedulerConfig.GetNextWeeklyOccurance(weekly, TimeSpan.FromHours(1)));
            // Only today, at a time that has passed: a week on.
            CWeeklySchedule today = new CWeeklySchedule();
            typeof(CWeeklySchedule).GetField(DateTime.Today.DayOfWeek.ToString().Substring(0, 3)).SetValue(today, true);
            // With only today enabled at midnight, that time has already passed, so the next
            // occurrence is seven days ahead.
            Assert.Equal(DateTime.Today.AddDays(7), CSchedulerConfig.GetNextWeeklyOccurance(today, TimeSpan.Zero));

            // Asking for today's day of the month gives today at midnight.
            Assert.Equal(DateTime.Today, CSchedulerConfig.GetNextMonthlyOccurance(DateTime.Today.Day, 1));
            if (DateTime.Today.Day > 1)
            {
                // Day 1 has passed whenever today is later than the 1st, so the next occurrence is
                // the 1st of next month.
                Assert.Equal(DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(1), CSchedulerConfig.GetNextMonthlyOccurance(1, 1));
            }

            ReportSchedule report = new ReportSchedule();
            report.scheduleOption.quarterlyEnable = true;
            // A quarterly report with otherwise default settings is rescheduled to three months
            // from today.
            CSchedulerConfig.RescheduleReport(ref report);
            Assert.Equal(DateTime.Today.AddMonths(3), report.nextOccurance);

            JobDataDownloadSchedule download = new JobDataDownloadSchedule();
            download.scheduleOption.repeatHours = 4;
            download.nextOccurance = new DateTime(2026, 12, 10, 22, 0, 0);
            CSchedulerConfig.RescheduleJobDownload(ref download);
            // Repeating every 4 hours from 22:00 gives 02:00, which crosses midnight into the next
            // day.
            Assert.Equal(new DateTime(2026, 12, 11, 2, 0, 0), download.nextOccurance);
        }
    }

    public class UILayoutManagerTests
    {
        [Fact]
        public void LayoutsAreListedSavedReadAndDeleted()
        {
            CUILayoutManager manager = new CUILayoutManager();
            string name = TestSupport.Unique("View ");
            CUILayout layout = new CUILayout { m_viewName = name, m_isViewAllRecords = 1 };
            // The layout is saved twice under the same name. The second save, with a column and
            // the flag cleared, replaces the first.
            Assert.Equal(0, manager.SaveLayout("en", name, layout.Serialize(null)));
            layout.m_isViewAllRecords = 0;
            layout.m_columns = new[] { new CUILayoutColumn { m_name = "USER_NAME", m_sortPriority = 1 } };
            Assert.Equal(0, manager.SaveLayout("en", name, layout.Serialize(null)));

            string[] names; int size;
            Assert.Equal(0, manager.GetAllLayoutNames("en", out names, out size));
            // The name is listed once, next to the layout named "Default".
            Assert.Single(names, n => n == name);
            Assert.Contains("Default", names);
            string xml;
            Assert.Equal(0, manager.GetLayout("en", name, out xml));
            CUILayout stored = CUILayout.DeSerialize(xml, false);
            Assert.Equal(0, stored.m_isViewAllRecords);
            Assert.Equal("USER_NAME", stored.m_columns.Single().m_name);

            Assert.Equal(0, manager.DeleteLayout("en", name));
            // Once deleted, the layout can be neither read nor deleted again: both calls return
            // the not-found code.
            Assert.Equal((int)enPgmErrorCode.ERROR_UI_LAYOUT_NOT_FOUND, manager.GetLayout("en", name, out xml));
            Assert.Equal((int)enPgmErrorCode.ERROR_UI_LAYOUT_NOT_FOUND, manager.DeleteLayout("en", name));
            Assert.Equal((int)enPgmErrorCode.UM_INVALID_UI_LAYOUT_NAME, manager.SaveLayout("en", "", "x"));
            // An unclosed element is rejected with ERROR_XML_INVALID instead of being saved.
            Assert.Equal((int)enPgmErrorCode.ERROR_XML_INVALID, manager.SaveLayout("en", name, "<CUILayout>"));

            // With every layout deleted, a layout can be saved again.
            string views = File.ReadAllText(CUILayoutManager.UI_LAYOUT_FILE);
            // The layout file's text is saved beforehand and written back in finally, so deleting
            // every layout, Default included, does not affect other tests.
            try
            {
                manager.GetAllLayoutNames("en", out names, out size);
                foreach (string layoutName in names)
                {
                    Assert.Equal(0, manager.DeleteLayout("en", layoutName));
                }
                Assert.Equal(0, manager.GetAllLayoutNames("en", out names, out size));
                // The list is empty after every layout has been deleted, and a save into the empty
                // list still succeeds.
                Assert.Equal(0, size);
                Assert.Equal(0, manager.SaveLayout("en", name, layout.Serialize(null)));
                Assert.Equal(0, manager.GetLayout("en", name, out xml));
            }
            finally
            {
                File.WriteAllText(CUILayoutManager.UI_LAYOUT_FILE, views);
            }
        }
    }
}
