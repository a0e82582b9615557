/*
 * Reads a package from a folder. The constructor reads gaia.json, keeping the root path and the
 * file names it lists, and each loader then opens its own file under the root and closes it before
 * returning. The mesh buffer is the exception: it is cached in memory across LoadPartMesh calls
 * and released by Dispose. The Part passed to LoadPartMesh carries byte offsets that were built
 * when LoadScene converted the glTF, so mesh reads depend on a scene loaded from the same package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace GaiaLib.Serialization
{
    /// <summary>
    /// Reads a package unpacked into a folder, described by its gaia.json file.
    /// </summary>
    public class DirectoryPackage : IPackage, IDisposable
    {
        /// <summary>
        /// gaia.json is read in the constructor, so a folder without it fails here and not on a
        /// later load.
        /// </summary>
        public static DirectoryPackage Open(string rootDir)
        {
            return new DirectoryPackage(rootDir);
        }

        private string _rootDir;
        private Stream _binStream;

        /// <summary>
        /// These names are relative to the root folder and are filled from gaia.json by the
        /// constructor.
        /// </summary>
        private string _sceneFileName = string.Empty;
        private string _materialFileName = string.Empty;
        private string _estimationFileName = string.Empty;
        private string _thumbnailFileName = string.Empty;

        private DirectoryPackage(string rootDir)
        {
            _rootDir = rootDir;
            // get package info
            using (var srJson = new StreamReader(Path.Combine(_rootDir, "gaia.json")))
            {
                var root = JsonUtility.FromJson<PackageRoot>(srJson.ReadToEnd());
                this.Version = root.version;
                this.Id = root.id;
                // An empty title falls back to the folder's own name.
                this.Title = !string.IsNullOrEmpty(root.title) ? root.title : Path.GetFileName(Path.GetFullPath(rootDir).TrimEnd(Path.DirectorySeparatorChar));
                this.Comment = root.comment;
                this.OutputDateTime = root.output_datetime;
                this.CutBoxes = root.cutboxes;
                this._sceneFileName = root.scene;
                this._materialFileName = root.material;
                // Only the first listed estimation file is used; a missing list leaves the name
                // null.
                this._estimationFileName = root.estimations?.FirstOrDefault();
                // The thumbnail name is fixed, not read from gaia.json, so LoadThumbnail always
                // reads thumbnail.png from the root folder.
                this._thumbnailFileName = "thumbnail.png";
            }
        }

        public string Version { get; private set; }

        public string Id { get; private set; }

        public string Title { get; private set; }

        public string Comment { get; private set; }

        public string OutputDateTime { get; private set; }

        public List<CutBox> CutBoxes { get; private set; }

        public SceneData LoadScene()
        {
            using (var fs = File.OpenRead(Path.Combine(_rootDir, _sceneFileName)))
            using (var sr = new StreamReader(fs))
            {
                // The scene file is glTF JSON text, which GltfHelper.Convert turns into groups,
                // parts and materials.
                var gltf = JsonUtility.FromJson<GltfRoot>(sr.ReadToEnd());

                return GltfHelper.Convert(gltf);
            }
        }

        public PartMeshData LoadPartMesh(Part part)
        {
            // The binary buffer is read into memory once and reused for every part until disposed.
            if (_binStream == null)
            {
                // The buffer file name is fixed and is not taken from the glTF, so every part's
                // offsets point into this one file.
                using (var fs = File.OpenRead(Path.Combine(_rootDir, "00000001.bin")))
                {
                    _binStream = new MemoryStream();
                    fs.CopyTo(_binStream);
                }
            }
            // CopyTo leaves the stream positioned at its end, but GltfHelper.LoadPartMesh seeks to
            // each offset before reading, so the position does not matter.
            return GltfHelper.LoadPartMesh(_binStream, part);
        }

        public MaterialTable LoadMaterialTable()
        {
            // Only an exactly empty name counts as having no material table, and the result then
            // has no entries.
            if (_materialFileName == string.Empty)
                return new MaterialTable() { Entries = new List<MaterialEntry>() };

            using (var fs = File.OpenRead(Path.Combine(_rootDir, _materialFileName)))
            {
                return MaterialTableHelper.Load(fs);
            }
        }

        public Estimation LoadEstimation()
        {
            // A package without estimation files gives an empty estimate.
            if (string.IsNullOrEmpty(_estimationFileName))
                return new Estimation();
            using (var fs = File.OpenRead(Path.Combine(_rootDir, _estimationFileName)))
            using (var sr = new StreamReader(fs))
            {
                // The JSON is first parsed into the raw file layout, then EstimationHelper.Load
                // converts it into model objects.
                var estimation = JsonUtility.FromJson<EstimaionData>(sr.ReadToEnd());
                return EstimationHelper.Load(estimation);
            }
        }

        public byte[] LoadResource(string name)
        {
            var path = Path.Combine(_rootDir, name);
            // A missing resource gives null instead of an exception.
            if (!File.Exists(path))
                return null;
            return File.ReadAllBytes(path);
        }
        public byte[] LoadThumbnail()
        {
            if (_thumbnailFileName == string.Empty)
                return null;
            return File.ReadAllBytes(Path.Combine(_rootDir, _thumbnailFileName));
        }
        public byte[] LoadItemThumbnail(string name, int idx)
        {
            // This method makes no existence check, so a missing file throws from
            // File.ReadAllBytes.
            return File.ReadAllBytes(Path.Combine(_rootDir, name));
        }

        #region IDisposable Support

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes every Dispose call after the first do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The memory stream is disposed only from Dispose, and the field is cleared so
                    // a later read would reload it.
                    _binStream?.Dispose();
                }
                this._binStream = null;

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
