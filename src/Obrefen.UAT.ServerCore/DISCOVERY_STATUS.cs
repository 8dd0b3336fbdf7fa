/*
 * Declares discovery status values and DayOfWeekBits, whose members are single distinct bits that
 * combine with OR, e.g. Sunday|Saturday is 0x41.
 */
namespace Obrefen.UAT.ServerCore
{
	public enum DISCOVERY_STATUS
	{
		DiscoveryProgress,
		NewPrintersFound,
		NewModelsFound,
		NoPrinterFound,
		DiscoveryFailure,
		DiscoveryComplete,
		ICFEnabled,
	}

    enum DayOfWeekBits
    {
        SundayBit = 0x01,
        MondayBit = 0x02,
        TuesdayBit = 0x04,
        WednesdayBit = 0x08,
        ThursdayBit = 0x10,
        FridayBit = 0x20,
        SaturdayBit = 0x40
    }

}
