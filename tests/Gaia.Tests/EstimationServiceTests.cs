/*
 * Unit tests of EstimationService on the estimate, scene and material table of the test package,
 * checking how material changes, enabling and table updates reprice details, item subtotals and
 * the total. Each test builds a fresh service, and the package is closed once its three parts are
 * loaded.
 */
using System.Collections.Generic;
using System.Linq;
using GaiaLib;
using GaiaLib.Serialization;
using Xunit;

namespace Gaia.Tests
{
    public class EstimationServiceTests
    {
        static EstimationService Service()
        {
            using (var pack = ZipPackage.Open(TestPackage.Mgs()))
                return new EstimationService(pack.LoadEstimation(), pack.LoadScene(), pack.LoadMaterialTable());
        }

        [Fact]
        public void ReplaceMaterialRepricesVolumeDetailsOnly()
        {
            var service = Service();
            var item = service.Estimation.Items[0];
            service.ReplaceMaterial(item, "M1", "M2");
            // Detail 0 holds 2 units, so 2000 × 2 = 4000; with detail 1 unchanged at 5000 the
            // subtotal is 9000, and the total adds 300 from elsewhere in the estimate.
            Assert.Equal(("M2", 2000m, 4000m), (item.Details[0].Material, item.Details[0].UnitPrice, item.Details[0].Price));
            Assert.Equal(5000m, item.Details[1].Price);
            Assert.Equal(9000m, item.Subtotal);
            Assert.Equal(9300m, service.GetTotal());

            // An id missing from the table prices the detail at 0, while detail 1 is expected to
            // keep M2.
            service.ReplaceMaterial(item, "M2", "unknown");
            Assert.Equal(0m, item.Details[0].Price);
            Assert.Equal("M2", item.Details[1].Material);
        }

        [Fact]
        public void SetMaterialKeepsPriceOfItemDetail()
        {
            var service = Service();
            var item = service.Estimation.Items[0];
            service.SetMaterial(item, item.Details[1], "M1");
            Assert.Equal(("M1", 5000m), (item.Details[1].Material, item.Details[1].Price));
            service.SetMaterial(item, item.Details[0], "M2");
            // Detail 0 takes M2's unit price, 2000 × 2 = 4000, while detail 1 kept its 5000 even
            // though its material changed.
            Assert.Equal(4000m, item.Details[0].Price);
            Assert.Equal(9000m, item.Subtotal);
            Assert.Equal(9300m, service.Estimation.Total);
        }

        [Fact]
        public void SetEnabledKeepsOneItemOfAGroupShown()
        {
            var service = Service();
            var items = service.Estimation.Items;
            items[1].Enabled = true;
            service.SetEnabled(items[1], false);
            Assert.Equal(new[] { true, false }, items.Take(2).Select(i => i.Visible));
            service.SetEnabled(items[0], true);
            Assert.Equal(new[] { true, false }, items.Take(2).Select(i => i.Enabled));
            service.SetEnabled(items[0], false);
            Assert.False(items[0].Enabled);
            // With items 0 and 1 disabled only item 2 counts, giving 300; after the swap below
            // only item 1 counts, giving 1000. The 9300 seen in the other tests is therefore item
            // 0's 9000 plus item 2's 300.
            Assert.Equal(300m, service.GetTotal());
            service.SetEnabled(items[1], true);
            service.SetEnabled(items[2], false);
            Assert.False(items[2].Visible);
            Assert.Equal(new[] { false, true, false }, items.Select(i => i.Enabled));
            Assert.Equal(1000m, service.GetTotal());
        }

        [Fact]
        public void UpdateMaterialTableRepricesFromNewTable()
        {
            var service = Service();
            var table = new MaterialTable { Entries = new List<MaterialEntry> { new MaterialEntry { Id = "M1", UnitPrice = 1500m } } };
            service.UpdateMaterialTable(table);
            // 1500 × 2 = 3000, the subtotal is 3000 + 5000 = 8000, and the total is 8000 + 300 =
            // 8300.
            Assert.Equal(3000m, service.Estimation.Items[0].Details[0].Price);
            Assert.Equal(8000m, service.Estimation.Items[0].Subtotal);
            Assert.Equal(8300m, service.GetTotal());
            Assert.Same(table, service.MaterialTable);
        }

        [Fact]
        public void MergeKeepsExistingEntriesAndAddsNewOnes()
        {
            var table = Service().MaterialTable;
            using (var master = GaiaLib.Serialization.MaterialMaster.Open(TestPackage.Mgt()))
                table.Merge(master.Load());
            Assert.Equal(new[] { "M1", "M2", "M3" }, table.Entries.Select(e => e.Id));
            // M1 keeps the table's own price of 1000, and M3 is appended after the existing ids.
            Assert.Equal(1000m, table.Entries[0].UnitPrice);
        }
    }
}
