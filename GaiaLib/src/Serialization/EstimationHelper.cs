/*
 * Converts serialized estimate data into the Estimation model. EstimaionData mirrors the stored
 * field names. Load copies each item and detail across and maps each detail's type string to a
 * pricing basis. It then derives each item's basis and primary material from its details.
 */
using System;
using System.Collections.Generic;

namespace GaiaLib.Serialization
{
    [Serializable]
    public class EstimaionData
    {
        [Serializable]
        public class Item
        {
            public string id = string.Empty;
            public string name = string.Empty;
            public string group = string.Empty;
            public string description = string.Empty;
            public string thumbnail = string.Empty;

            public bool visible = true;
            public bool enabled = true;
            public List<Detail> details;

            public int subtotal;
        }
        [Serializable]
        public class Detail
        {
            public string group = string.Empty;
            public string material = string.Empty;
            public string type;
            public double count;
            public double volume;
            public double unitPrice;
            public double price;
        }

        public List<Item> items;

        public int total;
    }

    public static class EstimationHelper
    {
        public static Estimation Load(EstimaionData data)
        {
            var estimation = new Estimation();
            // A null items or details list throws NullReferenceException in these loops.
            foreach (var item in data.items)
            {
                var est = new EstimationItem();
                est.Name = item.name;
                est.Group = item.group;
                est.Description = item.description;
                est.Visible = item.visible;
                est.Enabled = item.enabled;
                est.Thumbnail = item.thumbnail;
                foreach(var dt in item.details)
                {
                    var detail = new EstimationItemDetail();
                    detail.Group = dt.group;
                    detail.Material = dt.material;
                    // OriginalMaterial records the loaded material; later SetMaterial or
                    // ReplaceMaterial calls change only Material.
                    detail.OriginalMaterial = dt.material;
                    // Only "item", in any letter case, maps to Item; any other value, including
                    // null, maps to Volume.
                    detail.AccountType = string.Equals(dt.type, "item", StringComparison.InvariantCultureIgnoreCase) ? EstimationAccountType.Item : EstimationAccountType.Volume;
                    detail.Volume = dt.volume;
                    detail.Count = dt.count;
                    // Casting a double to decimal throws OverflowException for NaN, infinity or
                    // out-of-range values.
                    detail.UnitPrice = (decimal)dt.unitPrice;
                    detail.Price = (decimal)dt.price;
                    est.Details.Add(detail);
                }
                // The stored subtotal and total are taken as they are, not recomputed from detail
                // prices.
                est.Subtotal = item.subtotal;
                // Both calls need the full detail list, so they run after every detail has been
                // added.
                est.UpdateAccountType();
                est.MarkPrimaryMaterial();
                estimation.Items.Add(est);
            }
            estimation.Total = data.total;
            return estimation;
        }
    }
}
