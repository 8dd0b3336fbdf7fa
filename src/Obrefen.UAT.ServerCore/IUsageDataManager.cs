/*
 * Contract for job usage data: starting downloads per printer or group, querying their status,
 * reading usage per user, printer or group, report records, SNMP settings, deletion and JAR
 * import.
 */
namespace Obrefen.UAT.ServerCore
{
    using System.Collections.Specialized;
    using Obrefen.UAT.BusinessObjects;

    public interface IUsageDataManager
    {
        /// <summary>
        /// Takes either a printer MAC address or a group name in one string.
        /// </summary>
        int StartJobDataDownload(string printerMacOrGroupName);
        int GetJobDataDownloadStatus(string printerMacAddress, out int downloadStatus);
        /// <summary>
        /// Usage queries return both detailed data and a summary, shaped by the named UI layout.
        /// </summary>
        int GetUserUsageData(string userName, string uiLayoutName, out string usageData, out string usageSummary);
        int GetPrinterUsageData(string printerMacAddress, string uiLayoutName, out string usageData, out string usageSummary);
        int GetUserGroupUsageData(string userGroupName, string uiLayoutName, bool bAllCustomGroups, out string usageData, out string usageSummary);
        int GetPrinterGroupUsageData(string printerGroupName, string uiLayoutName, bool bAllCustomGroups, string typeofnode, out string usageData, out string usageSummary);
        int EnablePrinter(string printerMacAddress, bool bEnable);
        /// <summary>
        /// Filters by media, printer type, protocol, printers and users within a date range,
        /// ordered by sortKeys, and returns a CUsageRecordCollection.
        /// </summary>
        int GetReportUsageRecords(string[] media, byte printerType, string[] protocol, StringCollection printers, StringCollection users, StringCollection sortKeys, string startDate, string endDate, out CUsageRecordCollection usageRecordCollection);
        int GetSNMPCommunityName(out string communityName, out string CSVFilePath, out bool IsCSVEnabled);
        int SetSNMPCommunityName(string communityName, string CSVFilePath, bool IsCSVEnabled);
        int DeleteUsageData(string strprinterCollection, string strstartDate, string strendDate, bool selectAllRecs);
        int GetIsMediaCostIncluded(string printerModel, out bool IsMediaCost);
        int ImportJAR(string macAddress, string printerName, string printerIPAddress, string xmlPath);
        int IsCancelClicked(bool isCancelClicked);      
    }
}
