/*
 * A unit-price table of material entries that can take in entries from another table without
 * overwriting its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaiaLib
{
    /// <summary>
    /// 単価テーブル
    /// </summary>
    public class MaterialTable
    {
        /// <summary>
        /// 単価表が元の状態であるかどうか
        /// </summary>
        public bool IsMaster;

        public List<MaterialEntry> Entries;

        // 指定された単価表の素材のうち未登録のものを追加する
        public void Merge(MaterialTable table)
        {
            if (table == null)
                return;
            // ToDictionary throws if this table already has duplicate IDs; the lookup is built
            // once, so duplicate IDs within the incoming table are all appended.
            var enties = Entries.ToDictionary(x => x.Id, x => x);
            foreach (var entry in table.Entries)
            {
                if (!enties.ContainsKey(entry.Id))
                {
                    // Existing entries keep their own prices.
                    Entries.Add(entry);
                }
            }
        }
    }

    public class MaterialEntry
    {
        public string Id;
        public string Name;
        public decimal UnitPrice;
        public DateTime LastModified;

        public string Description;
        /// <summary>
        /// 追加された素材
        /// </summary>
        public bool IsAppend;
    }
}
