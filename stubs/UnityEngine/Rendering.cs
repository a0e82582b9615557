// Stand-in for Unity's meshes, renderers, colliders, cameras, lights and materials (UnityEngine).
// Unity is not on these machines; nothing is drawn here. Written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's meshes, renderers, colliders, cameras and materials as plain data on the
    /// CPU: meshes keep vertex lists and per-submesh index arrays, and Physics.Raycast tests a ray
    /// against every triangle of each collider on live scene objects, with box colliders built from
    /// one shared unit cube.
    /// </summary>
    public enum PrimitiveType { Cube }
    public enum LightShadows { None, Hard, Soft }
    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public class Mesh : Object
    {
        List<Vector3> _vertices = new List<Vector3>();
        List<Vector3> _normals = new List<Vector3>();
        List<Vector2> _uv = new List<Vector2>();
        List<int[]> _submeshes = new List<int[]> { new int[0] };

        public Bounds bounds { get; set; }

        public Vector3[] vertices { get => _vertices.ToArray(); set => _vertices = new List<Vector3>(value); }
        public Vector3[] normals { get => _normals.ToArray(); set => _normals = new List<Vector3>(value); }
        public Vector2[] uv { get => _uv.ToArray(); set => _uv = new List<Vector2>(value ?? new Vector2[0]); }

        public int[] triangles
        {
            get => _submeshes.SelectMany(s => s).ToArray();
            // Indices are not checked against the vertex count, where Unity rejects out-of-range
            // ones; bounds are recomputed as in Unity.
            set { _submeshes = new List<int[]> { value.ToArray() }; RecalculateBounds(); }
        }

        public int subMeshCount
        {
            get => _submeshes.Count;
            set
            {
                while (_submeshes.Count < value) _submeshes.Add(new int[0]);
                if (_submeshes.Count > value) _submeshes.RemoveRange(value, _submeshes.Count - value);
            }
        }

        public void SetVertices(List<Vector3> v) => _vertices = new List<Vector3>(v);
        public void SetNormals(List<Vector3> n) => _normals = n == null ? new List<Vector3>() : new List<Vector3>(n);
        public void SetUVs(int channel, List<Vector2> uvs) => _uv = uvs == null ? new List<Vector2>() : new List<Vector2>(uvs);

        public void SetTriangles(List<int> indices, int submesh) => SetTriangles(indices.ToArray(), submesh);

        public void SetTriangles(int[] indices, int submesh)
        {
            if (submesh >= subMeshCount) throw new ArgumentException("Failed setting triangles. Submesh index is out of bounds.");
            _submeshes[submesh] = indices.ToArray();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Count == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Count];
            var tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                var f = Vector3.Cross(_vertices[tris[i + 1]] - _vertices[tris[i]], _vertices[tris[i + 2]] - _vertices[tris[i]]);
                for (int k = 0; k < 3; k++) n[tris[i + k]] += f;
            }
            _normals = n.Select(v => v.normalized).ToList();
        }

        internal Mesh Copy()
        {
            var m = (Mesh)MemberwiseClone();
            m._vertices = new List<Vector3>(_vertices);
            m._normals = new List<Vector3>(_normals);
            m._uv = new List<Vector2>(_uv);
            m._submeshes = _submeshes.Select(s => s.ToArray()).ToList();
            return m;
        }

        /// <summary>A unit cube: 24 vertices, 4 a face.</summary>
        internal static Mesh Cube()
        {
            var m = new Mesh { name = "Cube" };
            var tris = new List<int>();
            var faces = new[] { Vector3.up, -Vector3.up, Vector3.forward, -Vector3.forward, new Vector3(1, 0, 0), new Vector3(-1, 0, 0) };
            foreach (var n in faces)
            {
                var u = Math.Abs(n.y) > 0.5f ? new Vector3(1, 0, 0) : Vector3.up;
                var v = Vector3.Cross(n, u);
                int b = m._vertices.Count;
                foreach (var (su, sv) in new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) })
                {
                    m._vertices.Add((n + u * su + v * sv) * 0.5f);
                    m._normals.Add(n);
                    m._uv.Add(new Vector2((su + 1) / 2, (sv + 1) / 2));
                }
                tris.AddRange(new[] { b, b + 2, b + 1, b, b + 3, b + 2 });
            }
            m.triangles = tris.ToArray();
            return m;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Returns the shared mesh itself, where Unity hands out a copy owned by this filter on
        /// first access.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        Material[] _materials = new Material[0];
        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set => _materials = new[] { value };
        }
        public Material[] sharedMaterials { get => _materials.ToArray(); set => _materials = value.ToArray(); }

        /// <summary>The mesh bounds taken to world space.</summary>
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                var m = transform.localToWorldMatrix;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                var mb = mesh.bounds;
                var b = new Bounds(m.MultiplyPoint(mb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint(mb.center + Vector3.Scale(mb.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public abstract class Collider : Component
    {
        internal abstract IEnumerable<(Vector3, Vector3, Vector3)> LocalTriangles();

        /// <summary>The nearest crossing of the ray with this collider's triangles, in world space.</summary>
        internal float? Raycast(Ray ray)
        {
            var m = transform.localToWorldMatrix;
            float? best = null;
            foreach (var (a0, b0, c0) in LocalTriangles())
            {
                Vector3 a = m.MultiplyPoint(a0), b = m.MultiplyPoint(b0), c = m.MultiplyPoint(c0);
                Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(ray.direction, e2);
                var det = Vector3.Dot(e1, p);
                // Both faces count, since only a near-zero det is skipped; Unity's mesh raycasts
                // miss back faces by default.
                if (Math.Abs(det) < 1e-9f) continue;
                var s = ray.origin - a;
                var u = Vector3.Dot(s, p) / det;
                if (u < 0 || u > 1) continue;
                var q = Vector3.Cross(s, e1);
                var v = Vector3.Dot(ray.direction, q) / det;
                if (v < 0 || u + v > 1) continue;
                var t = Vector3.Dot(e2, q) / det;
                if (t >= 0 && (best == null || t < best)) best = t;
            }
            return best;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override IEnumerable<(Vector3, Vector3, Vector3)> LocalTriangles()
        {
            if (sharedMesh == null) yield break;
            var v = sharedMesh.vertices;
            var t = sharedMesh.triangles;
            for (int i = 0; i + 2 < t.Length; i += 3) yield return (v[t[i]], v[t[i + 1]], v[t[i + 2]]);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        static readonly Mesh cube = Mesh.Cube();

        internal override IEnumerable<(Vector3, Vector3, Vector3)> LocalTriangles()
        {
            var v = cube.vertices.Select(p => center + Vector3.Scale(p, size)).ToArray();
            var t = cube.triangles;
            for (int i = 0; i < t.Length; i += 3) yield return (v[t[i]], v[t[i + 1]], v[t[i + 2]]);
        }
    }

    public static class Physics
    {
        /// <summary>The nearest hit on the active colliders of the scene.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            float best = maxDistance;
            bool found = false;
            foreach (var c in Engine.sceneObjects.Where(g => g.Live).SelectMany(g => g.components.OfType<Collider>()).ToList())
            {
                var t = c.Raycast(ray);
                if (t != null && t <= best)
                {
                    best = t.Value;
                    hit = new RaycastHit { point = ray.origin + ray.direction * best, collider = c };
                    found = true;
                }
            }
            return found;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public Rect rect = new Rect(0, 0, 1, 1);
        public float aspect => Screen.width * rect.width / Math.Max(1f, Screen.height * rect.height);

        /// <summary>The enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main =>
            Engine.sceneObjects.Where(g => g.Live && g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        /// <summary>A perspective ray through a screen point, from the camera's world pose.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float px = rect.x * Screen.width, py = rect.y * Screen.height;
            float w = rect.width * Screen.width, h = rect.height * Screen.height;
            var nx = (pos.x - px) / w * 2 - 1;
            var ny = (pos.y - py) / h * 2 - 1;
            var tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            var dir = new Vector3(nx * tan * aspect, ny * tan, 1);
            return new Ray(transform.position, transform.rotation * dir);
        }
    }

    public class Light : Behaviour
    {
        public LightShadows shadows = LightShadows.Soft;
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Does nothing, where Unity sets the trigger parameter.
        /// </summary>
        public void SetTrigger(string name) { }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static Shader Find(string name)
        {
            // Any name gives a shader, where Unity returns null for a shader it does not find.
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public Shader shader;
        public Color color = Color.white;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            textures = new Dictionary<int, Texture>(source.textures);
            floats = new Dictionary<int, float>(source.floats);
        }

        public void SetTexture(int id, Texture t) => textures[id] = t;
        public Texture GetTexture(int id) => textures.TryGetValue(id, out var t) ? t : null;
        public void SetFloat(int id, float f) => floats[id] = f;
        public Texture mainTexture => GetTexture(Shader.PropertyToID("_MainTex"));
    }

    public static class RenderSettings
    {
        public static FogMode fogMode = FogMode.ExponentialSquared;
        public static float fogDensity;
        public static Material skybox;
        public static Rendering.DefaultReflectionMode defaultReflectionMode;
        public static Cubemap customReflection;
        public static Rendering.AmbientMode ambientMode;
        public static Color ambientSkyColor;

        /// <summary>Each scene holds its own settings: a scene load starts from these, then its own.</summary>
        internal static void Reset()
        {
            fogMode = FogMode.ExponentialSquared;
            fogDensity = 0.01f;
            skybox = null;
            defaultReflectionMode = Rendering.DefaultReflectionMode.Skybox;
            customReflection = null;
            ambientMode = Rendering.AmbientMode.Skybox;
            ambientSkyColor = new Color(0.212f, 0.227f, 0.259f);
        }
    }

    public static class DynamicGI
    {
        /// <summary>
        /// Empty: no lighting is recomputed.
        /// </summary>
        public static void UpdateEnvironment() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum DefaultReflectionMode { Skybox, Custom }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}
