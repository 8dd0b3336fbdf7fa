/*
 * Tests CNonSuppliesCostManager against its database. Costs go in as serialized
 * CNonSuppliesCostCollection XML through UpdateNonSuppliesCost. They come back out either by one
 * MAC address or by a set of printers and a date range. Each test takes fresh MAC addresses from
 * TestSupport, so its rows never mix with rows from other tests. The manager reports success by
 * returning 0 and bad input by returning a code, but it throws a UATException when the database
 * fails.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Obrefen.UAT.BusinessObjects;
using Xunit;

namespace Obrefen.UAT.ServerCore.Tests
{
    public class NonSuppliesCostManagerTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own manager.
        /// </summary>
        private readonly CNonSuppliesCostManager manager = new CNonSuppliesCostManager();

        private static CNonSuppliesCost Cost(string mac, string name, double cost, DateTime date)
        {
            return new CNonSuppliesCost { MacAddress = mac, CostName = name, Cost = cost, IncurredDate = date };
        }

        [Fact]
        public void CostsAreUpdatedAndReadBack()
        {
            string mac = TestSupport.NewMacAddress();
            CNonSuppliesCostCollection costs = new CNonSuppliesCostCollection
            {
                Cost(mac, "Service", 120.5, new DateTime(2026, 3, 14)),
                Cost(mac, "Paper tray", 40, new DateTime(2026, 11, 2))
            };
            // The first update stores both costs for the printer.
            Assert.Equal(0, manager.UpdateNonSuppliesCost(TestSupport.ToXml(costs)));
            // An update replaces the printer's costs.
            costs.RemoveAt(1);
            // The second update sends only one cost. The single row read back below shows that the
            // update replaced the stored costs rather than adding to them.
            Assert.Equal(0, manager.UpdateNonSuppliesCost(TestSupport.ToXml(costs)));

            string xml;
            Assert.Equal(0, manager.GetNonSuppliesCost(mac, out xml));
            // Single fails if the removed "Paper tray" cost is still stored.
            CNonSuppliesCost stored = Assert.Single(TestSupport.FromXml<CNonSuppliesCostCollection>(xml));
            Assert.Equal("Service", stored.CostName);
            Assert.Equal(120.5, stored.Cost);
            Assert.Equal(new DateTime(2026, 3, 14), stored.IncurredDate);

            // An insert that fails leaves the printer's costs as they were.
            TestSupport.Sql("ALTER TABLE NON_CONSUMABLE_COST ADD CONSTRAINT no_toner CHECK (NC_COST_NAME <> 'Toner')");
            // The CHECK constraint makes any row named Toner fail to insert. The finally drops it
            // even when an assertion fails, so later tests can store any name.
            try
            {
                // Toner is placed first, ahead of the valid Service cost, in the collection sent
                // below.
                costs.Insert(0, Cost(mac, "Toner", 10, new DateTime(2026, 11, 2)));
                // A database failure is thrown with DB_RETURN_ERROR rather than returned as a
                // code.
                Assert.Equal(enErrorCodes.DB_RETURN_ERROR, Assert.Throws<UATException>(() => manager.UpdateNonSuppliesCost(TestSupport.ToXml(costs))).ErrorCode);
            }
            finally
            {
                TestSupport.Sql("ALTER TABLE NON_CONSUMABLE_COST DROP CONSTRAINT no_toner");
            }
            manager.GetNonSuppliesCost(mac, out xml);
            // Still exactly one cost, Service: neither the Toner row nor an empty list was left
            // behind.
            Assert.Equal("Service", Assert.Single(TestSupport.FromXml<CNonSuppliesCostCollection>(xml)).CostName);
        }

        [Fact]
        public void CostsOfSeveralPrintersBetweenDates()
        {
            // The third printer has a cost inside the date range, so it checks that only the
            // printers asked for are returned.
            string mac1 = TestSupport.NewMacAddress(), mac2 = TestSupport.NewMacAddress(), other = TestSupport.NewMacAddress();
            // For each bound, one date lies just outside the range and one lies exactly on it.
            // This tests whether the bounds are inclusive.
            CNonSuppliesCostCollection costs = new CNonSuppliesCostCollection
            {
                Cost(mac1, "Early", 1, new DateTime(2026, 1, 31)),
                Cost(mac1, "First day", 2, new DateTime(2026, 2, 1)),
                Cost(mac2, "Last day", 3, new DateTime(2026, 2, 28)),
                Cost(mac2, "Late", 4, new DateTime(2026, 3, 1)),
                Cost(other, "Not asked", 5, new DateTime(2026, 2, 10))
            };
            Assert.Equal(0, manager.UpdateNonSuppliesCost(TestSupport.ToXml(costs)));

            CNonSuppliesCostCollection found;
            // The bounds are passed as month/day/year strings. The expected result keeps both
            // dates that fall on a bound.
            Assert.Equal(0, manager.GetNonSuppliesCost(new StringCollection { mac1, mac2 }, "2/1/2026", "2/28/2026", out found));
            // The names are sorted before comparing, so the order the manager returns them in does
            // not matter.
            Assert.Equal(new[] { "First day", "Last day" }, found.Select(c => c.CostName).OrderBy(n => n));
        }

        [Fact]
        public void EmptyInputAnswersItsCode()
        {
            string xml;
            // An empty MAC address and a null XML argument both return the code rather than
            // throwing.
            Assert.Equal((int)enErrorCodes.INVALID_INPUT_PARAMETER, manager.GetNonSuppliesCost("", out xml));
            Assert.Equal((int)enErrorCodes.INVALID_INPUT_PARAMETER, manager.UpdateNonSuppliesCost(null));
        }
    }
}
