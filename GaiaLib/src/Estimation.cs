/*
 * Holds a cost estimate as a list of items, where each item bundles detail lines. Prices roll up
 * in two stages: each detail's Price is summed into its item's Subtotal, and the Subtotals of
 * enabled items are summed into the estimate's Total. An item also takes its pricing basis from
 * its costliest detail and picks a primary material from its largest volume-priced detail, then
 * marks the details that match it. Nothing recalculates automatically, so after changing a detail
 * a caller must call UpdateSubtotal on the item and then UpdateTotal on the estimate, in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaiaLib
{
    /// <summary>
    /// 見積
    /// </summary>
    public class Estimation
    {
        /// <summary>
        /// 見積アイテムリスト
        /// </summary>
        public List<EstimationItem> Items = new List<EstimationItem>();
        /// <summary>
        /// 合計
        /// </summary>
        public decimal Total;
        
        /// <summary>
        /// 合計を更新する
        /// </summary>
        public void UpdateTotal()
        {
            // Subtotal is read as stored and not recomputed, so a stale subtotal flows straight
            // into Total; with no items, or none enabled, the total is zero.
            var total = decimal.Zero;
            foreach (var item in Items)
            {
                // Disabled items stay in the list but add nothing; subtotals 100 and 250 plus a
                // disabled 40 give 350.
                if (!item.Enabled)
                    continue;

                total += item.Subtotal;
            }
            this.Total = total;
        }
    }

    /// <summary>
    /// 見積アイテム
    /// (実体は明細IDで束ねられた明細アイテム)
    /// </summary>
    public class EstimationItem
    {
        /// <summary>
        /// 見積アイテム名
        /// </summary>
        public string Name;
        /// <summary>
        /// 結合された場合のグループ名
        /// 結合対象の明細IDが1つの場合はnull
        /// </summary>
        public string Group;

        /// <summary>
        /// サムネイル画像ファイル名
        /// </summary>
        public string Thumbnail;
        /// <summary>
        /// 表示状態
        /// </summary>
        public bool Visible;
        /// <summary>
        /// 外部見積対象
        /// </summary>
        public bool Enabled;
        /// <summary>
        /// 摘要
        /// </summary>
        public string Description;
        /// <summary>
        /// 小計
        /// </summary>
        public decimal Subtotal;

        /// <summary>
        /// 計算根拠
        /// </summary>
        public EstimationAccountType AccountType;

        /// <summary>
        /// プライマリ素材を取得する
        /// </summary>
        /// <returns></returns>
        public string GetPrimaryMaterial()
        {
            // Returns an empty string when no detail qualifies, for example when every detail is
            // priced by item or has no material.
            var material = string.Empty;
            var vol = double.NegativeInfinity;
            foreach (var detail in Details)
            {
                if (string.IsNullOrEmpty(detail.Material))
                    continue;
                switch (detail.AccountType)
                {
                    case EstimationAccountType.Volume:
                        break;
                    // Item-priced details are skipped, so the primary material comes only from
                    // volume-based lines.
                    case EstimationAccountType.Item:
                        continue;
                }
                // The strict comparison keeps the earliest detail on ties, so volumes 2 (oak), 5
                // (pine) and 5 (ash) yield pine.
                if (vol < detail.Volume)
                {
                    vol = detail.Volume;
                    material = detail.Material;
                }
            }
            return material;
        }

        /// <summary>
        /// アイテム1個の場合のみのアイテムの素材を取得する
        /// </summary>
        /// <returns></returns>
        public string GetSimpleItemMaterial()
        {
            // Gives the material only when the item as a whole is priced by item and has exactly
            // one detail; otherwise it returns an empty string.
            if (AccountType != EstimationAccountType.Item)
                return string.Empty;
            if (Details.Count != 1)
                return string.Empty;
            return Details[0].Material;
        }

        /// <summary>
        /// Detail lines that make up this item; every price, volume and material method here reads
        /// from this list.
        /// </summary>
        public List<EstimationItemDetail> Details = new List<EstimationItemDetail>();

        /// <summary>
        /// 計算根拠を見直す(見積明細中で単価が最も大きいものに追従する)
        /// </summary>
        public void UpdateAccountType()
        {
            EstimationItemDetail maxPriceDetail = null;
            // Starting below zero lets any detail priced at zero or more win, and ties keep the
            // earliest one; with no details the basis falls back to Volume.
            var maxPrice = -1m;

            foreach (var detail in Details)
            {
                if (maxPrice < detail.Price)
                {
                    maxPrice = detail.Price;
                    maxPriceDetail = detail;
                }
            }

            AccountType = maxPriceDetail != null ? maxPriceDetail.AccountType : EstimationAccountType.Volume;
        }

        /// <summary>
        /// 指定された素材の明細を検索する
        /// </summary>
        /// <param name="material">素材ID</param>
        /// <returns></returns>
        public EstimationItemDetail[] FindDetailsByMaterial(string material)
        {
            return Details
                .Where(d =>
                {
                    // Only Volume details can match, so Item details are excluded even when their
                    // material is equal, and the comparison is ordinal and case-sensitive.
                    switch (d.AccountType)
                    {
                        case EstimationAccountType.Volume:
                            break;
                        default:
                            return false;
                    }
                    return d.Material == material;
                })
                .ToArray();
        }
        
        /// <summary>
        /// 見積対象となる総量を取得する
        /// </summary>
        /// <returns></returns>
        public double GetTotalVolume()
        {
            // The item's own basis chooses the unit: an Item-based item totals its Item details'
            // Count, and any other basis totals Volume.
            switch(AccountType)
            {
                case EstimationAccountType.Volume:
                    break;
                case EstimationAccountType.Item:
                    // 個数計上の明細の個数を合計する
                    return Details
                        .Where(d => d.AccountType == EstimationAccountType.Item)
                        .Sum(d => d.Count);
            }

            // Item details contribute zero here, so volumes 1.5 and 2.0 plus an Item detail of
            // volume 3 give 3.5.
            return Details.Sum(d => 
            {
                switch (d.AccountType)
                {
                    case EstimationAccountType.Volume:
                        break;
                    case EstimationAccountType.Item:
                        // 見積計上体積以外は見積対象にしない
                        return 0d;
                }
                return d.Volume;
            });
        }

        /// <summary>
        /// 小計を更新する
        /// </summary>
        public void UpdateSubtotal()
        {
            // Every detail's Price is added whatever its type, so Item details count toward the
            // subtotal even though volume and primary-material lookups ignore them.
            var total = decimal.Zero;
            foreach (var detail in Details)
            {
                total += detail.Price;
            }
            Subtotal = total;
        }
    
        /// <summary>
        /// プライマリ素材を表す明細にマークをつける
        /// </summary>
        public void MarkPrimaryMaterial()
        {
            // Only Volume details are updated, so other details keep whatever IsPrimary they had,
            // and several details sharing the primary material are all marked.
            var primaryMaterial = GetPrimaryMaterial();

            foreach (var detail in Details)
            {
                switch (detail.AccountType)
                {
                    case EstimationAccountType.Volume:
                        break;
                    default:
                        continue;
                }
                detail.IsPrimary = detail.Material == primaryMaterial;
            }
        }
    }

    /// <summary>
    /// 見積明細
    /// </summary>
    public class EstimationItemDetail
    {
        /// <summary>
        /// 明細ID(同名のEstemationItemに含まれている)
        /// id属性
        /// </summary>
        public string Group;
        /// <summary>
        /// 素材ID(同名のEstemationItemに含まれている)
        /// </summary>
        public string Material { get; set; }
        /// <summary>
        /// もとの素材ID
        /// </summary>
        public string OriginalMaterial { get; set; }
        /// <summary>
        /// 計上区分
        /// </summary>
        public EstimationAccountType AccountType;
        /// <summary>
        /// 計上数量
        /// </summary>
        public double Volume;
        /// <summary>
        /// 計上数量
        /// </summary>
        public double Count;
        /// <summary>
        /// EstimationService sets Price to Volume times UnitPrice for volume-priced details.
        /// </summary>
        public decimal UnitPrice;
        public decimal Price;
        /// <summary>
        /// Set only by MarkPrimaryMaterial.
        /// </summary>
        public bool IsPrimary;
    }
}
