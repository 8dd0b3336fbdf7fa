/*
 * Carries the values of one job read over SNMP: identifiers, page counts, times, paper details and
 * per-colour consumable usage. CSNMPJobDataDownload sets these properties by reflection, matching
 * each configured property name against the public property names here, so renaming a property
 * stops it from being filled. Every field starts empty, zero or DateTime.MinValue, and a field
 * whose SNMP value is missing or of another SNMP type keeps that default.
 */
using System;


namespace Obrefen.UAT.ServerCore
{
	/// <summary>
    /// Represent the job records that downloaded from SNMP 
	/// </summary>
    class CDownloadedJobRecord
    {
        string modelName = "";
        /// <summary>
        /// Filled only from a non-negative SNMP integer; a negative one makes the download discard
        /// the whole record, as it does for the two page counts.
        /// </summary>
        long jobIndex = 0;
        string protocol = "";
        string userName = "";
        string hostName = "";
        string fileName = "";
        string jobName = "";
        /// <summary>
        /// Page counts arrive as int and are widened to long when set.
        /// </summary>
        long sheetsPrinted = 0;
        long sidesPrinted = 0;
        /// <summary>
        /// MinValue marks a time the printer never reported.
        /// </summary>
        DateTime startTime = DateTime.MinValue;
		DateTime endTime = DateTime.MinValue;
        /// <summary>
        /// Duration is a DateTime, not a TimeSpan: a reported value under 86400 seconds becomes an
        /// offset from 0001-01-01, so 90 seconds reads as 00:01:30 on that date, while larger
        /// values are counted from 1970-01-01.
        /// </summary>
        DateTime duration = DateTime.MinValue;
        /// <summary>
        /// Paper type and size hold either the text mapped from an integer code, null when the code
        /// has no mapping, or the printer's own string.
        /// </summary>
        string paperType = "";
        string customType = "";
        string paperSize = "";
        /// <summary>
        /// Usage values are the raw SNMP integer divided by 10,000,000, so a reported 25,000,000 is
        /// stored as 2.5.
        /// </summary>
        double stdCyanUsed = 0;
        double stdMagentaUsed = 0;
        double stdYellowUsed = 0;
        double stdBlackUsed = 0;
        /// <summary>
        /// For the two maintenance kit fields a negative reported value is stored as 0 instead of
        /// rejecting the record.
        /// </summary>
        double stdMaintKitUsed = 0;
        double hiCapCyanUsed = 0;
        double hiCapMagentaUsed = 0;
        double hiCapYellowUsed = 0;
        double hiCapBlackUsed = 0;
        double extMaintKitUsed = 0;
        /// <summary>
        /// Size strings are copied as received, and only when the SNMP value has the string type.
        /// </summary>
        string cyanSize = "";
        string magentaSize = "";
        string yellowSize = "";
        string blackSize = "";
        string maintKitSize = "";


        /// <summary>
        /// Re-applies the same defaults that the field initializers already set.
        /// </summary>
        public CDownloadedJobRecord()
        {
            modelName = "";
            jobIndex = 0;
            protocol = "";
            userName = "";
            hostName = "";
            fileName = "";
            jobName = "";
            sheetsPrinted = 0;
            sidesPrinted = 0;
            startTime = DateTime.MinValue;
            endTime = DateTime.MinValue;
            duration = DateTime.MinValue;
            paperType = "";
            customType = "";
            paperSize = "";
            stdCyanUsed = 0;
            stdMagentaUsed = 0;
            stdYellowUsed = 0;
            stdBlackUsed = 0;
            stdMaintKitUsed = 0;
            hiCapCyanUsed = 0;
            hiCapMagentaUsed = 0;
            hiCapYellowUsed = 0;
            hiCapBlackUsed = 0;
            extMaintKitUsed = 0;
            cyanSize = "";
            magentaSize = "";
            yellowSize = "";
            blackSize = "";
            maintKitSize = "";
        }

        /// <summary>
        /// No case of the property-setting switch handles ModelName, so it stays empty after a
        /// download even if an OID is configured for it.
        /// </summary>
        public string ModelName
        {
            get { return modelName; }
            set { modelName = value; }
        }

        public long JobIndex
        {
            get { return jobIndex; }
            set { jobIndex = value; }
        }

        public string Protocol
        {
            get { return protocol; }
            set { protocol = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

		public string HostName
        {
            get { return hostName; }
            set { hostName = value; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public string JobName
        {
            get { return jobName; }
            set { jobName = value; }
        }

        public long SheetsPrinted
        {
            get { return sheetsPrinted; }
            set { sheetsPrinted = value; }
        }

        public long SidesPrinted
        {
            get { return sidesPrinted; }
            set { sidesPrinted = value; }
        }

        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

		public DateTime EndTime
		{
			get { return endTime; }
			set { endTime = value; }
		}

		public DateTime Duration
		{
			get { return duration; }
			set { duration = value; }
		}

        public string PaperType
        {
            get { return paperType; }
            set { paperType = value; }
        }

        public string CustomMediaType
        {
            get { return customType; }
            set { customType = value; }
        }

        public string PaperSize
        {
            get { return paperSize; }
            set { paperSize = value; }
        }

        public double StdCyanUsed
        {
            get { return stdCyanUsed; }
            set { stdCyanUsed = value; }
        }

        public double StdMagentaUsed
        {
            get { return stdMagentaUsed; }
            set { stdMagentaUsed = value; }
        }

        public double StdYellowUsed
        {
            get { return stdYellowUsed; }
            set { stdYellowUsed = value; }
        }

        public double StdBlackUsed
        {
            get { return stdBlackUsed; }
            set { stdBlackUsed = value; }
        }

        public double StdMaintenanceKitUsed
        {
            get { return stdMaintKitUsed; }
            set { stdMaintKitUsed = value; }
        }

        public double HiCapCyanUsed
        {
            get { return hiCapCyanUsed; }
            set { hiCapCyanUsed = value; }
        }

        public double HiCapMagentaUsed
        {
            get { return hiCapMagentaUsed; }
            set { hiCapMagentaUsed = value; }
        }

        public double HiCapYellowUsed
        {
            get { return hiCapYellowUsed; }
            set { hiCapYellowUsed = value; }
        }

        public double HiCapBlackUsed
        {
            get { return hiCapBlackUsed; }
            set { hiCapBlackUsed = value; }
        }

        public double ExtMaintenanceKitUsed
        {
            get { return extMaintKitUsed; }
            set { extMaintKitUsed = value; }
        }

        public string CyanSize
        {
            get { return cyanSize; }
            set { cyanSize = value; }
        }

        public string MagentaSize
        {
            get { return magentaSize; }
            set { magentaSize = value; }
        }

        public string YellowSize
        {
            get { return yellowSize; }
            set { yellowSize = value; }
        }

        public string BlackSize
        {
            get { return blackSize; }
            set { blackSize = value; }
        }

        public string MaintenanceKitSize 
        {
            get { return maintKitSize; }
            set { maintKitSize = value; }
        }
    }
}
