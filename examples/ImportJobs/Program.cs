// The UI's part, in short: import a printer's job accounting file with ImportJAR, then show
// that printer's usage data and its summary. It runs in its output folder, which holds the
// library's settings files and the job accounting file that ships beside it.
using System;
using System.IO;
using System.Xml.Serialization;
using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.ServerCore;

internal static class Program
{
    private static int Main(string[] args)
    {
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        string macAddress = args.Length > 0 ? args[0] : "00:00:5E:00:53:01";
        CUsageDataManager manager = new CUsageDataManager();

        int result = manager.ImportJAR(macAddress, "Front office", "127.0.0.200", "jobacct.xml");
        Console.WriteLine("ImportJAR: {0}", result == 0 ? "imported" : ((enPgmErrorCode)result).ToString());

        string usageData, usageSummary;
        manager.GetPrinterUsageData(macAddress, "", out usageData, out usageSummary);
        CUsageRecordCollection records = (CUsageRecordCollection)new XmlSerializer(typeof(CUsageRecordCollection)).Deserialize(new StringReader(usageData));
        CUsageSummary summary = (CUsageSummary)new XmlSerializer(typeof(CUsageSummary)).Deserialize(new StringReader(usageSummary));
        foreach (CUsageRecord record in records)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm}  {1,-8} {2,-20} {3,3} sheets  {4,8:F2}", record.JAT_END_TIME, record.USER_NAME, record.JAT_JOB_NAME,
                record.JAT_SHEETS_PRINTED, record.JAT_TOTAL_JOB_COST);
        }
        Console.WriteLine("{0} jobs, {1} sheets, total cost {2:F2}, {3:F2} sheets a job", summary.TotalJobs, summary.TotalSheets, summary.TotalCost, summary.SheetsPerJob);
        return result == 0 || result == (int)enPgmErrorCode.ERROR_PRINTER_ALREADY_EXIST ? 0 : 1;
    }
}
