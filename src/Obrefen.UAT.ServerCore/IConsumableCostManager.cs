/*
 * Contract for reading and updating consumable costs; each method returns an int and hands text
 * results back through out parameters.
 */
namespace Obrefen.UAT.ServerCore
{
    using System.Collections;

    public interface IConsumableCostManager
    {
        int GetCurrentCost(string lngCode, string printerModel, out string currentCost);
        /// <summary>
        /// Overload taking several printer models in an ArrayList.
        /// </summary>
        int GetCurrentCost(string lngCode, ArrayList printerModels, out string currentCost);
        int UpdateNewCost(string lngCode, string newCost);
        int UpdateConsumableCapacity(string lngCode, string capacityConsts);
        int GetConsumableCostURL(string printerModel, out string url);
        int GetServerCurrency(out string symbol, out string code);
    }
}
