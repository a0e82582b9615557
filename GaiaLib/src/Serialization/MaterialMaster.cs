/*
 * Reads a material price master packaged as a zip archive. Opening it reads the gaia.json entry
 * for a comment and for the name of the CSV entry that holds prices. Load later parses that CSV
 * into a MaterialTable marked as master. The archive stays open between these steps, so Load must
 * be called before Dispose. MaterialTableHelper does the CSV parsing for both master and
 * non-master tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using UnityEngine;

namespace GaiaLib.Serialization
{
    public class MaterialMaster : IDisposable
    {
        public static MaterialMaster Open(string fileName)
        {
            return new MaterialMaster(Path.GetFullPath(fileName));
        }
        private MaterialMaster(string fileName)
        {
            _zip = ZipFile.Read(fileName);
            // Single throws if the archive has no entry named exactly gaia.json, or more than one.
            using (var sr = new StreamReader(_zip.Entries.Single(e => e.FileName == "gaia.json").OpenReader()))
            {
                var info = JsonUtility.FromJson<MasterData>(sr.ReadToEnd());
                this.Comment = info.comment;
                // An empty value falls back to the default entry name.
                _masterEntry = string.IsNullOrEmpty(info.material) ? "material_master.csv" : info.material;
            }
        }
        public string Comment { get; private set; }

        public MaterialTable Load()
        {
            // The same rule applies to the CSV entry; after Dispose, _zip is null and this call
            // throws.
            using (var crcStm = _zip.Entries.Single(e => e.FileName == _masterEntry).OpenReader())
            {
                return MaterialTableHelper.LoadMaster(crcStm);
            }
        }

        private ZipFile _zip;
        private string _masterEntry = string.Empty;

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // The flag turns repeated Dispose calls into no-ops.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _zip?.Dispose();
                }
                this._zip = null;

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
    /// <summary>
    /// Shape of gaia.json; the constructor reads only comment and material.
    /// </summary>
    class MasterData
    {
        public string version = "0";
        public string type = "material_master";
        public string output_dateTime = string.Empty;
        public string comment = string.Empty;
        public string material = "material_master.csv";
    }

    internal static class MaterialTableHelper
    {
        /// <summary>
        /// Parses the same way as LoadMaster but marks the table as not master.
        /// </summary>
        public static MaterialTable Load(Stream stream)
        {
            // Disposing the StreamReader also closes the stream that was passed in.
            using (var sr = new StreamReader(stream, Encoding.UTF8))
            using (var reader = new CsvHelper.CsvReader(sr))
            {
                reader.Configuration.HasHeaderRecord = true;
                var table = new MaterialTable()
                {
                    IsMaster = false,
                    Entries = new List<MaterialEntry>()
                };
                // Read followed by ReadHeader takes the first row as headers, so the loop sees
                // only data rows.
                reader.Read();
                reader.ReadHeader();
                while (reader.Read())
                {
                    var entry = new MaterialEntry();
                    // Columns are read by position: 0 ID, 1 name, 2 unit price, 4 last modified, 6
                    // description; columns 3 and 5 are not read.
                    entry.Id = reader.GetField<string>(0);
                    entry.Name = reader.GetField<string>(1);
                    // A unit price that cannot be parsed throws and ends the whole load.
                    entry.UnitPrice = reader.GetField<decimal>(2);
                    try
                    {
                        // A date that cannot be parsed becomes DateTime.MinValue instead of
                        // failing the row.
                        entry.LastModified = reader.GetField<DateTime>(4);
                    }
                    catch(FormatException)
                    {
                        entry.LastModified = DateTime.MinValue;
                    }
                    // A missing description column leaves Description at its default rather than
                    // throwing.
                    reader.TryGetField<string>(6, out entry.Description);
                    table.Entries.Add(entry);
                }
                return table;
            }
        }

        /// <summary>
        /// Parsing is identical to Load except that IsMaster is true.
        /// </summary>
        public static MaterialTable LoadMaster(Stream stream)
        {
            using (var sr = new StreamReader(stream, Encoding.UTF8))
            using (var reader = new CsvHelper.CsvReader(sr))
            {
                reader.Configuration.HasHeaderRecord = true;
                var table = new MaterialTable()
                {
                    IsMaster = true,
                    Entries = new List<MaterialEntry>()
                };
                reader.Read();
                reader.ReadHeader();
                while (reader.Read())
                {
                    var entry = new MaterialEntry();
                    entry.Id = reader.GetField<string>(0);
                    entry.Name = reader.GetField<string>(1);
                    entry.UnitPrice = reader.GetField<decimal>(2);
                    try
                    {
                        entry.LastModified = reader.GetField<DateTime>(4);
                    }
                    catch (FormatException)
                    {
                        entry.LastModified = DateTime.MinValue;
                    }
                    reader.TryGetField<string>(6, out entry.Description);
                    table.Entries.Add(entry);
                }
                return table;
            }
        }
    }
}
