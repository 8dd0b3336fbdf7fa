/*
 * Holds one job accounting record per CUsageRecord, a list of them that turns itself into XML
 * through CXmlHelper, and a set of totals. The example program reads both back with XmlSerializer
 * from the strings GetPrinterUsageData returns. The property names and types here are therefore
 * the element names and value types that reader expects.
 */
using System;
using System.Collections.Generic;

namespace Obrefen.UAT.BusinessObjects
{
    /// <summary>
    /// One stored job accounting record, named after its JOB_ACC_TABLE columns, in the order of the .dat file's columns.
    /// </summary>
    public class CUsageRecord
    {
        /// <summary>
        /// Strings start as "" rather than null, so a record built in code writes an empty element
        /// for each unset text column instead of leaving that element out of the XML.
        /// </summary>
        public string MAC_ADDRESS { get; set; } = "";
        public string PRINTER_MODEL { get; set; } = "";
        public string CT_CONSU_NAME { get; set; } = "";
        public string USER_NAME { get; set; } = "";
        public string JAT_PROTOCOL { get; set; } = "";
        public string JAT_FILE_NAME { get; set; } = "";
        public string JAT_JOB_NAME { get; set; } = "";
        public string JAT_HOST_NAME { get; set; } = "";
        /// <summary>
        /// The count is unsigned, so a negative value in the XML makes XmlSerializer throw instead
        /// of reading a count below zero.
        /// </summary>
        public uint JAT_SHEETS_PRINTED { get; set; }
        public uint JAT_SIDES_PRINTED { get; set; }
        public DateTime JAT_START_TIME { get; set; }
        public DateTime JAT_END_TIME { get; set; }
        public string JAT_MEDIA_TYPE { get; set; } = "";
        public string JAT_CUSTOM_TYPE { get; set; } = "";
        public string JAT_MEDIA_SIZE { get; set; } = "";
        public double JAT_STD_CYAN_USED { get; set; }
        public double JAT_STD_MAGENTA_USED { get; set; }
        public double JAT_STD_YELLOW_USED { get; set; }
        public double JAT_STD_BLACK_USED { get; set; }
        public double JAT_STD_MAINT_KIT_USED { get; set; }
        public double JAT_HI_CAP_CYAN_USED { get; set; }
        public double JAT_HI_CAP_MAGENTA_USED { get; set; }
        public double JAT_HI_CAP_YELLOW_USED { get; set; }
        public double JAT_HI_CAP_BLACK_USED { get; set; }
        public double JAT_HI_CAP_MAINT_KIT_USED { get; set; }
        public double JAT_STAPLES_USED { get; set; }
        public double JAT_TOTAL_JOB_COST { get; set; }
        public double JAT_MEDIA_COST { get; set; }
    }

    public class CUsageRecordCollection : List<CUsageRecord>
    {
        /// <summary>
        /// Returns the records as XML, and writes them to the file when one is named.
        /// </summary>
        public string Serialize(string fileName)
        {
            // Passing this makes CXmlHelper build the serializer for the collection's own type.
            // There is no XmlRoot here, unlike on CUILayoutCollection, so the root element takes
            // the serializer's default name, and a reader must use this same type to match it.
            return CXmlHelper.Serialize(this, fileName);
        }
    }

    /// <summary>
    /// Totals of a set of usage records.
    /// </summary>
    public class CUsageSummary
    {
        /// <summary>
        /// Counts are long and rates are double. Nothing in this class computes them, so the totals
        /// agree with one another only as far as the code that fills them makes them agree.
        /// </summary>
        public long TotalJobs { get; set; }
        public long TotalSheets { get; set; }
        public double TotalCost { get; set; }
        public double SheetsPerJob { get; set; }
        public double CostPerPaper { get; set; }
        public double CostPerTransparency { get; set; }
        public long TotalPaperJobs { get; set; }
        public long TotalTransparencyJobs { get; set; }
        public double TotalPaperJobCost { get; set; }
        public double TotalTransparencyJobCost { get; set; }
    }
}
