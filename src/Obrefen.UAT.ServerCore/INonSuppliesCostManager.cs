/*
 * Contract for non-supplies costs, read per printer MAC address or, for a set of addresses within
 * a date range, as a CNonSuppliesCostCollection.
 */
namespace Obrefen.UAT.ServerCore
{
    using System.Collections.Specialized;
    using Obrefen.UAT.BusinessObjects;

    public interface INonSuppliesCostManager
    {
        int GetNonSuppliesCost(string printerMacAddress, out string nonSuppliesCost);
        int UpdateNonSuppliesCost(string nonSuppliesCost);
        int GetNonSuppliesCost(StringCollection printerMacAddresses, string startDate, string endDate, out CNonSuppliesCostCollection nonSuppliesCost);
    }
}
