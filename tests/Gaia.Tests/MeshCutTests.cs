/*
 * These tests cut a unit-cube mesh with a box through MeshCutManager and check the mesh it gives
 * back. The cube is a child of a "tombstone" object at x = 3, and its localScale is 2. SetUp is
 * called with the part, the box bounds, the matrix and the tombstone transform, and only then is
 * Slice run on the cube's shared mesh.
 */
using System.Linq;
using MeshCut;
using UnityEngine;
using Xunit;

namespace Gaia.Tests
{
    public class MeshCutTests
    {
        static Mesh Cut(Vector3 min, Vector3 max, Matrix4x4 matrix)
        {
            var tombstone = new GameObject("tombstone");
            tombstone.transform.position = new Vector3(3, 0, 0);
            var part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            part.transform.SetParent(tombstone.transform, false);
            part.transform.localScale = new Vector3(2, 2, 2);
            var bounds = new Bounds();
            bounds.SetMinMax(min, max);
            var manager = new MeshCutManager();
            manager.SetUp(part.transform, bounds, matrix, tombstone.transform);
            return manager.Slice(part.GetComponent<MeshFilter>().sharedMesh).mesh;
        }

        /// <summary>
        /// Adds up half the cross-product magnitude of each triangle's two edges; for example, a
        /// right triangle with unit legs counts 0.5.
        /// </summary>
        static float Area(Mesh mesh)
        {
            var v = mesh.vertices;
            var t = mesh.triangles;
            float area = 0;
            for (int i = 0; i < t.Length; i += 3)
                area += Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).magnitude / 2;
            return area;
        }

        [Fact]
        public void CutTakesTheInsideOfTheBoxOut()
        {
            // In the tombstone's space the box is x 0..2.5 and z -2..0 (z negated, moved by the matrix).
            var matrix = Matrix4x4.identity;
            matrix.m03 = 0.5f;
            var mesh = Cut(new Vector3(-0.5f, -2, 0), new Vector3(2, 2, 2), matrix);
            Assert.Equal(1, mesh.subMeshCount);
            Assert.Equal(4.5f, Area(mesh), 3);
            // No vertex used by a triangle may lie where x > 0 and z < 0 in mesh space, allowing a
            // 1e-4 tolerance.
            Assert.DoesNotContain(mesh.triangles.Select(i => mesh.vertices[i]), p => p.x > 1e-4f && p.z < -1e-4f);
            Assert.Equal(mesh.vertices.Length, mesh.normals.Length);
            Assert.All(mesh.normals, n => Assert.Equal(1f, n.magnitude, 3));
        }

        [Fact]
        public void PartTheBoxMissesComesBackWhole()
        {
            // The box at x 5..6 misses the cube, so the mesh keeps 36 indices (12 triangles) and
            // an area of 6. That is six unit faces, because the shared mesh stays in local units.
            var mesh = Cut(new Vector3(5, -2, -2), new Vector3(6, 2, 2), Matrix4x4.identity);
            Assert.Equal(36, mesh.triangles.Length);
            Assert.Equal(6f, Area(mesh), 3);
        }
    }
}
