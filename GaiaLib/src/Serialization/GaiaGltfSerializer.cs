/*
 * Turns a glTF file into the scene model and reads mesh data from its binary buffer. The
 * serializable classes mirror the subset of glTF JSON that JsonUtility fills in.
 * GltfHelper.Convert then treats the first root node of the first scene as the top of a two-level
 * tree: each child of that node becomes a Group, and each grandchild becomes a Part. For each Part
 * it records the vertex count, the index count and the byte offsets of its data. Later,
 * LoadPartMesh uses those offsets to seek a caller-owned stream and read positions, normals, UVs
 * and indices, converting them to Unity's conventions along the way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GaiaLib.Serialization
{
    /// <summary>
    /// GltfをGaia用にカスタマイズした構造
    /// </summary>
    [Serializable]
    public class GltfRoot
    {
        /// <summary>
        /// Convert uses only the first scene and that scene's first node.
        /// </summary>
        public List<GltfScene> scenes;
        public List<GltfNode> nodes;
        public List<GltfMesh> meshes;
        public List<GltfAccessor> accessors;
        public List<GltfBufferView> bufferViews;
        public List<GltfMaterial> materials;
    }
    [Serializable]
    public class GltfBufferView
    {
        /// <summary>
        /// An absolute position in the binary stream, where LoadPartMesh seeks before reading.
        /// </summary>
        public int byteOffset;
        public int byteLength;
    }

    [Serializable]
    public class GltfAccessor
    {
        /// <summary>
        /// An index into GltfRoot.bufferViews.
        /// </summary>
        public int bufferView;
        /// <summary>
        /// For a POSITION accessor this is the vertex count; for an indices accessor it is the
        /// number of indices, not of triangles.
        /// </summary>
        public int count;
    }

    [Serializable]
    public class GltfMesh
    {
        [Serializable]
        public class Attributes
        {
            /// <summary>
            /// -1 marks an attribute absent from the file.
            /// </summary>
            public int POSITION = -1;
            public int NORMAL = -1;
            public int TEXCOORD_0 = -1;
        }
        [Serializable]
        public class Primitive
        {
            public Attributes attributes;
            /// <summary>
            /// The accessor index of the triangle indices, which are read as 32-bit integers.
            /// </summary>
            public int indices;
            /// <summary>
            /// An index into GltfRoot.materials, and the Part stores that material's name.
            /// </summary>
            public int material;
            [Serializable]
            public class Extras
            {
                /// <summary>
                /// Each string is matched exactly against "billboard", "decal", "decal_repeat" and
                /// "no_cutbox", and any other string is ignored.
                /// </summary>
                public List<string> gaia_options;
            }
            public Extras extras;
        }

        public string name;
        public List<Primitive> primitives;
    }

    [Serializable]
    public class GltfMaterial
    {
        [Serializable]
        public class Extras
        {
            /// <summary>
            /// This value becomes the material's CatalogId, and only when it is missing or empty is
            /// a TypeHint derived from the name.
            /// </summary>
            public string gaia_material;
            public List<int> gaia_billboard_pivot;
        }
        [Serializable]
        public class PbrMetallicRoughness
        {
            /// <summary>
            /// Read as RGBA, and only when it has exactly four values.
            /// </summary>
            public List<double> baseColorFactor;
        }

        public string name;
        public PbrMetallicRoughness pbrMetallicRoughness = new PbrMetallicRoughness();

        public Extras extras;
    }

    [Serializable]
    public class GltfNode
    {
        [Serializable]
        public class Extras
        {
            /// <summary>
            /// Becomes the Id of a Group or Part. Convert and LoadPartList read extras without a
            /// null check, so every group and part node needs it.
            /// </summary>
            public string gaia_id;
        }

        public string name;
        /// <summary>
        /// Stays -1 when the node has no mesh, and LoadPartList indexes meshes with it directly, so
        /// every part node must reference a mesh.
        /// </summary>
        public int mesh = -1;
        public Extras extras;
        public List<int> children;
    }

    [Serializable]
    public class GltfScene
    {
        public List<int> nodes;
    }

    internal static class GltfHelper
    {
        public static SceneData Convert(GltfRoot gltf)
        {
            var scene = new SceneData();
            // The root is node scenes[0].nodes[0]. For example, if scene nodes are [0] and node 0
            // has children [1, 4], then nodes 1 and 4 become groups, in that order.
            foreach(var child in gltf.nodes[gltf.scenes[0].nodes[0]].children.Select(idx => gltf.nodes[idx]))
            {
                var group = new Group();
                group.Id = child.extras.gaia_id;
                group.Name = child.name;
                group.Parts = GltfHelper.LoadPartList(gltf, child);
                scene.Groups.Add(group);
            }

            // Materials are added in file order, so an index into scene.Materials matches the glTF
            // material index.
            foreach(var m in gltf.materials)
            {
                var mat = new GaiaMaterial();
                mat.CatalogId = m.extras?.gaia_material ?? string.Empty;
                mat.Name = m.name;
                // With any other count, BaseColor keeps its default value.
                if (m.pbrMetallicRoughness?.baseColorFactor?.Count == 4)
                {
                    var f = m.pbrMetallicRoughness.baseColorFactor;
                    mat.BaseColor.r = (float)f[0];
                    mat.BaseColor.g = (float)f[1];
                    mat.BaseColor.b = (float)f[2];
                    mat.BaseColor.a = (float)f[3];
                }

                // The names are tested in this order and the first match wins, so a name
                // containing two of the words gets only the earlier hint.
                if (mat.Name.Contains("ステンレス") && string.IsNullOrEmpty(mat.CatalogId))
                {
                    mat.TypeHint = "Stainless";
                }
                else if (mat.Name.Contains("金") && string.IsNullOrEmpty(mat.CatalogId))
                {
                    mat.TypeHint = "Gold";
                }
                else if (mat.Name.Contains("銅") && string.IsNullOrEmpty(mat.CatalogId))
                {
                    mat.TypeHint = "Copper";
                }
                else if (mat.Name.Contains("銀") && string.IsNullOrEmpty(mat.CatalogId))
                {
                    mat.TypeHint = "Silver";
                }

                scene.Materials.Add(mat);
            }
            return scene;
        }

        public static List<Part> LoadPartList(GltfRoot gltf, GltfNode node)
        {
            // The list is presized to the child count, and each child becomes one Part.
            var list = new List<Part>(node.children.Count);
            foreach (var child in NodesByIndices(gltf, node.children))
            {
                var part = new Part();
                part.Id = child.extras.gaia_id;
                part.Name = child.name;
                // Only the first primitive of each mesh is read.
                var prim = gltf.meshes[child.mesh].primitives[0];
                // The POSITION count is also used as the number of normals and UVs to read, so
                // those attributes must have the same length.
                part.VertexCount = gltf.accessors[prim.attributes.POSITION].count;
                part.PositionOffset = gltf.bufferViews[gltf.accessors[prim.attributes.POSITION].bufferView].byteOffset;
                // Every part must have normals; a missing NORMAL index of -1 makes this lookup
                // throw.
                part.NormalOffset = gltf.bufferViews[gltf.accessors[prim.attributes.NORMAL].bufferView].byteOffset;
                if (prim.attributes.TEXCOORD_0 != -1)
                {
                    part.UV1Offset = gltf.bufferViews[gltf.accessors[prim.attributes.TEXCOORD_0].bufferView].byteOffset;
                }
                else
                {
                    // -1 marks a part without UVs, and LoadPartMesh checks for it.
                    part.UV1Offset = -1;
                }
                // Offsets come from the buffer view only; any accessor byte offset is not added.
                part.IndexCount = gltf.accessors[prim.indices].count;
                part.IndexOffset = gltf.bufferViews[gltf.accessors[prim.indices].bufferView].byteOffset;
                // The part refers to its material by name, not by glTF index.
                part.Material = gltf.materials[prim.material].name;
                // Flags are combined with OR, so a primitive can carry several options at once.
                if (prim.extras != null && prim.extras.gaia_options != null)
                {
                    if (prim.extras.gaia_options.Contains("billboard"))
                    {
                        part.Options |= PartOption.Billboard;
                    }
                    if (prim.extras.gaia_options.Contains("decal"))
                    {
                        part.Options |= PartOption.Decal;
                    }
                    if (prim.extras.gaia_options.Contains("decal_repeat"))
                    {
                        part.Options |= PartOption.DecalRepeat;
                    }
                    if (prim.extras.gaia_options.Contains("no_cutbox"))
                    {
                        part.Options |= PartOption.NoCutBox;
                    }
                }
                list.Add(part);
            }
            return list;
        }

        /// <summary>
        /// The reader leaves the stream open so the shared buffer can be read for further parts.
        /// </summary>
        public static PartMeshData LoadPartMesh(Stream stream, Part part)
        {
            using (var sr = new BinaryReader(stream, Encoding.Default, true))
            {
                var data = new PartMeshData();
                data.Positions = new List<UnityEngine.Vector3>(part.VertexCount);
                // Positions are read as consecutive floats with no stride. For example, 3 vertices
                // take 36 bytes from PositionOffset.
                stream.Seek(part.PositionOffset, SeekOrigin.Begin);
                for (int i = 0; i < part.VertexCount; i++)
                {
                    var x = sr.ReadSingle();
                    var y = sr.ReadSingle();
                    // Z is negated to convert glTF's right-handed coordinates to Unity's
                    // left-handed ones.
                    var z = -sr.ReadSingle();
                    data.Positions.Add(new UnityEngine.Vector3(x, y, z));
                }
                data.Normals = new List<UnityEngine.Vector3>(part.VertexCount);
                stream.Seek(part.NormalOffset, SeekOrigin.Begin);
                for (int i = 0; i < part.VertexCount; i++)
                {
                    var x = sr.ReadSingle();
                    var y = sr.ReadSingle();
                    // Normals get the same Z negation as positions so they stay consistent with
                    // the mirrored geometry.
                    var z = -sr.ReadSingle();
                    data.Normals.Add(new UnityEngine.Vector3(x, y, z));
                }
                // Without UVs, UVs1 is not assigned here.
                if (part.UV1Offset != -1)
                {
                    data.UVs1 = new List<UnityEngine.Vector2>(part.VertexCount);
                    stream.Seek(part.UV1Offset, SeekOrigin.Begin);
                    for (int i = 0; i < part.VertexCount; i++)
                    {
                        var x = sr.ReadSingle();
                        // V is flipped because glTF puts the texture origin at the top-left and
                        // Unity at the bottom-left.
                        var y = 1.0f - sr.ReadSingle();
                        data.UVs1.Add(new UnityEngine.Vector2(x, y));
                    }
                }
                data.Indices = new List<int>(part.IndexCount);
                stream.Seek(part.IndexOffset, SeekOrigin.Begin);
                // Indices are read as 32-bit values; an index count not divisible by three drops
                // the leftover indices.
                for (int i = 0; i < part.IndexCount / 3; i++)
                {
                    var p0 = sr.ReadInt32();
                    var p1 = sr.ReadInt32();
                    var p2 = sr.ReadInt32();
                    // シーンのジオメトリは表裏逆なので、インデックスの下2つを入れ替える
                    data.Indices.Add(p0);
                    // Negating Z mirrors the mesh, so swapping two indices restores the facing.
                    data.Indices.Add(p2);
                    // For example, the triangle (0, 1, 2) is stored as (0, 2, 1).
                    data.Indices.Add(p1);
                }
                return data;
            }
        }

        private static IEnumerable<GltfNode> NodesByIndices(GltfRoot gltf, IEnumerable<int> indices)
        {
            // Lookups are deferred until the result is enumerated, and an index outside nodes
            // throws at that point.
            return indices.Select(x => gltf.nodes[x]);
        }
    }
}
