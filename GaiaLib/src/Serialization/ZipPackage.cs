/*
 * Reads a scene package from a zip archive. The constructor opens the archive and parses the
 * gaia.json manifest into the public metadata properties and into the entry names for scene,
 * material and estimation data. Each Load method then looks up its entry in the open archive and
 * parses or copies it when called. The mesh binary is extracted once and kept in memory for all
 * later part loads. Every load needs the archive held in _zip, so loads must come before Dispose,
 * which closes it; ExtractTo is a separate static helper that unpacks an archive to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using GaiaLib.Serialization;
using UnityEngine;

namespace GaiaLib.Serialization
{
    /// <summary>
    /// zipパッケージから読み込むIPackage実装
    /// </summary>
    public class ZipPackage : IPackage, IDisposable
    {
        // 格納エントリ
        string _sceneEntry = string.Empty;
        string _materialEntry = string.Empty;
        /// <summary>
        /// Holds only the first name in the manifest's estimations list, or null when that list is
        /// null or empty.
        /// </summary>
        string _estimaionEntry = string.Empty;
        string _thumbnailEntry = string.Empty;

        // 展開後に読められるデータ
        ZipFile _zip;
        /// <summary>
        /// In-memory copy of the mesh binary entry, filled on the first LoadPartMesh call, reused
        /// by later calls and released by Dispose.
        /// </summary>
        Stream _binStream;

        /// <summary>
        /// 開く
        /// </summary>
        /// <param name="fileName"></param>
        public static ZipPackage Open(string fileName)
        {
            // The path is made absolute before opening, and the constructor uses it for the
            // fallback title.
            return new ZipPackage(Path.GetFullPath(fileName));
        }

        /// <summary>
        /// 展開する
        /// </summary>
        /// <param name="zipFile"></param>
        /// <param name="dir"></param>
        public static void ExtractTo(string zipFile, string dir)
        {
            // A null or empty dir means the current directory.
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
            // The prefix ends with a separator so that a sibling folder does not count as inside:
            // with base /data/out, a path under /data/out2 fails the check against the prefix
            // /data/out/.
            var basePrefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseDir
                : baseDir + Path.DirectorySeparatorChar;

            using (var zip = ZipFile.Read(zipFile))
            {
                foreach (var entry in zip.Entries)
                {
                    var target = Path.GetFullPath(Path.Combine(baseDir, entry.FileName));
                    if (!target.StartsWith(basePrefix, StringComparison.Ordinal))
                    {
                        throw new IOException("Entry is outside the target directory: " + entry.FileName);
                    }

                    // Parent folders are created before the file is written, so nested entries
                    // need no separate directory entries.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (entry.IsDirectory)
                    {
                        continue;
                    }
                    using (var file = File.Create(target))
                    {
                        entry.Extract(file);
                    }
                }
            }
        }
            
        // 公開するデータ
        public string Version { get; private set; }
        public string Id { get; private set; }
        public string Title { get; private set; }
        public string OutputDateTime { get; private set; }
        public string Comment { get; private set; }
        public List<CutBox> CutBoxes { get; private set; }
        
        private ZipPackage(string fileName)
        {
            // The archive stays open in _zip for the life of the instance. gaia.json must appear
            // exactly once, because Single throws otherwise.
            _zip = ZipFile.Read(fileName);

            // エントリー名退避
            using (var r = new StreamReader(_zip.Entries.Single(e => e.FileName == "gaia.json").OpenReader()))
            {
                var json = r.ReadToEnd();
                var pacakgeRoot = JsonUtility.FromJson<Serialization.PackageRoot>(json);
                Version = pacakgeRoot.version;
                Id = pacakgeRoot.id;
                // An empty manifest title falls back to the archive name without its extension,
                // for example /pkgs/site.zip gives site.
                Title = pacakgeRoot.title != string.Empty ? pacakgeRoot.title : Path.GetFileNameWithoutExtension(fileName);
                Comment = pacakgeRoot.comment;
                OutputDateTime = pacakgeRoot.output_datetime;
                CutBoxes = pacakgeRoot.cutboxes;
                _sceneEntry = pacakgeRoot.scene;
                _materialEntry = pacakgeRoot.material;
                _estimaionEntry = pacakgeRoot.estimations?.FirstOrDefault();
                // The thumbnail entry name is fixed here rather than read from the manifest.
                _thumbnailEntry = "thumbnail.png";
            }
        }

        /// <summary>
        /// シーンデータを読み込む
        /// </summary>
        /// <returns></returns>
        public SceneData LoadScene()
        {
            // Single throws if the manifest's scene name matches no entry or more than one.
            using (var reader = new StreamReader(_zip.Entries.Single(e => e.FileName == _sceneEntry).OpenReader()))
            {
                var json = reader.ReadToEnd();
                var gltf = JsonUtility.FromJson<Serialization.GltfRoot>(json);
                return GltfHelper.Convert(gltf);
            }
        }

        /// <summary>
        /// メッシュを読み込む
        /// </summary>
        /// <param name="part"></param>
        /// <returns></returns>
        public PartMeshData LoadPartMesh(Part part)
        {
            // Only the first call extracts the binary, into a stream whose capacity is preset to
            // the entry's uncompressed size.
            if (_binStream == null)
            {
                var entry = _zip.Entries.Single(e => e.FileName =="00000001.bin");
                _binStream = new MemoryStream((int)entry.UncompressedSize);
                entry.Extract(_binStream);
            }
            return GltfHelper.LoadPartMesh(_binStream, part);
        }

        /// <summary>
        /// マテリアルテーブルを読み込む
        /// </summary>
        /// <returns></returns>
        public MaterialTable LoadMaterialTable()
        {
            // A package without a material entry yields an empty table rather than an error.
            if (_materialEntry == string.Empty)
            {
                return new MaterialTable() { Entries = new List<MaterialEntry>() };
            }
            return MaterialTableHelper.Load(_zip.Entries.Single(e => e.FileName == _materialEntry).OpenReader());
        }

        /// <summary>
        /// 拾い出し情報の読み込み
        /// </summary>
        /// <returns></returns>
        public Estimation LoadEstimation()
        {
            // A missing or empty estimation name yields a default Estimation.
            if (string.IsNullOrEmpty(_estimaionEntry))
            {
                return new Estimation();
            }
            using (var reader = new StreamReader(_zip.Entries.Single(e => e.FileName == _estimaionEntry).OpenReader()))
            {
                var json = reader.ReadToEnd();
                var data = JsonUtility.FromJson<Serialization.EstimaionData>(json);
                return EstimationHelper.Load(data);
            }
        }

        /// <summary>
        /// サムネイルの読み込み
        /// </summary>
        /// <returns></returns>
        public byte[] LoadThumbnail()
        {
            if (_thumbnailEntry == string.Empty)
            {
                return null;
            }

            var entry = _zip.Entries.Single(e => e.FileName == _thumbnailEntry);
            var bytes = new byte[entry.UncompressedSize];

            using (var stream = entry.OpenReader())
            {
                // Read may return fewer bytes than requested, so the loop advances by what each
                // call returns until the buffer is full: for a 10-byte entry, a first read of 6
                // leaves curr at 6 and rest at 4 for the next call.
                var curr = 0;
                var rest = bytes.Length;
                while (rest > 0)
                {
                    var read = stream.Read(bytes, curr, rest);
                    curr += read;
                    rest -= read;
                }
            }
            return bytes;
        }

        /// <summary>
        /// Gaiaの拡張リソースの読み出し
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public byte[] LoadResource(string name)
        {
            // Unlike the other loaders, this one returns null for an absent name instead of
            // throwing.
            var entry = _zip.Entries.FirstOrDefault(e => e.FileName == name);
            if (entry == null)
            {
                return null;
            }

            var bytes = new byte[entry.UncompressedSize];

            using (var stream = entry.OpenReader())
            {
                var curr = 0;
                var rest = bytes.Length;
                while (rest > 0)
                {
                    var read = stream.Read(bytes, curr, rest);
                    curr += read;
                    rest -= read;
                }
            }
            return bytes;
        }

        public byte[] LoadItemThumbnail(string filename, int idx)
        {
            // The entry is found by exact name and must exist exactly once, and its bytes are
            // copied with the same loop as LoadThumbnail.
            var entry = _zip.Entries.Single(e => e.FileName == filename);
            var bytes = new byte[entry.UncompressedSize];

            using (var stream = entry.OpenReader())
            {
                var curr = 0;
                var rest = bytes.Length;
                while (rest > 0)
                {
                    var read = stream.Read(bytes, curr, rest);
                    curr += read;
                    rest -= read;
                }
            }
            return bytes;
        }

        #region IDisposable Support
        private bool disposedValue = false; // 重複する呼び出しを検出するには

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _zip?.Dispose();
                    _binStream?.Dispose();
                }
                // The references are dropped whether or not disposing is true.
                _zip = null;
                _binStream = null;

                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
