/*
 * Checks that CUsageDataManager.EnablePrinter switches a discovered printer's CanDownload flag
 * both ways, answering 0, and how it rejects bad MAC addresses.
 */
using Obrefen.UAT.BusinessObjects;
using Xunit;

namespace Obrefen.UAT.ServerCore.Tests
{
    public class UsageDataManagerTests
    {
        [Fact]
        public void PrinterIsEnabledAndDisabledForDownload()
        {
            CPrinter printer = TestSupport.AddDiscoveredPrinters(TestSupport.Unique("Model "), 1)[0];
            CUsageDataManager manager = new CUsageDataManager();
            CPrintersData printersData = new CPrintersData();

            Assert.Equal(0, manager.EnablePrinter(printer.MacAddress, false));
            Assert.False(printersData.GetPrinter(printer.MacAddress).CanDownload);
            Assert.Equal(0, manager.EnablePrinter(printer.MacAddress, true));
            Assert.True(printersData.GetPrinter(printer.MacAddress).CanDownload);

            // An empty MAC address is answered with a return code, while a well-formed but unknown
            // one is thrown as a UATException.
            Assert.Equal((int)enPgmErrorCode.UM_INVALID_PRINTER_MAC_ADDRESS, manager.EnablePrinter("", true));
            Assert.Equal(enErrorCodes.UAT_PRINTER_NOT_EXIST,
                Assert.Throws<UATException>(() => manager.EnablePrinter(TestSupport.NewMacAddress(), true)).ErrorCode);
        }
    }
}
