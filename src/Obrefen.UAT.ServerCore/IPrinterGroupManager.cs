/*
 * Contract for managing named printer groups and the printers in them; each operation returns an
 * int, and group listings come back as strings through out parameters.
 */
namespace Obrefen.UAT.ServerCore
{
    public interface IPrinterGroupManager
    {
        int AddPrinterGroup(string groupName);
        /// <summary>
        /// Printers and groups are passed as single strings here, not as collections.
        /// </summary>
        int AddPrintersToGroup(string printers, string groupName);
        int AddPrinterToGroups(string printerMacAddress, string groups);
        int RemovePrinterFromGroup(string printerMacAddress, string groupName, bool isManualImport);
        int RemovePrinterGroup(string groupName);
        int RenamePrinterGroup(string oldGroupName, string newGroupName);
        int MovePrinter(string printerMacAddress, string srcGroup, string dstGroup);
        int GetPrinterGroups(out string printerGroups);
        int GetPrinterGroup(string printerGroupName, out string printerGroup);
    }
}
