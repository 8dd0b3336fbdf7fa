using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obrefen.UAT.BusinessObjects
{
    /// <summary>
    /// A time of day; an hour of 24 marks a time that is not used.
    /// </summary>
    public class CScheduleTime
    {
        public int hour = 24;
        public int minute;
    }

    /// <summary>
    /// The weekdays a schedule runs on.
    /// </summary>
    public class CWeeklySchedule
    {
        public bool Sun;
        public bool Mon;
        public bool Tue;
        public bool Wed;
        public bool Thu;
        public bool Fri;
        public bool Sat;
    }

    /// <summary>
    /// A schedule of UATSchedule.config, with its next occurrence.
    /// </summary>
    [XmlInclude(typeof(DiscoverySchedule)), XmlInclude(typeof(JobDataDownloadSchedule)), XmlInclude(typeof(ReportSchedule))]
    public abstract class UATSchedule
    {
        public DateTime nextOccurance;
    }

    public class DiscoveryScheduleOption
    {
        public bool enable;
        public CScheduleTime time = new CScheduleTime();
        public CWeeklySchedule weekly = new CWeeklySchedule();
    }

    /// <summary>
    /// When discovery runs: one time on the chosen weekdays.
    /// </summary>
    public class DiscoverySchedule : UATSchedule
    {
        public DiscoveryScheduleOption scheduleOption = new DiscoveryScheduleOption();

        public static string SerializeDiscoverySchedule(DiscoverySchedule schedule)
        {
            return CXmlHelper.Serialize(schedule, null);
        }

        public static DiscoverySchedule DeSerializeDiscoverySchedule(string schedule)
        {
            return (DiscoverySchedule)CXmlHelper.DeSerialize(typeof(DiscoverySchedule), schedule, enErrorCodes.UAT_E_SCHEDULE_NOT_FOUND);
        }
    }

    public class JobDataDownloadScheduleOption
    {
        public bool enable;
        public int repeatHours;
        public CScheduleTime[] times = { new CScheduleTime(), new CScheduleTime(), new CScheduleTime() };
        public CWeeklySchedule weekly = new CWeeklySchedule();
    }

    /// <summary>
    /// When the jobs of a printer group are downloaded: up to three times a day, or every few hours.
    /// </summary>
    public class JobDataDownloadSchedule : UATSchedule
    {
        public string printerGroupName = "";
        public JobDataDownloadScheduleOption scheduleOption = new JobDataDownloadScheduleOption();

        public static string SerializeDownloadSchedule(JobDataDownloadSchedule schedule)
        {
            return CXmlHelper.Serialize(schedule, null);
        }

        public static JobDataDownloadSchedule DeSerializeDownloadSchedule(string schedule)
        {
            return (JobDataDownloadSchedule)CXmlHelper.DeSerialize(typeof(JobDataDownloadSchedule), schedule, enErrorCodes.ERROR_XML_INVALID);
        }
    }

    public class JobDataDownloadScheduleCollection : List<JobDataDownloadSchedule>
    {
        /// <summary>
        /// The index of the printer group's schedule, or -1.
        /// </summary>
        public int IndexOf(string printerGroupName)
        {
            return FindIndex(delegate(JobDataDownloadSchedule schedule) { return schedule.printerGroupName == printerGroupName; });
        }
    }

    public class ReportScheduleOption
    {
        public bool weeklyEnable;
        public CWeeklySchedule weekly = new CWeeklySchedule();
        public bool fortnightlyEnable;
        public CWeeklySchedule fortnightly = new CWeeklySchedule();
        public bool monthlyEnable;
        public int monthDay;
        public bool quarterlyEnable;
        public int quarterDay;
    }

    /// <summary>
    /// A report that is made on a schedule and printed, saved to a file or mailed.
    /// </summary>
    public class ReportSchedule : UATSchedule
    {
        public string reportScheduleName = "";
        public string reportName = "";
        public string fileName;
        public string printer;
        public string toAddresses;
        public string ccAddresses;
        public ReportScheduleOption scheduleOption = new ReportScheduleOption();

        public static string SerializeReportSchedule(ReportSchedule schedule)
        {
            return CXmlHelper.Serialize(schedule, null);
        }

        public static ReportSchedule DeSerializeReportSchedule(string schedule)
        {
            return (ReportSchedule)CXmlHelper.DeSerialize(typeof(ReportSchedule), schedule, enErrorCodes.ERROR_XML_INVALID);
        }
    }

    public class ReportScheduleCollection : List<ReportSchedule>
    {
        /// <summary>
        /// The index of the named report schedule, or -1.
        /// </summary>
        public int IndexOf(string reportScheduleName)
        {
            return FindIndex(delegate(ReportSchedule schedule) { return schedule.reportScheduleName == reportScheduleName; });
        }
    }
}
