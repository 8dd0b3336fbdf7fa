/*
 * Drives CPrinterGroupManager through the life of custom groups and model groups, reading state
 * back as deserialized XML. Printers come from TestSupport.AddDiscoveredPrinters and then appear
 * in a group named after their model. That group has IsModelGroup set, cannot be renamed, and does
 * not let its discovered printers be moved out. Group and model names are unique per run, so tests
 * do not see each other's groups. Argument checks return UAT_INVALID_ARG, while errors about
 * stored state throw a UATException carrying their own code.
 */
using System.Linq;
using Obrefen.UAT.BusinessObjects;
using Xunit;

namespace Obrefen.UAT.ServerCore.Tests
{
    public class PrinterGroupManagerTests
    {
        private readonly CPrinterGroupManager manager = new CPrinterGroupManager();

        /// <summary>
        /// Reads one group, asserts that the call succeeded, and deserializes the XML returned.
        /// </summary>
        private CPrinterGroup GetGroup(string name)
        {
            string xml;
            Assert.Equal(0, manager.GetPrinterGroup(name, out xml));
            return TestSupport.FromXml<CPrinterGroup>(xml);
        }

        /// <summary>
        /// Sorted MAC addresses, so comparisons do not depend on the order in which groups store
        /// their printers.
        /// </summary>
        private static string[] Macs(CPrinterGroup group)
        {
            return group.printerCollection.Select(p => p.MacAddress).OrderBy(m => m).ToArray();
        }

        [Fact]
        public void PrinterGroupsAreMadeFilledMovedRenamedAndRemoved()
        {
            string model = TestSupport.Unique("Model ");
            CPrinterCollection printers = TestSupport.AddDiscoveredPrinters(model, 2);
            CPrinter first = printers[0], second = printers[1];
            string groupA = TestSupport.Unique("A "), groupB = TestSupport.Unique("B ");

            Assert.Equal(0, manager.AddPrinterGroup(groupA));
            Assert.Equal(0, manager.AddPrinterGroup(groupB));
            // Adds one printer to group A by sending a printer collection.
            Assert.Equal(0, manager.AddPrintersToGroup(TestSupport.ToXml(new CPrinterCollection { first }), groupA));
            CPrinterGroupCollection groups = new CPrinterGroupCollection { new CPrinterGroup { GroupName = groupA }, new CPrinterGroup { GroupName = groupB } };
            // Adds the second printer to both groups in one call by sending a group collection.
            Assert.Equal(0, manager.AddPrinterToGroups(second.MacAddress, TestSupport.ToXml(groups)));

            CPrinterGroup a = GetGroup(groupA);
            Assert.Equal(new[] { first.MacAddress, second.MacAddress }.OrderBy(m => m), Macs(a));
            Assert.False(a.IsModelGroup);
            // The stored entry must carry the printer's name and model as discovered, and must
            // have CanDownload set.
            CPrinter stored = a.printerCollection.Single(p => p.MacAddress == first.MacAddress);
            Assert.Equal(first.PrinterName, stored.PrinterName);
            Assert.Equal(model, stored.PrinterModel);
            Assert.True(stored.CanDownload);

            // After the move, group A keeps only the second printer and group B gains the first.
            Assert.Equal(0, manager.MovePrinter(first.MacAddress, groupA, groupB));
            Assert.Equal(new[] { second.MacAddress }, Macs(GetGroup(groupA)));
            Assert.Contains(first.MacAddress, Macs(GetGroup(groupB)));

            // With the second printer removed, group A is empty but still exists, so it can be
            // renamed below.
            Assert.Equal(0, manager.RemovePrinterFromGroup(second.MacAddress, groupA, false));
            Assert.Empty(GetGroup(groupA).printerCollection);

            string renamed = groupA + " renamed";
            Assert.Equal(0, manager.RenamePrinterGroup(groupA, renamed));
            Assert.Equal(renamed, GetGroup(renamed).GroupName);
            // Removing the group succeeds because it is empty.
            Assert.Equal(0, manager.RemovePrinterGroup(renamed));

            string all;
            Assert.Equal(0, manager.GetPrinterGroups(out all));
            CPrinterGroupCollection stored2 = TestSupport.FromXml<CPrinterGroupCollection>(all);
            // Neither the old name nor the new name is listed once the group is removed.
            Assert.DoesNotContain(stored2, g => g.GroupName == renamed || g.GroupName == groupA);
            // The model group holds exactly the printers that AddDiscoveredPrinters made, and
            // keeps the IP address it gave the first printer.
            CPrinterGroup modelGroup = stored2.Single(g => g.GroupName == model);
            Assert.True(modelGroup.IsModelGroup);
            Assert.Equal(Macs(new CPrinterGroup { printerCollection = printers }), Macs(modelGroup));
            Assert.Equal("127.0.0.10", modelGroup.printerCollection.Single(p => p.MacAddress == first.MacAddress).IPAddress);

            // Taken out of its model group, a printer is found again beside a new one: both are in the group.
            Assert.Equal(0, manager.RemovePrinterFromGroup(first.MacAddress, model, false));
            CPrinter added = new CPrinter { MacAddress = TestSupport.NewMacAddress(), IPAddress = "127.0.0.12", PrinterName = "new", PrinterModel = model };
            CPrinterGroup found = new CPrinterGroup { GroupName = model, printerCollection = new CPrinterCollection { first, added } };
            // Returns 2: both printers in the found group count, even the one that had been in the
            // group before.
            Assert.Equal(2, new CPrintersData().AddPrinters(found, false));
            CPrinterGroup again = GetGroup(model);
            // The removed printer is back alongside the other two, and the new printer keeps the
            // name it was added with.
            Assert.Equal(new[] { first.MacAddress, second.MacAddress, added.MacAddress }.OrderBy(m => m), Macs(again));
            Assert.Equal("new", again.printerCollection.Single(p => p.MacAddress == added.MacAddress).PrinterName);
        }

        [Fact]
        public void InvalidArgumentsAnswerTheirCode()
        {
            string xml;
            // Each bad argument returns UAT_INVALID_ARG without throwing. Renaming a group to its
            // own name counts as invalid, as do an empty source group name and a null group name.
            Assert.Equal((int)enErrorCodes.UAT_INVALID_ARG, manager.AddPrinterGroup(""));
            Assert.Equal((int)enErrorCodes.UAT_INVALID_ARG, manager.RenamePrinterGroup("same", "same"));
            Assert.Equal((int)enErrorCodes.UAT_INVALID_ARG, manager.MovePrinter("00:00:00:00:00:01", "", "b"));
            Assert.Equal((int)enErrorCodes.UAT_INVALID_ARG, manager.GetPrinterGroup(null, out xml));
        }

        [Fact]
        public void GroupErrorsRaiseTheirCodes()
        {
            string model = TestSupport.Unique("Model ");
            CPrinter printer = TestSupport.AddDiscoveredPrinters(model, 1)[0];
            string custom = TestSupport.Unique("C ");
            Assert.Equal(0, manager.AddPrinterGroup(custom));

            Assert.Equal(enErrorCodes.UAT_GROUP_EXIST, Assert.Throws<UATException>(() => manager.AddPrinterGroup(custom)).ErrorCode);
            // The duplicate check ignores case, so the upper-case form of an existing name is
            // rejected too.
            Assert.Equal(enErrorCodes.UAT_GROUP_EXIST, Assert.Throws<UATException>(() => manager.AddPrinterGroup(custom.ToUpperInvariant())).ErrorCode);
            // A missing group raises UAT_GROUP_DOES_NOT_EXIST on rename but
            // UAT_PRINTER_GROUP_DOES_NOT_EXIST on removal.
            Assert.Equal(enErrorCodes.UAT_GROUP_DOES_NOT_EXIST,
                Assert.Throws<UATException>(() => manager.RenamePrinterGroup(TestSupport.Unique("none "), "x")).ErrorCode);
            Assert.Equal(enErrorCodes.UAT_PRINTER_GROUP_DOES_NOT_EXIST,
                Assert.Throws<UATException>(() => manager.RemovePrinterGroup(TestSupport.Unique("none "))).ErrorCode);
            // The model group made by discovery cannot be renamed.
            Assert.Equal(enErrorCodes.UAT_RENAME_AUTO_GROUP, Assert.Throws<UATException>(() => manager.RenamePrinterGroup(model, custom + "x")).ErrorCode);
            // A discovered printer cannot be moved out of its model group.
            Assert.Equal(enErrorCodes.UAT_CANNOT_MOVE_DISCOVERY_PRINTER,
                Assert.Throws<UATException>(() => manager.MovePrinter(printer.MacAddress, model, custom)).ErrorCode);
            // The model group still holds the printer, so it cannot be removed.
            Assert.Equal(enErrorCodes.UAT_PRINTER_GROUP_NOT_EMPTY, Assert.Throws<UATException>(() => manager.RemovePrinterGroup(model)).ErrorCode);
            // The printer was never added to the custom group, so removing it from that group
            // fails.
            Assert.Equal(enErrorCodes.UAT_PRINTER_NOT_FOUND_IN_GROUP,
                Assert.Throws<UATException>(() => manager.RemovePrinterFromGroup(printer.MacAddress, custom, false)).ErrorCode);
        }

        [Fact]
        public void NameWithQuoteRoundTrips()
        {
            // A name containing single quotes must be stored and read back unchanged.
            string name = TestSupport.Unique("O'Brien's ");
            Assert.Equal(0, manager.AddPrinterGroup(name));
            Assert.Equal(name, GetGroup(name).GroupName);
            Assert.Equal(0, manager.RemovePrinterGroup(name));
        }
    }
}
