/*
 * Contract for discovery settings: subnet scope, model lists, the schedule and broadcast address
 * lookup.
 */
namespace Obrefen.UAT.ServerCore
{
    public interface IUATDiscoverySettings
    {
        /// <summary>
        /// Arrays travel with a separate size argument, both in and out, and dType is returned
        /// alongside the scope.
        /// </summary>
        int GetDiscoveryScope(out string[] subNetAddresses, out int size, out bool dType);
        int SetDiscoveryScope(string[] subNetAddresses, int size, bool dType);
        int GetPrinterModelsToDiscover(out string[] printerModelNames, out int size);
        int SetPrinterModelsToDiscover(string[] printerModelNames, int size);
        int AddSupportedPrinterModels(string[] printerModelNames, int size);
        int GetSupportedPrinterModels(out string[] printerModelNames, out int size);
        int GetDiscoverySchedule(out string discoverySchedule);
        int SetDiscoverySchedule(string discoverySchedule);
        /// <summary>
        /// Takes an IP address and returns its broadcast address as a string.
        /// </summary>
        int GetBroadcastAddress(string ipAddress, out string bcastAddress);
    }
}
