/*
 * Contract for per printer group job data download schedules held as strings, and for disabling
 * them.
 */
namespace Obrefen.UAT.ServerCore
{
    public interface IUsageDataDownloadSettings
    {
        int GetJobDataDownloadSchedule(string printerGroupName, out string downloadSchedule);
        int SetJobDataDownloadSchedule(string printerGroupName, string downloadSchedule);
        bool DisableDownloadSchedule();
    }
}
