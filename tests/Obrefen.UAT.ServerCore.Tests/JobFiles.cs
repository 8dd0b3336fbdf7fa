/*
 * Builds a printer's job accounting data from Job values in four layouts. Xml and Dat return whole
 * file texts, while Pwg and Gpid return lists of rows, each in the form "OID type value". Every
 * builder numbers the jobs from 1 in argument order. The private helpers Time and Seconds format
 * each job's end time. Where a layout has a start time, it is always one minute before End. Job
 * holds no logic: its field initialisers make a complete record, so a test sets only the fields it
 * means to check.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Obrefen.UAT.ServerCore.Tests
{
    /// <summary>A print job as a printer records it.</summary>
    internal sealed class Job
    {
        /// <summary>
        /// Written only by Xml, as the JobType element; the other layouts have no job type.
        /// </summary>
        public string Type = "Print";
        public string User = "ann";
        public string Document = "report.pdf";
        public string Host = "host-1";
        public string Protocol = "IPP";
        public string MediaType = "Paper";
        public string MediaSize = "A4";
        /// <summary>
        /// Evaluated when each Job is created, so every default job ends at 09:00 on the day the
        /// test runs. Xml and Dat then report a start time of 08:59.
        /// </summary>
        public DateTime End = DateTime.Today.AddHours(9);
        /// <summary>
        /// The defaults differ (2 sheets, 4 sides), so a reader that swaps the two fields gives
        /// wrong numbers rather than passing by chance.
        /// </summary>
        public int Sheets = 2;
        public int Sides = 4;
        /// <summary>
        /// Gpid scales this value by 10,000,000 and truncates it, so the default 0.5 becomes
        /// 5000000 there.
        /// </summary>
        public double BlackUsed = 0.5;
        /// <summary>
        /// Left at 0.0 by default. Only Xml and Dat write it; Pwg and Gpid have no cyan row.
        /// </summary>
        public double CyanUsed;
    }

    /// <summary>The job accounting files a printer serves, in the layouts the ServerCore reads.</summary>
    internal static class JobFiles
    {
        /// <summary>
        /// Formats a time with no fraction or offset, using invariant culture so the digits and
        /// separators do not follow the machine's settings. The default End gives
        /// "yyyy-MM-ddT09:00:00".
        /// </summary>
        private static string Time(DateTime time)
        {
            return time.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>The XML job accounting file (the XPATH_* resources describe it).</summary>
        public static string Xml(string model, params Job[] jobs)
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
            xml.Append("<JobAccountingLog xmlns=\"urn:obrefen:uat:joblog\" xmlns:jar=\"urn:obrefen:uat:jar\" xmlns:tek=\"urn:obrefen:uat:tek\">\n");
            // NumberOfRecords comes from jobs.Length, so it always matches the records added
            // below. With no jobs it is 0 and JobRecords stays empty.
            xml.AppendFormat("<jar:ModelName>{0}</jar:ModelName><jar:NumberOfRecords>{1}</jar:NumberOfRecords><jar:JobRecords>\n", model, jobs.Length);
            int index = 1;
            foreach (Job job in jobs)
            {
                // The placeholders are not in argument order: {13}, the job type, comes first in
                // the record even though it is the last argument. Invariant culture makes a usage
                // of 0.5 print as "0.5" rather than "0,5". index++ makes the first JobIndex 1.
                xml.AppendFormat(CultureInfo.InvariantCulture,
                    "<jar:JobRecord><jar:JobType>{13}</jar:JobType><jar:JobIndex>{0}</jar:JobIndex><jar:DocumentName>{1}</jar:DocumentName>" +
                    "<jar:Origin>{2}</jar:Origin><jar:Protocol>{3}</jar:Protocol><jar:JobOwner>{4}</jar:JobOwner>" +
                    "<jar:Media><jar:MediaType>{5}</jar:MediaType><jar:MediaSize>{6}</jar:MediaSize></jar:Media>" +
                    "<jar:StartTime>{7}</jar:StartTime><jar:EndTime>{8}</jar:EndTime><jar:SidesPrinted>{9}</jar:SidesPrinted>" +
                    "<jar:SheetsPrinted>{10}</jar:SheetsPrinted><jar:Consumables>" +
                    "<jar:Consumable><jar:Name>StandardBlack</jar:Name><jar:Usage>{11}</jar:Usage></jar:Consumable>" +
                    "<jar:Consumable><jar:Name>StandardCyan</jar:Name><jar:Usage>{12}</jar:Usage></jar:Consumable>" +
                    "</jar:Consumables></jar:JobRecord>\n",
                    index++, job.Document, job.Host, job.Protocol, job.User, job.MediaType, job.MediaSize,
                    Time(job.End.AddMinutes(-1)), Time(job.End), job.Sides, job.Sheets, job.BlackUsed, job.CyanUsed, job.Type);
            }
            // Closes the JobRecords and root elements that were opened before the loop.
            return xml.Append("</jar:JobRecords></JobAccountingLog>\n").ToString();
        }

        /// <summary>The tab-separated .dat file, its header named as UAT.config maps the fields.</summary>
        public static string Dat(params Job[] jobs)
        {
            // Fourteen tab-separated column names. The row written below must keep this exact
            // order, because each value is matched to its column by position.
            StringBuilder dat = new StringBuilder("JOB INDEX\tUSER NAME\tHOST NAME\tFILE NAME\tJOB NAME\tPROTOCOL\tSHEETS PRINTED\tSIDES PRINTED\t" +
                "START TIME\tEND TIME\tMEDIA TYPE\tMEDIA SIZE\tBLACK USED\tCYAN USED\n");
            int index = 1;
            foreach (Job job in jobs)
            {
                // Each row lists 14 values in header order. Document fills both FILE NAME and JOB
                // NAME. Times use a 12-hour invariant format, so the default job gives "8:59:00
                // AM" and "9:00:00 AM". Usage values are formatted invariantly; the Select turns
                // everything else into text with plain ToString.
                dat.AppendLine(string.Join("\t", new object[] { index++, job.User, job.Host, job.Document, job.Document, job.Protocol, job.Sheets, job.Sides,
                    job.End.AddMinutes(-1).ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture), job.End.ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture),
                    job.MediaType, job.MediaSize, job.BlackUsed.ToString(CultureInfo.InvariantCulture), job.CyanUsed.ToString(CultureInfo.InvariantCulture) }
                    .Select(v => v.ToString())));
            }
            return dat.ToString();
        }
    
        /// <summary>
        /// Whole seconds from the Unix epoch to the given clock value. The cast to long drops any
        /// fraction of a second.
        /// </summary>
        private static long Seconds(DateTime time)
        {
            return (long)(time - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>The printer's PWG job monitoring MIB rows, as UAT.config names their OIDs.</summary>
        public static string[] Pwg(params Job[] jobs)
        {
            // Each job gives nine rows in a fixed order, so n jobs give 9n rows. The job's number
            // (i + 1) is placed inside each OID. Document appears twice, under two different OIDs.
            const string jm = "1.3.6.1.4.1.2699.1.1.1";
            return jobs.SelectMany((job, i) => new[]
            {
                string.Format("{0}.4.1.1.4.1.{1}.23.1 string {2}", jm, i + 1, job.Document),
                string.Format("{0}.4.1.1.4.1.{1}.34.1 string {2}", jm, i + 1, job.Document),
                string.Format("{0}.3.1.1.9.1.{1} string {2}", jm, i + 1, job.User),
                string.Format("{0}.4.1.1.4.1.{1}.29.1 string {2}", jm, i + 1, job.Host),
                string.Format("{0}.4.1.1.3.1.{1}.152.1 int {2}", jm, i + 1, job.Sheets),
                string.Format("{0}.3.1.1.8.1.{1} int {2}", jm, i + 1, job.Sides),
                string.Format("{0}.4.1.1.4.1.{1}.170.1 string {2}", jm, i + 1, job.MediaType),
                string.Format("{0}.4.1.1.4.1.{1}.171.1 string {2}", jm, i + 1, job.MediaSize),
                string.Format("{0}.4.1.1.3.1.{1}.191.1 int {2}", jm, i + 1, Seconds(job.End))
            }).ToArray();
        }

        /// <summary>The printer's own job accounting MIB rows (gpid), with their count.</summary>
        public static string[] Gpid(params Job[] jobs)
        {
            // The first row carries the job count under the ".1.0" suffix. Nine rows per job
            // follow, so n jobs give 1 + 9n rows, with the job number (i + 1) as the last OID
            // part.
            const string gp = "1.3.6.1.4.1.253.8.83.1.2.1";
            return new[] { string.Format("{0}.1.0 int {1}", gp, jobs.Length) }.Concat(jobs.SelectMany((job, i) => new[]
            {
                string.Format("{0}.2.{1} string {2}", gp, i + 1, job.User),
                string.Format("{0}.3.{1} string {2}", gp, i + 1, job.Document),
                string.Format("{0}.4.{1} string {2}", gp, i + 1, job.Host),
                string.Format("{0}.5.{1} int {2}", gp, i + 1, job.Sheets),
                string.Format("{0}.6.{1} int {2}", gp, i + 1, job.Sides),
                string.Format("{0}.7.{1} string {2}", gp, i + 1, job.MediaType),
                string.Format("{0}.8.{1} string {2}", gp, i + 1, job.MediaSize),
                string.Format("{0}.9.{1} int {2}", gp, i + 1, Seconds(job.End)),
                string.Format("{0}.10.{1} int {2}", gp, i + 1, (long)(job.BlackUsed * 10000000))
            })).ToArray();
        }
    }
}
