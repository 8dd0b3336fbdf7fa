/*
 * Contract for printer discovery: start a run, query its status as an int, and read back or update
 * newly found model names.
 */
namespace Obrefen.UAT.ServerCore
{
    public interface IUATDiscovery
    {
        int StartDiscovery();
        int GetDiscoveryStatus(out int discoveryStatus);
        int GetDiscoveredNewPrinterModels(out string[] printerModelNames, out int size);
        int UpdateNewPrinterModels(string[] printerModelNames, int size);
        int AddPrinterByIP(string[] printerIPs, string groupName);
    }
}
