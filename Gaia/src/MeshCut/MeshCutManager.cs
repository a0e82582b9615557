using System.Collections.Generic;
using UnityEngine;

namespace MeshCut
{
    /// <summary>
    /// Cuts what lies inside a cut box out of a part's mesh. The box is the one Tombstone draws: its
    /// bounds in the box's own space, taken through the box matrix, with z negated into the
    /// tombstone's space.
    /// </summary>
    public class MeshCutManager
    {
        public class Result
        {
            /// <summary>Null when the cut failed.</summary>
            public Mesh mesh;
        }

        struct Vertex
        {
            public Vector3 position;
            public Vector3 normal;
            public Vector2 uv;
            public Vector3 boxPosition;

            public static Vertex Lerp(Vertex a, Vertex b, float t)
            {
                return new Vertex
                {
                    position = Vector3.Lerp(a.position, b.position, t),
                    normal = Vector3.Lerp(a.normal, b.normal, t).normalized,
                    uv = Vector3.Lerp(a.uv, b.uv, t),
                    boxPosition = Vector3.Lerp(a.boxPosition, b.boxPosition, t),
                };
            }
        }

        Bounds boxBounds;
        Matrix4x4 partToBox;
        bool valid;

        public void SetUp(Transform part, Bounds boxBounds, Matrix4x4 boxMatrix, Transform tombstone)
        {
            this.boxBounds = boxBounds;
            var flipZ = Matrix4x4.identity;
            flipZ.m22 = -1;
            // part -> world -> tombstone -> (z negated back) -> the box's own space
            var boxToTombstone = flipZ * boxMatrix;
            valid = boxToTombstone.determinant != 0;
            partToBox = boxToTombstone.inverse * tombstone.worldToLocalMatrix * part.localToWorldMatrix;
        }

        /// <summary>
        /// A new mesh of the part without what lies inside the box: each triangle is clipped against
        /// the box's six planes and the pieces outside are kept. The cut is left open.
        /// </summary>
        public Result Slice(Mesh mesh)
        {
            if (!valid) return new Result();

            var positions = mesh.vertices;
            var normals = mesh.normals;
            var uvs = mesh.uv;
            var source = new Vertex[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                source[i] = new Vertex
                {
                    position = positions[i],
                    normal = i < normals.Length ? normals[i] : Vector3.zero,
                    uv = i < uvs.Length ? uvs[i] : Vector2.zero,
                    boxPosition = partToBox.MultiplyPoint(positions[i]),
                };
            }

            var vertices = new List<Vertex>(source);
            var triangles = new List<int>();
            var tris = mesh.triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                var polygon = new List<Vertex> { source[tris[i]], source[tris[i + 1]], source[tris[i + 2]] };
                if (OutsideOnePlane(polygon))
                {
                    triangles.AddRange(new[] { tris[i], tris[i + 1], tris[i + 2] });
                    continue;
                }
                // Peel off the piece outside each plane in turn; what is left at the end is inside.
                for (int plane = 0; plane < 6 && polygon.Count >= 3; plane++)
                {
                    Clip(polygon, plane, out var outside, out var inside);
                    AddFan(outside, vertices, triangles);
                    polygon = inside;
                }
            }

            var result = new Mesh();
            result.SetVertices(vertices.ConvertAll(v => v.position));
            result.SetNormals(vertices.ConvertAll(v => v.normal));
            if (uvs.Length > 0)
            {
                result.SetUVs(0, vertices.ConvertAll(v => v.uv));
            }
            result.SetTriangles(triangles, 0);
            return new Result { mesh = result };
        }

        /// <summary>Positive inside the half-space of the plane that faces the box.</summary>
        float Distance(Vertex v, int plane)
        {
            var axis = plane / 2;
            return plane % 2 == 0 ? v.boxPosition[axis] - boxBounds.min[axis] : boxBounds.max[axis] - v.boxPosition[axis];
        }

        bool OutsideOnePlane(List<Vertex> polygon)
        {
            for (int plane = 0; plane < 6; plane++)
            {
                if (polygon.TrueForAll(v => Distance(v, plane) <= 0))
                    return true;
            }
            return false;
        }

        void Clip(List<Vertex> polygon, int plane, out List<Vertex> outside, out List<Vertex> inside)
        {
            outside = new List<Vertex>();
            inside = new List<Vertex>();
            for (int i = 0; i < polygon.Count; i++)
            {
                var a = polygon[i];
                var b = polygon[(i + 1) % polygon.Count];
                float da = Distance(a, plane), db = Distance(b, plane);
                if (da <= 0) outside.Add(a);
                if (da >= 0) inside.Add(a);
                if ((da < 0 && db > 0) || (da > 0 && db < 0))
                {
                    var cut = Vertex.Lerp(a, b, da / (da - db));
                    outside.Add(cut);
                    inside.Add(cut);
                }
            }
        }

        static void AddFan(List<Vertex> polygon, List<Vertex> vertices, List<int> triangles)
        {
            if (polygon.Count < 3) return;
            var first = vertices.Count;
            vertices.AddRange(polygon);
            for (int i = 1; i + 1 < polygon.Count; i++)
            {
                triangles.AddRange(new[] { first, first + i, first + i + 1 });
            }
        }
    }
}
