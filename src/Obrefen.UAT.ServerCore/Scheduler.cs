/*
 * Keeps the server's discovery, job-download and report schedules in one XML file and works out
 * when each should next run. Each instance method of CSchedulerConfig loads the whole file through
 * CScheduleConfigFile.DeSerializeScheduleConfigFile and edits that in-memory copy; the ones that
 * change a schedule then write the whole object back with SerializeScheduleConfigFile. Schedules
 * pass in and out as serialized strings. Next-run times come from two calculators:
 * GetNextWeeklyOccurance, for day-of-week flags plus a time of day, and GetNextMonthlyOccurance,
 * for a day of the month. The static Reschedule methods only change the object passed to them and
 * never touch the file, so the caller has to save the result.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using Obrefen.UAT.BusinessObjects;

using NETCONLib;

namespace Obrefen.UAT.ServerCore
{
    #region UAT_ScheduleConfig Classes

    /// <summary>
    /// Holds no state of its own. Every call works on a fresh copy read from the configuration
    /// file, so a change made by one call is seen by the next only after it has been saved.
    /// </summary>
    public class CSchedulerConfig
    {
        #region Constructor
        public CSchedulerConfig()
        {
        }
        #endregion Constructor

        #region Discovery Scheduling Configuration

        /// <summary>
        /// Method to Get DiscoverySchedule information from Configuration File
        /// </summary>
        /// <returns>string</returns>
        public string GetDiscoverySchedule()
        {
            try
            {
                // Reads the whole file but returns only the discovery part, serialized back to a
                // string. A read failure arrives as the UATException raised by the loader.
                CScheduleConfigFile scheduleData = CScheduleConfigFile.DeSerializeScheduleConfigFile();
                
                return DiscoverySchedule.SerializeDiscoverySchedule(scheduleData.discoverySchedule);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Method to Set Discovery Schedule in Configuration file
        /// </summary>
        /// <param name="discoverySchedule">string</param>
        public void SetDiscoverySchedule(string discoverySchedule)
        {
            // Null and empty input are rejected before the file is read, so a bad call never
            // rewrites the file.
            if ((discoverySchedule == null) || (discoverySchedule == ""))
            {
                UATException exceptionData = new UATException(enErrorCodes.GEN_ERROR_NULL_FOUND, "");
                throw exceptionData;
            }
            try
            {
                CScheduleConfigFile scheduleData = CScheduleConfigFile.DeSerializeScheduleConfigFile();
                // The stored discovery schedule is replaced outright by the parsed one; nothing
                // from the old entry is kept.
                scheduleData.discoverySchedule = DiscoverySchedule.DeSerializeDiscoverySchedule(discoverySchedule);
                TimeSpan eventTime = new TimeSpan(scheduleData.discoverySchedule.scheduleOption.time.hour, scheduleData.discoverySchedule.scheduleOption.time.minute, 0);
                // When the schedule is disabled, nextOccurance is not recomputed and keeps
                // whatever value the incoming string carried.
                if (scheduleData.discoverySchedule.scheduleOption.enable)
                {
                    scheduleData.discoverySchedule.nextOccurance = GetNextWeeklyOccurance(scheduleData.discoverySchedule.scheduleOption.weekly, eventTime);
                }
                // The whole file is written back, including the job and report schedules that were
                // just read unchanged.
                CScheduleConfigFile.SerializeScheduleConfigFile(scheduleData);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Method to reschedule Discovery event after current Discovery has already occured
        /// </summary>
        /// <param name="discoverySchedule">ref DiscoverySchedule</param>
        public static void RescheduleDiscovery(ref DiscoverySchedule discoverySchedule)
        {
           
            try
            {
                // Computes the next run from the current clock, not from the previous
                // nextOccurance, and ignores the enable flag. The object changes only in memory,
                // so the caller must save it.
                TimeSpan eventTime = new TimeSpan(discoverySchedule.scheduleOption.time.hour, discoverySchedule.scheduleOption.time.minute, 0);
                discoverySchedule.nextOccurance = GetNextWeeklyOccurance(discoverySchedule.scheduleOption.weekly, eventTime);
            }
            catch
            {
                throw;
            }
        }

        #endregion Discovery Scheduling Configuration
        #region JobDownload Scheduling Configuration

        /// <summary>
        /// Method to get Job Download Shedule from Configuration File based on Printer Group Name
        /// </summary>
        /// <param name="printerGroupName">string</param>
        /// <returns>String</returns>
        public string GetJobDownloadSchedule(string printerGroupName)
        {
            try
            {
                CScheduleConfigFile scheduleData = CScheduleConfigFile.DeSerializeScheduleConfigFile();
                //search downloadScheduleStruct for a matching name
                foreach (JobDataDownloadSchedule downloadShedule in scheduleData.JobDownloadSchedules)
                {
                    // Returns the first entry whose printer group name matches exactly. Null means
                    // no entry matched; it is not an error.
                    if (downloadShedule.printerGroupName == printerGroupName)
                    {
                        return JobDataDownloadSchedule.SerializeDownloadSchedule(downloadShedule);
                    }
                }
                return null;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Method to Set Job Download Schedule 
        /// </summary>
        /// <param name="printerGroupName">string</param>
        /// <param name="downloadSchedule">string</param>
        public void SetJobDownloadSchedule(string printerGroupName, string downloadSchedule)
        {
            // Get data from SchedulerConfigFile
            try
            {
                // The existing entry for printerGroupName is removed first. The method therefore
                // replaces an entry, and with an empty downloadSchedule it deletes one.
                CScheduleConfigFile scheduleData = CScheduleConfigFile.DeSerializeScheduleConfigFile();
                //search downloadScheduleStruct for a matching name and remove it.
                int index = 0;
                // Removal inside the foreach is followed at once by break, so the enumerator is
                // never advanced over the changed collection. Only the first matching entry is
                // removed.
                foreach (JobDataDownloadSchedule downloadSch in scheduleData.JobDownloadSchedules)
                {
                    if (downloadSch.printerGroupName == printerGroupName)
                    {
                        scheduleData.JobDownloadSchedules.RemoveAt(index);
                        break;
                    }
                    index++;
                }
                //would have removed entry. Now add the new Job Data Download for this printer group
                if ((downloadSchedule == null) || (downloadSchedule == ""))
                {
                    // A null or empty downloadSchedule acts as a delete: the file is saved without
                    // the removed entry and nothing is added.
                    CScheduleConfigFile.SerializeScheduleConfigFile(scheduleData);
                    return;
                }
                else
                {
                    // The added entry takes its printer group name from the serialized text, not
                    // from the printerGroupName argument. The argument only chooses which entry to
                    // remove.
                    JobDataDownloadSchedule downloadScheduleTemp = JobDataDownloadSchedule.DeSerializeDownloadSchedule(downloadSchedule);

                        bool isTimeEnabled = true;
                        if (!downloadScheduleTemp.scheduleOption.enable)
                        {
                            isTimeEnabled = false;
                        }

                        if (isTimeEnabled)
                        {
                            // A repeatHours of zero means fixed times of day. The earliest
                            // upcoming run among up to three time slots is chosen.
                            if (downloadScheduleTemp.scheduleOption.repeatHours == 0)
                            {
                                // MinValue marks "no candidate yet". The Year <= 1 test lets the
                                // first valid slot win; after that, a slot replaces it only if it
                                // is earlier.
                                downloadScheduleTemp.nextOccurance = DateTime.MinValue;
                                TimeSpan eventTime;
                                DateTime tempNextOccurance = DateTime.MinValue;
                                // Exactly three slots are read, so times must hold at least three
                                // entries. A slot whose hour is 24 is skipped. If all three are
                                // skipped, nextOccurance stays MinValue.
                                for (int index1 = 0; index1 < 3; index1++)
                                {
                                    if (downloadScheduleTemp.scheduleOption.times[index1].hour != 24)
                                    {
                                        eventTime = new TimeSpan(downloadScheduleTemp.scheduleOption.times[index1].hour, downloadScheduleTemp.scheduleOption.times[index1].minute, 0);
                                        tempNextOccurance = GetNextWeeklyOccurance(downloadScheduleTemp.scheduleOption.weekly, eventTime);
                                        // Example: weekly is Tuesday and Thursday, the slots are
                                        // 08:00 and 14:00, and it is now Tuesday 10:00. Slot 08:00
                                        // has passed today, giving Thursday 08:00. Slot 14:00
                                        // gives Tuesday 14:00, which is earlier and is kept.
                                        if (tempNextOccurance < downloadScheduleTemp.nextOccurance || downloadScheduleTemp.nextOccurance.Year <= 1)
                                        {
                                            downloadScheduleTemp.nextOccurance = tempNextOccurance;
                                        }
                                    }
                                }
                            }
                            else//if the schedule type is repeat hourly
                            {
                                TimeSpan eventTime;
                                DateTime now = DateTime.Now;
                                TimeSpan nowTOD = now.TimeOfDay;

                                // Hourly mode starts at the next whole hour. At 14:20 the event
                                // time is 15:00. At 23:xx it is 00:00, which is never later than
                                // the current time of day, so GetNextWeeklyOccurance moves it to
                                // the next scheduled day at midnight.
                                if (nowTOD.Hours == 23)
                                {
                                    eventTime = new TimeSpan(0, 0, 0);
                                }
                                else
                                {
                                    eventTime = new TimeSpan(nowTOD.Hours + 1, 0, 0);
                                }
                                // The hourly start must still fall on a day enabled in weekly. If
                                // today is not enabled, the next enabled day at that hour is used.
                                downloadScheduleTemp.nextOccurance = GetNextWeeklyOccurance(downloadScheduleTemp.scheduleOption.weekly, eventTime);
                            }
                            // The new entry is appended to the end of the list, not put back where
                            // the old one was.
                            scheduleData.JobDownloadSchedules.Add(downloadScheduleTemp);
                            CScheduleConfigFile.SerializeScheduleConfigFile(scheduleData);
                        }
                        else
                        {
                            // A disabled schedule is stored with whatever nextOccurance it was
                            // sent with.
                            scheduleData.JobDownloadSchedules.Add(downloadScheduleTemp);
                            CScheduleConfigFile.SerializeScheduleConfigFile(scheduleData);
                        }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Disable Download Schedule So that No automatic Downloading gets done
        /// </summary>
        /// <returns>bool</returns>
        public bool DisableDownloadSchedule()
        {
            // Returns true only when an entry with an empty printer group name was found, switched
            // off and saved. It returns false when there is no such entry, leaving the file as is.
            // It also returns false when any step throws, because every exception is swallowed
            // here.
            bool disabled;
            try
            {
                CScheduleConfigFile scheduleData = CScheduleConfigFile.DeSerializeScheduleConfigFile();
                JobDataDownloadSchedule tempSchedule = null;
                int index = 0;
                foreach (JobDataDownloadSchedule downloadSch in scheduleData.JobDownloadSchedules)
                {
                    if (downloadSch.printerGroupName == "")
                    {
                        tempSchedule = downloadSch;
                        scheduleData.JobDownloadSchedules.RemoveAt(index);
                        break;
                    }
                    index++;
                }
                if (tempSchedule != null)
                {
                    tempSchedule.scheduleOption.enable = false;
                    // The entry is removed and appended again, so after saving it sits at the end
                    // of the list. Other entries keep their enable flags.
                    scheduleData.JobDownloadSchedules.Add(tempSchedule);
                    CScheduleConfigFile.SerializeScheduleConfigFile(scheduleData);
                }
                else
                {
                    return false;
                }
                disabled = true;
            }
            catch { disabled = false; }
            return disabled;
        }

        /// <summary>
        /// Method to Reschedule Download Schedule after the shedule has elapsed
        /// </summary>
        /// <param name="downloadSchedule">ref JobDataDownloadSchedule</param>
        public static void RescheduleJobDownload(ref JobDataDownloadSchedule downloadSchedule)
        {
            try
            {
                // In hourly mode the step is taken from the stored nextOccurance, not from now,
                // and the weekly days are not consulted. A stored 09:00 with repeatHours 2 becomes
                // 11:00, even if that time is already past or falls on an unscheduled day.
                if (downloadSchedule.scheduleOption.repeatHours != 0)
                {
                    downloadSchedule.nextOccurance = downloadSchedule.nextOccurance.AddHours(downloadSchedule.scheduleOption.repeatHours);
                }
                else
                {
                    // Fixed-time mode repeats the earliest-of-three search used by
                    // SetJobDownloadSchedule, recomputed from the current clock. The result exists
                    // only in the passed object until the caller saves it.
                    DateTime soonestOccurance = DateTime.MinValue;
                    downloadSchedule.nextOccurance = DateTime.MinValue;
                    for (int index = 0; index < 3; index++)
                    {
                        if (downloadSchedule.scheduleOption.times[index].hour != 24)
                        {
                            TimeSpan eventTime = new TimeSpan(downloadSchedule.scheduleOption.times[index].hour, downloadSchedule.scheduleOption.times[index].minute, 0);

                            soonestOccurance = GetNextWeeklyOccurance(downloadSchedule.scheduleOption.weekly, eventTime);
                            if (soonestOccurance < downloadSchedule.nextOccurance || downloadSchedule.nextOccurance.Year <= 1)
                            {
                                //the next soonest scheduled Time of day
                                downloadSchedule.nextOccurance = soonestOccurance;
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion Job Download Scheduling Configuration

        #region Report Scheduling Configuration

        /// <summary>
        /// method to Get all Report names
        /// </summary>
        /// <returns>string[]</returns>
        public string[] GetAllScheduledReportNames()
        {
            string[] scheduledReports = null; ;
            try
            {
                CScheduleConfigFile scheduleData = CScheduleConfigFile.DeSerializeScheduleConfigFile();
                // The array is sized to the collection and filled in collection order, with null
                // wherever an entry's name is null. Index i here matches index i from
                // GetAllScheduledReportFileNames and GetAllReportNames only if the file does not
                // change between the calls, since each call reads it afresh.
                scheduledReports = new string[scheduleData.ReportSchedules.Count];
                int index = 0;

                foreach (ReportSchedule reportSched in scheduleData.ReportSchedules)
                {
                    scheduledReports[index] = reportSched.reportScheduleName;
                    index++;
                }
            }
            catch
            {
                throw;
            }
            return scheduledReports;
        }

        /// <summary>
        /// Method to save Report Configuration
        /// </summary>
        /// <param name="reportSchedule">string</param>
        public void SaveReportSchedule(string reportSchedule)
        {
            if ((reportSchedule == null) || (reportSchedule == ""))
            {
                UATException exceptionData = new UATException(enErrorCodes.GEN_ERROR_NULL_FOUND, "");
                throw exceptionData;
            }
            try
            {
                // The input is parsed before the file is read, so malformed text fails without
                // touching the file.
                ReportSchedule newReportSchedule = ReportSchedule.DeSerializeReportSchedule(reportSchedule);

                CScheduleConfigFile scheduleData = CScheduleConfigFile.DeSerializeScheduleConfigFile();
                //search reportScheduleStruct for a matching name and remove it.
                int index = 0;
                // Report schedules are keyed by reportScheduleName. The first entry with the same
                // name is removed and the new one appended, so saving a name again replaces it.
                foreach (ReportSchedule reportSched in scheduleData.ReportSchedules)
                {
                    if (reportSched.reportScheduleName == newReportSchedule.reportScheduleName)
                    {
                        scheduleData.ReportSchedules.RemoveAt(index);
                        break;
                    }
                    index++;
                }
                //would have removed entry. Now add the new Report Schedule for this Report
                if ((newReportSchedule.printer != null) || (newReportSchedule.fileName != null)
                      || (newReportSchedule.toAddresses != null) || (newReportSchedule.ccAddresses != null))
                {
                    // A nextOccurance is computed only when at least one output target (printer,
                    // file, to or cc) is set. The four flags are checked in order and each enabled
                    // one overwrites the one before, so quarterly beats monthly, which beats
                    // fortnightly, which beats weekly.
                    if (newReportSchedule.scheduleOption.weeklyEnable)
                    {
                        // An event time of 00:00 is never later than the current time of day, so
                        // the weekly finder always picks a later day, at midnight. For example, a
                        // call on Monday with only Monday checked gives next Monday 00:00.
                        TimeSpan eventTime = new TimeSpan(0, 0, 0);
                        newReportSchedule.nextOccurance = GetNextWeeklyOccurance(newReportSchedule.scheduleOption.weekly, eventTime);
                    }
                    if (newReportSchedule.scheduleOption.fortnightlyEnable)
                    {
                        TimeSpan eventTime = new TimeSpan(0, 0, 0);
                        // Fortnightly days use the same seven-day search, so the first fortnightly
                        // run falls within the coming week. The fourteen-day gap only comes from
                        // RescheduleReport.
                        newReportSchedule.nextOccurance = GetNextWeeklyOccurance(newReportSchedule.scheduleOption.fortnightly, eventTime);
                    }
                    if (newReportSchedule.scheduleOption.monthlyEnable)
                    {
                        // Gives day monthDay of this month if it has not passed, clamped to the
                        // month's last day; otherwise that day one month on.
                        newReportSchedule.nextOccurance = GetNextMonthlyOccurance(newReportSchedule.scheduleOption.monthDay, 1/*Months*/);
                    }
                    if (newReportSchedule.scheduleOption.quarterlyEnable)
                    {
                        newReportSchedule.nextOccurance = GetNextMonthlyOccurance(newReportSchedule.scheduleOption.quarterDay, 3/*Months*/);
                    }
                }
                // The entry is added even when no output target is set, keeping the nextOccurance
                // it arrived with.
                scheduleData.ReportSchedules.Add(newReportSchedule);
                CScheduleConfigFile.SerializeScheduleConfigFile(scheduleData);
              
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Method to get report schedule information based on reportScheduleName
        /// </summary>
        /// <param name="reportScheduleName">Strign</param>
        /// <returns>string</returns>
        public string GetReportSchedule(string reportScheduleName)
        {
            if ((reportScheduleName == null) || (reportScheduleName == ""))
            {
                UATException exceptionData = new UATException(enErrorCodes.GEN_ERROR_NULL_FOUND, "");
                throw exceptionData;
            }
            try
            {
                CScheduleConfigFile scheduleData = CScheduleConfigFile.DeSerializeScheduleConfigFile();
                //search reportScheduleStruct for a matching name
                foreach (ReportSchedule reportScheduleInfo in scheduleData.ReportSchedules)
                {
                    // The name must match exactly. Null is returned when no report schedule has
                    // that name.
                    if (reportScheduleInfo.reportScheduleName == reportScheduleName)
                    {
                        return ReportSchedule.SerializeReportSchedule(reportScheduleInfo);
                    }
                }
                return null;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Method to Delete Report Configuration
        /// </summary>
        /// <param name="reportScheduleName">string</param>
        public void DeleteReportSchedule(string reportScheduleName)
        {
            if ((reportScheduleName == null) || (reportScheduleName == ""))
            {
                UATException exceptionData = new UATException(enErrorCodes.GEN_ERROR_NULL_FOUND, "");
                throw exceptionData;
            }
            try
            {
                CScheduleConfigFile scheduleData = CScheduleConfigFile.DeSerializeScheduleConfigFile();
                //search reportScheduleStruct for a matching name and remove it.
                int index = 0;
                foreach (ReportSchedule reportSched in scheduleData.ReportSchedules)
                {
                    if (reportSched.reportScheduleName == reportScheduleName)
                    {
                        scheduleData.ReportSchedules.RemoveAt(index);
                        break;
                    }
                    index++;
                }
                // The file is rewritten even when no entry matched, leaving its contents
                // unchanged.
                CScheduleConfigFile.SerializeScheduleConfigFile(scheduleData);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// method to Get all Report File names
        /// </summary>
        /// <returns>string[]</returns>
        public string[] GetAllScheduledReportFileNames()
        {
            string[] scheduledReportFiles = null; ;
            try
            {
                CScheduleConfigFile scheduleData = CScheduleConfigFile.DeSerializeScheduleConfigFile();
                scheduledReportFiles = new string[scheduleData.ReportSchedules.Count];
                int index = 0;

                foreach (ReportSchedule reportSched in scheduleData.ReportSchedules)
                {
                    scheduledReportFiles[index] = reportSched.fileName;
                    index++;
                }
            }
            catch
            {
                throw;
            }
            return scheduledReportFiles;
        }

        /// <summary>
        /// method to Get all Report names
        /// </summary>
        /// <returns>string[]</returns>
        public string[] GetAllReportNames()
        {
            string[] scheduledReports = null; ;
            try
            {
                CScheduleConfigFile scheduleData = CScheduleConfigFile.DeSerializeScheduleConfigFile();
                scheduledReports = new string[scheduleData.ReportSchedules.Count];
                int index = 0;

                foreach (ReportSchedule reportSched in scheduleData.ReportSchedules)
                {
                    scheduledReports[index] = reportSched.reportName;
                    index++;
                }
            }
            catch
            {
                throw;
            }
            return scheduledReports;
        }

        /// <summary>
        /// Method to reschedule Report generation after Last Scehduled occuerance has passed
        /// </summary>
        /// <param name="reportSchedule">ref ReportSchedule</param>
        public static void RescheduleReport(ref ReportSchedule reportSchedule)
        {
            try
            {
                // Intervals are counted from today at midnight, not from the previous
                // nextOccurance or the configured day. A monthly report run on the 3rd is
                // therefore next set for the 3rd of the following month.
                if (reportSchedule.scheduleOption.weeklyEnable)
                {
                    reportSchedule.nextOccurance = System.DateTime.Today.AddDays(7);
                }
                if (reportSchedule.scheduleOption.fortnightlyEnable)
                {
                    reportSchedule.nextOccurance = System.DateTime.Today.AddDays(14);
                }
                if (reportSchedule.scheduleOption.monthlyEnable)
                {
                    reportSchedule.nextOccurance = System.DateTime.Today.AddMonths(1);
                }
                // As in SaveReportSchedule, the last enabled flag wins. With no flag enabled,
                // nextOccurance is left unchanged. Only the passed object changes; nothing is
                // saved.
                if (reportSchedule.scheduleOption.quarterlyEnable)
                {
                    reportSchedule.nextOccurance = System.DateTime.Today.AddMonths(3);
                }
            }
            catch (Exception exceptionData)
            {
                throw exceptionData;
            }
        }

        #endregion Report Scheduling Configuration

        #region Update Schedulers

        public void UpdateSchedules(UATSchedule[] schedules)
        {
            try
            {
                CScheduleConfigFile scheduleData = CScheduleConfigFile.DeSerializeScheduleConfigFile();
                foreach (UATSchedule sched in schedules)
                {
                    // Types are compared exactly, so an object whose class derives from one of the
                    // three is skipped without notice, as are objects of any other type.
                    if (sched.GetType() == typeof(DiscoverySchedule))
                    {
                        // The discovery schedule is replaced whole. If the array holds several,
                        // the last one wins.
                        scheduleData.discoverySchedule = (DiscoverySchedule)sched;
                    }
                    if (sched.GetType() == typeof(JobDataDownloadSchedule))
                    {
                        JobDataDownloadSchedule scheduleObj = (JobDataDownloadSchedule)sched;
                        // The existing entry is looked up by passing the printer group name to the
                        // collection's IndexOf. A non-negative index is removed before the new
                        // object is appended at the end.
                        int index = scheduleData.JobDownloadSchedules.IndexOf(scheduleObj.printerGroupName);
                        if (index >= 0)
                        {
                            scheduleData.JobDownloadSchedules.RemoveAt(index);
                        }
                        scheduleData.JobDownloadSchedules.Add(scheduleObj);
                    }
                    if (sched.GetType() == typeof(ReportSchedule))
                    {
                        ReportSchedule scheduleObj = (ReportSchedule)sched;
                        // Reports follow the same rule, looked up by reportScheduleName.
                        int index = scheduleData.ReportSchedules.IndexOf(scheduleObj.reportScheduleName);
                        if (index >= 0)
                        {
                            scheduleData.ReportSchedules.RemoveAt(index);
                        }
                        scheduleData.ReportSchedules.Add(scheduleObj);
                    }
                }
                // All changes are saved in a single write at the end. If handling any element
                // throws, nothing from this call is saved.
                CScheduleConfigFile.SerializeScheduleConfigFile(scheduleData);
            }
            catch (Exception exceptionData)
            {
                throw exceptionData;
            }
        }

        #endregion Update Schedulers

        #region scheduling functions
        /// <summary>
        /// Method to get the next Occurance for weekly Schedule
        /// </summary>
        /// <param name="weekly">CWeeklySchedule</param>
        /// <param name="eventTime">Timespan</param>
        /// <returns>DateTime</returns>
        public static DateTime GetNextWeeklyOccurance(CWeeklySchedule weekly, TimeSpan eventTime)
        {
            // Turns the seven weekday flags into a bit mask, so the search below can test a day
            // with a single AND.
            uint scheduleDays = 0;
            uint nowDays = 0;

            if (weekly.Sun)
                scheduleDays = (uint)DayOfWeekBits.SundayBit;
            if (weekly.Mon)
                scheduleDays |= (uint)DayOfWeekBits.MondayBit;
            if (weekly.Tue)
                scheduleDays |= (uint)DayOfWeekBits.TuesdayBit;
            if (weekly.Wed)
                scheduleDays |= (uint)DayOfWeekBits.WednesdayBit;
            if (weekly.Thu)
                scheduleDays |= (uint)DayOfWeekBits.ThursdayBit;
            if (weekly.Fri)
                scheduleDays |= (uint)DayOfWeekBits.FridayBit;
            if (weekly.Sat)
                scheduleDays |= (uint)DayOfWeekBits.SaturdayBit;
            DateTime returnVal;

            uint iter;
            int addDays;
            // nowDays gets the single bit for today's weekday.
            switch (DateTime.Today.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    {
                        nowDays = (uint)DayOfWeekBits.SundayBit;
                    }
                    break;
                case DayOfWeek.Monday:
                    {
                        nowDays = (uint)DayOfWeekBits.MondayBit;
                    }
                    break;
                case DayOfWeek.Tuesday:
                    {
                        nowDays = (uint)DayOfWeekBits.TuesdayBit;
                    }
                    break;
                case DayOfWeek.Wednesday:
                    {
                        nowDays = (uint)DayOfWeekBits.WednesdayBit;
                    }
                    break;
                case DayOfWeek.Thursday:
                    {
                        nowDays = (uint)DayOfWeekBits.ThursdayBit;
                    }
                    break;
                case DayOfWeek.Friday:
                    {
                        nowDays = (uint)DayOfWeekBits.FridayBit;
                    }
                    break;
                case DayOfWeek.Saturday:
                    {
                        nowDays = (uint)DayOfWeekBits.SaturdayBit;
                    }
                    break;
            }

            // Today counts only if it is scheduled and eventTime is strictly later than the
            // current time of day. At exactly the event time, the run moves to the next scheduled
            // day.
            if (((nowDays & scheduleDays) != 0) && (eventTime > DateTime.Now.TimeOfDay))
            {
                //event should occur later today
                returnVal = DateTime.Today.Date;
                returnVal = returnVal.Add(eventTime);
                return returnVal;
            }
            else
            {
                // The search starts from tomorrow's bit and moves one day per pass by shifting
                // left, wrapping from Saturday to Sunday. This needs each day's bit to be the
                // previous day's bit shifted left by one, with Sunday lowest.
                if ((nowDays & (uint)DayOfWeekBits.SaturdayBit) != 0)
                {
                    iter = (uint)DayOfWeekBits.SundayBit;
                }
                else
                {
                    iter = nowDays << 1;
                }
                // If no day is checked, no step matches and addDays stays 0. The result is then
                // today at eventTime, which may already be past.
                addDays = 0;
                // Seven steps reach today's weekday again, so a schedule with only today checked,
                // whose time has passed, lands exactly seven days ahead. Example: today is
                // Wednesday and only Monday is checked. Thursday is step 1, Friday 2, Saturday 3,
                // Sunday 4 and Monday 5, so addDays is 5.
                for (int i = 1; i <= 7; i++)
                {
                    if ((iter & scheduleDays) != 0)
                    {
                        addDays = i;
                        break;
                    }
                    else
                    {
                        if ((iter & (uint)DayOfWeekBits.SaturdayBit) != 0)
                        {
                            iter = (uint)DayOfWeekBits.SundayBit;
                        }
                        else
                        {
                            iter = iter << 1;
                        }
                    }
                }
            }
            // The result is midnight today plus addDays plus eventTime, in local time.
            returnVal = DateTime.Today.Date;

            returnVal = returnVal.AddDays(addDays);
            returnVal = returnVal.Add(eventTime);

            return returnVal;
        }

        /// <summary>
        /// Method to get next Occurance for Monthly Schedule
        /// </summary>
        /// <param name="monthDay">int</param>
        public static DateTime GetNextMonthlyOccurance(int monthDay, int noOfMonths)
        {
            DateTime returnVal;
            int daysInMonth;
            int addDays = 0;
            // Stays within the current month while today has not passed monthDay, clamping the
            // target to the month's last day. Example: today is 10 April and monthDay is 31. April
            // has 30 days, so addDays is 20, giving 30 April. In this branch noOfMonths is not
            // used.
            if (DateTime.Today.Day <= monthDay)
            {
                daysInMonth = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);
                if (daysInMonth < monthDay)
                {
                    addDays = daysInMonth - DateTime.Today.Day;
                }
                else
                {
                    addDays = monthDay - DateTime.Today.Day;
                }
                // If today is monthDay itself, today at midnight is returned, even though that
                // moment has already passed.
                if (addDays == 0)
                {
                    returnVal = DateTime.Today.Date;
                }
                else
                {
                    returnVal = DateTime.Today.Date;
                    returnVal = returnVal.AddDays(addDays);
                }
            }
            else
            {
                // Once monthDay has passed, addDays is negative: the date steps back to monthDay
                // in this month, then forward noOfMonths. Example: today is 20 March, monthDay 5
                // and noOfMonths 3, giving 5 March and then 5 June. AddMonths clamps to the target
                // month's end, so 30 January plus one month gives the last day of February.
                addDays = monthDay - DateTime.Today.Day;
                returnVal = DateTime.Today.Date;
                returnVal = returnVal.AddDays(addDays);
                returnVal = returnVal.AddMonths(noOfMonths);
            }

            return returnVal;
        }
        #endregion scheduling functions
    }

    /// <summary>
    /// Class that manages Schedule Configuration File
    /// </summary>
    [XmlRoot("UAT_Schedule")]
    public class CScheduleConfigFile
    {
        #region Scheduler Config Properties

        /// <summary>
        /// The file name is relative, so the file is opened in the process's current working
        /// directory.
        /// </summary>
        public const string UAT_SCHEDULE_CONFIG_FILE = "UATSchedule.config";
        /// <summary>
        /// XmlSerializer writes the public fields as child elements of UAT_Schedule. The discovery
        /// entry is named DiscoverySchedule, and the two collections take their field names. The
        /// initializers give a new instance empty collections.
        /// </summary>
        [XmlElement("DiscoverySchedule")]
        public DiscoverySchedule discoverySchedule = new DiscoverySchedule();
        public JobDataDownloadScheduleCollection JobDownloadSchedules = new JobDataDownloadScheduleCollection();
        public ReportScheduleCollection ReportSchedules = new ReportScheduleCollection();

        #endregion Scheduler Config Properties

        #region Scheduler Config Methods

        /// <summary>
        /// Deserializes the Schedule Config file
        /// </summary>
        /// <returns>CScheduleConfigFile</returns>
        public static CScheduleConfigFile DeSerializeScheduleConfigFile()
        {
            // This default object is replaced on success and never returned on failure, because
            // every failure throws.
            CScheduleConfigFile scheduleConfigFileInstance = new CScheduleConfigFile();

                try
                {
                    // Reads and writes lock on the same Type object, so within this process a save
                    // never overlaps a load. The lock is held for each call only, not across a
                    // load-change-save sequence in CSchedulerConfig.
                    lock (typeof(CScheduleConfigFile))
                    {
                        XmlSerializer schedSerializer = new XmlSerializer(typeof(CScheduleConfigFile));
                        using XmlTextReader configReader = new XmlTextReader(UAT_SCHEDULE_CONFIG_FILE);
                        // A null XmlResolver stops the reader from fetching external DTDs or
                        // entities that the file refers to.
                        configReader.XmlResolver = null;
                        scheduleConfigFileInstance = (CScheduleConfigFile)schedSerializer.Deserialize(configReader);
                        configReader.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a missing or malformed file, surfaces as a
                    // UATException carrying GEN_ERROR_ON_READ_XML_FILE and the inner exception's
                    // message only.
                    UATException exceptionObj = new UATException(enErrorCodes.GEN_ERROR_ON_READ_XML_FILE, ex.Message);
                    throw exceptionObj;
                }
            return scheduleConfigFileInstance;
        }

        /// <summary>
        /// Method to serializes the schedule Config file
        /// </summary>
        /// <param name="scheduleConfigFile">CScheduleConfigFile</param>
        public static void SerializeScheduleConfigFile(CScheduleConfigFile scheduleConfigFile)
        {
                try
                {
                    lock (typeof(CScheduleConfigFile))
                    {
                        XmlSerializer schedSerializer = new XmlSerializer(typeof(CScheduleConfigFile));
                        using XmlTextWriter configWriter = new XmlTextWriter(new System.IO.StreamWriter(UAT_SCHEDULE_CONFIG_FILE));
                        configWriter.Formatting = Formatting.Indented;
                        // Indented output uses five indent characters per nesting level.
                        configWriter.Indentation = 5;
                        schedSerializer.Serialize(configWriter, scheduleConfigFile);
                        configWriter.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Write failures are reported with the same GEN_ERROR_ON_READ_XML_FILE code as
                    // read failures.
                    UATException exceptionObj = new UATException(enErrorCodes.GEN_ERROR_ON_READ_XML_FILE, ex.Message);
                    throw exceptionObj;
                }
        }

        #endregion Scheduler Config Methods
    }

    #endregion UAT_ScheduleConfig Classes
}
