/*
 * Tests CConsumableCostManager against the database that TestSupport reaches. Model names come
 * from TestSupport.Unique, so rows left by earlier runs don't change what a test counts. Costs and
 * capacities go in and out as XML through TestSupport.ToXml and FromXml. Stored jobs are read back
 * with raw SQL to see the repricing done by UpdateNewCost.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Obrefen.UAT.BusinessObjects;
using Xunit;

namespace Obrefen.UAT.ServerCore.Tests
{
    public class ConsumableCostManagerTests
    {
        private readonly CConsumableCostManager manager = new CConsumableCostManager();

        /// <summary>
        /// Only NewCost is set. The read back later expects the stored Cost to equal it, so the
        /// update makes the new cost the current one.
        /// </summary>
        private static CConsumableCost Cost(string model, string name, double cost, uint quantity)
        {
            return new CConsumableCost { PrinterModel = model, ConsumableName = name, NewCost = cost, Quantity = quantity, EffectiveDate = new DateTime(2026, 1, 1) };
        }

        /// <summary>
        /// The zero result is asserted first, so a failed read stops the test before the XML is
        /// parsed.
        /// </summary>
        private CConsumableCostCollection CurrentCost(string model)
        {
            string xml;
            Assert.Equal(0, manager.GetCurrentCost("en", model, out xml));
            return TestSupport.FromXml<CConsumableCostCollection>(xml);
        }

        [Fact]
        public void CostsAreUpdatedReadBackAndRepriceStoredJobs()
        {
            string model = TestSupport.Unique("Model ");
            CPrinter printer = TestSupport.AddDiscoveredPrinters(model, 1)[0];
            // The job goes in with a standard-black use of 50 and a job cost of 0. Any nonzero
            // cost read back later can only come from the update repricing it.
            TestSupport.Sql(string.Format("INSERT INTO JOB_ACC_TABLE (MAC_ADDRESS, PRINTER_MODEL, USER_NAME, JAT_MEDIA_TYPE, JAT_MEDIA_SIZE, " +
                "JAT_SHEETS_PRINTED, JAT_SIDES_PRINTED, JAT_END_TIME, JAT_STD_BLACK_USED, JAT_TOTAL_JOB_COST) " +
                "VALUES ('{0}', '{1}', 'ann', 'Paper', 'A4', 2, 2, '2026-06-01 10:00:00', 50, 0)", printer.MacAddress, model));

            CConsumableCostCollection costs = new CConsumableCostCollection { Cost(model, "Standard Black", 20, 2), Cost(model, "Standard Cyan", 30, 1) };
            Assert.Equal(0, manager.UpdateNewCost("en", TestSupport.ToXml(costs)));

            CConsumableCostCollection stored = CurrentCost(model);
            // The read back holds an INCLUDE_MEDIA entry that the update never wrote, after the
            // two consumables, and its ConsumableMedia is false.
            Assert.Equal(new[] { "Standard Black", "Standard Cyan", "INCLUDE_MEDIA" }, stored.Select(c => c.ConsumableName));
            Assert.False(stored[2].ConsumableMedia);
            Assert.Equal(20, stored[0].Cost);
            Assert.Equal(2u, stored[0].Quantity);
            // (20 / 2) for each percent of a cartridge: 50 % of it.
            Assert.Equal(5.0, Convert.ToDouble(TestSupport.Sql(string.Format("SELECT JAT_TOTAL_JOB_COST FROM JOB_ACC_TABLE WHERE MAC_ADDRESS = '{0}'", printer.MacAddress))));

            string other = TestSupport.Unique("Model ");
            Assert.Equal(0, manager.UpdateNewCost("en", TestSupport.ToXml(new CConsumableCostCollection { Cost(other, "Standard Black", 9, 1) })));
            string xml;
            Assert.Equal(0, manager.GetCurrentCost("en", new ArrayList { model, other }, out xml));
            // One cost a consumable name over the models, and each model's include-media flag.
            Assert.Equal(new[] { "Standard Black", "Standard Cyan", "INCLUDE_MEDIA", "INCLUDE_MEDIA" },
                TestSupport.FromXml<CConsumableCostCollection>(xml).Select(c => c.ConsumableName));

            // An empty collection is refused with NO_COST_UPDATED, and an empty model name with
            // INVALID_INPUT_PARAMETERS.
            Assert.Equal((int)enErrorCodes.NO_COST_UPDATED, manager.UpdateNewCost("en", TestSupport.ToXml(new CConsumableCostCollection())));
            Assert.Equal((int)enErrorCodes.INVALID_INPUT_PARAMETERS, manager.GetCurrentCost("en", "", out xml));
        }

        [Fact]
        public void CapacitiesAreUpdated()
        {
            string model = TestSupport.Unique("Model ");
            CConsumableCapacityCollection capacities = new CConsumableCapacityCollection
            {
                new CConsumableCapacity { PrinterModel = model, ConsumableName = "Staples", Capacity = 5000 }
            };
            Assert.Equal(0, manager.UpdateConsumableCapacity("en", TestSupport.ToXml(capacities)));
            capacities[0].Capacity = 3000;
            // A second update with the same model and name replaces the row instead of adding one,
            // as the single result holding 3000 shows.
            Assert.Equal(0, manager.UpdateConsumableCapacity("en", TestSupport.ToXml(capacities)));
            CConsumableCapacity stored = Assert.Single(new CConsumableCostQuery().GetConsumableCapacities(model));
            Assert.Equal(3000, stored.Capacity);

            // A fractional capacity on a machine whose culture writes a decimal comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE, 2500.5 formats as 2500,5. The exact read back at the end shows the
            // value passes through that culture unchanged.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                capacities[0].Capacity = 2500.5;
                Assert.Equal(0, manager.UpdateConsumableCapacity("en", TestSupport.ToXml(capacities)));
                // Renaming the consumable adds a second row beside the Staples one, so two
                // capacities are read back.
                capacities[0].ConsumableName = "Fuser";
                Assert.Equal(0, manager.UpdateConsumableCapacity("en", TestSupport.ToXml(capacities)));
            }
            finally
            {
                // The culture is restored in finally, so a failed assert doesn't leave later tests
                // under de-DE.
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(new[] { 2500.5, 2500.5 }, new CConsumableCostQuery().GetConsumableCapacities(model).Select(c => c.Capacity));
        }

        [Fact]
        public void CostUrlAndServerCurrency()
        {
            string url;
            Assert.Equal(0, manager.GetConsumableCostURL("Obrefen Phaser 8800", out url));
            Assert.Equal("http://localhost/supplies/phaser8800", url);
            manager.GetConsumableCostURL("Unknown", out url);
            Assert.Equal("", url);

            string locale = new[] { "LC_ALL", "LC_MONETARY", "LANG" }.Select(Environment.GetEnvironmentVariable).FirstOrDefault(v => !string.IsNullOrEmpty(v));
            // The country is the part after the first underscore, cut at a dot or an at sign:
            // de_DE.UTF-8 splits into de, DE and UTF-8 and gives DE. No variable, or one without
            // an underscore, gives US.
            string country = locale == null || !locale.Contains('_') ? "US" : locale.Split('_', '.', '@')[1];
            string symbol, code;
            Assert.Equal(0, manager.GetServerCurrency(out symbol, out code));
            // Only the ISO code is compared with that region's currency; the symbol is not
            // checked.
            Assert.Equal(new RegionInfo(country).ISOCurrencySymbol, code);
        }
    }
}
