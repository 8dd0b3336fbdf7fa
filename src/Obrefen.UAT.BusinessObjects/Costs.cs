using System;
using System.Collections.Generic;

namespace Obrefen.UAT.BusinessObjects
{
    /// <summary>
    /// The cost of a consumable (or a medium) of a printer model from a date on.
    /// </summary>
    public class CConsumableCost
    {
        public string PrinterModel { get; set; } = "";
        public string ConsumableName { get; set; } = "";
        public bool ConsumableMedia { get; set; }
        public string CustomBaseType { get; set; } = "";
        public uint Quantity { get; set; }
        public double Cost { get; set; }
        public double NewCost { get; set; }
        public DateTime EffectiveDate { get; set; }
    }

    public class CConsumableCostCollection : List<CConsumableCost>
    {
        /// <summary>
        /// The index of the named consumable's cost, or -1.
        /// </summary>
        public int IndexOf(string consumableName)
        {
            return FindIndex(delegate(CConsumableCost cost) { return cost.ConsumableName == consumableName; });
        }
    }

    /// <summary>
    /// The capacity of a consumable of a printer model.
    /// </summary>
    public class CConsumableCapacity
    {
        public string PrinterModel { get; set; } = "";
        public string ConsumableName { get; set; } = "";
        public bool IsConsumableMedia { get; set; }
        public double Capacity { get; set; }
    }

    public class CConsumableCapacityCollection : List<CConsumableCapacity>
    {
    }

    /// <summary>
    /// A cost of a printer other than its supplies, incurred on a date.
    /// </summary>
    public class CNonSuppliesCost
    {
        public string MacAddress { get; set; } = "";
        public string CostName { get; set; } = "";
        public double Cost { get; set; }
        public DateTime IncurredDate { get; set; }
    }

    public class CNonSuppliesCostCollection : List<CNonSuppliesCost>
    {
    }
}
