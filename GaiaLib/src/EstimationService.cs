/*
 * Applies user edits to an estimate and keeps its prices consistent. Each material edit rewrites
 * the affected details' Material, UnitPrice and Price, then calls the item's UpdateSubtotal and
 * the estimate's UpdateTotal so the change reaches the grand total. Unit prices come from the held
 * MaterialTable, which UpdateMaterialTable swaps for a new table after repricing every volume
 * detail. Visibility edits skip the subtotal step because they change no prices.
 */
using System.Linq;
using UnityEngine;

namespace GaiaLib
{
    public class EstimationService
    {
        public EstimationService(Estimation estimation, SceneData scene, MaterialTable materialTable)
        {
            Estimation = estimation;
            Scene = scene;
            MaterialTable = materialTable;
        }

        public Estimation Estimation { get; private set; }
        public SceneData Scene { get; private set; }
        public MaterialTable MaterialTable { get; private set; }

        public EstimationItem FindItemByGroup(string groupName)
        {
            foreach (var item in Estimation.Items)
            {
                // Returns the first item that owns a detail with this group ID, or null if none
                // does.
                if (item.Details.Any(x => x.Group == groupName))
                    return item;
            }
            return null;
        }

        public decimal GetTotal()
        {
            return Estimation.Total;
        }

        public MaterialEntry GetMaterialEntryById(string id)
        {
            // A null or empty ID returns null without searching; otherwise the first entry with an
            // equal ID wins.
            if (string.IsNullOrEmpty(id))
                return null;
            return MaterialTable.Entries.FirstOrDefault(x => x.Id == id);
        }

        public void ReplaceMaterial(EstimationItem item, string oldMaterial, string newMaterial)
        {
            // An unknown material gets a unit price of zero, which zeroes the price of every
            // detail it is applied to.
            var unitPrice = GetMaterialEntryById(newMaterial)?.UnitPrice ?? decimal.Zero;

            foreach (var detail in item.Details)
            {
                switch(detail.AccountType)
                {
                    case EstimationAccountType.Volume:
                        break;
                    case EstimationAccountType.Item:
                        continue;
                }
                if (detail.Material == oldMaterial)
                {
                    // Only volume-priced details holding the old material change, so a volume of
                    // 2.5 at a new unit price of 1200 gives a price of 3000.
                    detail.Material = newMaterial;
                    detail.UnitPrice = unitPrice;
                    detail.Price = (decimal)detail.Volume * detail.UnitPrice;
                }
            }

            // The subtotal must be updated before the total, because UpdateTotal reads the stored
            // subtotals.
            item.UpdateSubtotal();
            Estimation.UpdateTotal();
        }

        /// <summary>
        /// アイテムの素材を設定する
        /// </summary>
        /// <param name="item">アイテム</param>
        /// <param name="detail">素材を変更とする明細</param>
        /// <param name="newMaterial">新しい素材ID</param>
        public void SetMaterial(EstimationItem item, EstimationItemDetail detail, string newMaterial)
        {
            var unitPrice = GetMaterialEntryById(newMaterial)?.UnitPrice ?? decimal.Zero;

            switch (detail.AccountType)
            {
                case EstimationAccountType.Item:
                    // Item-priced details keep their existing UnitPrice and Price, and only the
                    // material name changes.
                    detail.Material = newMaterial;
                    break;
                default:
                    detail.Material = newMaterial;
                    detail.UnitPrice = unitPrice;
                    detail.Price = (decimal)detail.Volume * detail.UnitPrice;
                    break;
            }
            
            item.UpdateSubtotal();
            Estimation.UpdateTotal();
        }

        /// <summary>
        /// 見積対象の設定
        /// </summary>
        /// <param name="item"></param>
        /// <param name="enabled"></param>
        public void SetEnabled(EstimationItem item, bool enabled)
        {
            // An item without a group is toggled on its own, with Visible and Enabled kept equal.
            if (string.IsNullOrEmpty(item.Group))
            {
                // 指定されたアイテムのみが対象
                item.Visible = enabled;
                item.Enabled = enabled;
                Estimation.UpdateTotal();
                return;
            }

            // 指定されたグループに属しているアイテムが対象

            // 指定されたグループに属しているアイテム
            var items = Estimation.Items.Where(x => x.Group == item.Group).ToArray();

            // With items A, B and C in one group, enabling B sets A and C to false; disabling B
            // sets B false and sets each of A and C to its own current Enabled value.
            foreach (var it in items)
            {
                // Showing the item hides the others; hiding it leaves the others as they are.
                var visible = it == item ? enabled : !enabled && it.Enabled;
                it.Visible = visible;
                it.Enabled = visible;
            }
            Estimation.UpdateTotal();
        }

        public void UpdateMaterialTable(MaterialTable table)
        {
            // ToDictionary throws on duplicate IDs before anything has been changed.
            var matDic = table.Entries.ToDictionary(x => x.Id, x => x.UnitPrice);
            foreach (var item in Estimation.Items)
            {
                foreach (var detail in item.Details)
                {
                    switch (detail.AccountType)
                    {
                        case EstimationAccountType.Volume:
                            decimal unitPrice;
                            // A detail with no material, or with one missing from the new table,
                            // keeps its old unit price and price.
                            if (detail.Material != null && matDic.TryGetValue(detail.Material, out unitPrice))
                            {
                                detail.UnitPrice = unitPrice;
                                detail.Price = (decimal)detail.Volume * detail.UnitPrice;
                            }
                            break;
                        default:
                            continue;
                    }
                }
                // Every item's subtotal is recomputed, even for items with no volume details.
                item.UpdateSubtotal();
            }
            Estimation.UpdateTotal();
            Debug.Log("Price updated");
            // The table is replaced only after repricing, so GetMaterialEntryById uses the old
            // table until this point.
            MaterialTable = table;
        }
    }
}
