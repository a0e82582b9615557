/*
 * Plain data containers for a loaded scene: groups of parts, where each part gives vertex and
 * index counts, buffer offsets and a material name. The scene also lists its materials with base
 * color and catalog fields.
 */
using UnityEngine;
using Ionic.Zip;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CsvHelper;

namespace GaiaLib
{
    public class SceneData
    {
        public List<Group> Groups = new List<Group>();
        public List<GaiaMaterial> Materials = new List<GaiaMaterial>();
    }

    public class Group
    {
        public string Id;
        public string Name;
        public List<Part> Parts = new List<Part>();

        public Vector3 Translation = new Vector3(0f, 0f, 0f);
    }

    public class Part
    {
        public string Id;
        public string Name;
        public int VertexCount;
        public int IndexCount;
        public int PositionOffset;
        public int NormalOffset;
        /// <summary>
        /// Unlike the other offsets, the UV offsets start at -1 rather than zero.
        /// </summary>
        public int UV1Offset = -1;
        public int UV2Offset = -1;
        public int UV3Offset = -1;
        public int IndexOffset;
        public string Material;
        public PartOption Options;
    }

    public class GaiaMaterial
    {
        public string Name;
        public string TypeHint;
        public string CatalogId = string.Empty;
        public Color BaseColor = Color.white;
    }
}
