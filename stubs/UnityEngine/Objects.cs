// Stand-in for Unity's object model (UnityEngine): objects, components, the lifecycle and the frame loop.
// Unity is not on these machines; this is a small own implementation written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is GameObject go) return (T)(Object)Engine.Clone(go, parent);
            if (original is Mesh mesh) return (T)(Object)mesh.Copy();
            // Only GameObjects and Meshes can be copied here; other kinds throw, unlike Unity,
            // which instantiates any Object, components included.
            throw new NotSupportedException("Instantiate of " + original.GetType().Name);
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object o) => Engine.DestroyLater(o);
        public static void DestroyImmediate(Object o) => Engine.DestroyNow(o);

        internal virtual Object CloneShallow() => (Object)MemberwiseClone();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        bool _active = true;

        public string tag = "Untagged";
        public Transform transform { get; private set; }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            inScene = !Engine.buildingPrefab;
            if (inScene) Engine.sceneObjects.Add(this);
            foreach (var t in components.Where(t => t != typeof(RectTransform) && t != typeof(Transform)))
                AddComponent(t);
        }

        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool Live => inScene && !destroyed && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (_active == value) return;
            var before = Engine.LiveBehaviours(this).ToList();
            _active = value;
            Engine.ActivationChanged(this, before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>Active objects only, this one first, then its children depth first.</summary>
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        /// <summary>Inactive objects too when asked, this one first, then its children depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(transform, list, includeInactive);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeSelf) return;
            list.AddRange(t.gameObject.components.OfType<T>());
            foreach (var c in t.children) Collect(c, list, includeInactive);
        }

        /// <summary>Calls the named method, private ones too, on every component that has it.</summary>
        public void SendMessage(string methodName)
        {
            // A name no component has is silently skipped here, unlike Unity, whose default
            // SendMessage logs an error when there is no receiver.
            foreach (var c in components.ToList())
                Engine.Call(c, methodName);
        }

        public static GameObject Find(string name) =>
            Engine.sceneObjects.FirstOrDefault(g => g.Live && (g.name == name || (name.Contains('/') && g.transform.Path.EndsWith("/" + name.TrimStart('/')))));

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.sceneObjects.Where(g => g.Live && g.tag == tag).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Cube();
            // Every primitive type gets a cube mesh and a BoxCollider here, unlike Unity, which
            // builds the matching shape and collider.
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool awakened, enableCalled, started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && gameObject != null && gameObject.Live && !Engine.loading && awakened)
                {
                    if (value) Engine.Enable(mb); else Engine.Disable(mb);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        object waitOn;
        int resumeFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal bool WaitsForEndOfFrame => waitOn is WaitForEndOfFrame;

        internal bool Ready =>
            waitOn is WWW w ? w.isDone :
            waitOn is AsyncOperation op ? op.isDone :
            waitOn is WaitForEndOfFrame || Engine.frameCount >= resumeFrame;

        internal void Step()
        {
            try
            {
                if (!routine.MoveNext()) { done = true; return; }
                waitOn = routine.Current;
                resumeFrame = Engine.frameCount + 1;
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogError(e);
            }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always finished in this stub, unlike Unity, where isDone stays false until the operation
        /// completes.
        /// </summary>
        public virtual bool isDone => true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        internal string Path => (_parent == null ? "" : _parent.Path) + "/" + gameObject.name;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            var before = Engine.LiveBehaviours(gameObject).ToList();
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (p != null) Engine.SetInScene(gameObject, p.gameObject.inScene);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            Engine.ActivationChanged(gameObject, before);
        }

        public void DetachChildren()
        {
            foreach (var c in children.ToList()) c.SetParent(null);
        }

        /// <summary>A child by name, or a path of names separated by '/'.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Matrix4x4 localToWorldMatrix =>
            _parent == null ? Matrix4x4.TRS(localPosition, localRotation, localScale) : _parent.localToWorldMatrix * Matrix4x4.TRS(localPosition, localRotation, localScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.localToWorldMatrix.MultiplyPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.Self ? rotation * translation : translation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// Assumes a centred pivot and takes sizeDelta as the full size, unlike Unity, where
        /// anchors and pivot shape the rect.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    /// <summary>
    /// The frame loop and the lifecycle that Unity drives; the Player registers the scenes' builders,
    /// calls Frame() once a frame and StartNew() before each typed command.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static string pendingScene;
        internal static bool loading, buildingPrefab;
        public static int frameCount { get; private set; }
        public static string ActiveScene { get; private set; } = "";

        /// <summary>Registers the code that builds a scene, as the scene file would hold it.</summary>
        public static void RegisterScene(string name, Action build) => sceneBuilders[name] = build;

        /// <summary>Builds a prefab: the objects made inside belong to no scene and get no lifecycle.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            buildingPrefab = true;
            try
            {
                var go = new GameObject(name);
                build(go);
                return go;
            }
            finally { buildingPrefab = false; }
        }

        internal static void RequestScene(string name) => pendingScene = name;

        /// <summary>Unloads the current scene and builds the named one; its objects wake in creation order.</summary>
        public static void LoadScene(string name)
        {
            if (!sceneBuilders.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Unload();
            ActiveScene = name;
            RenderSettings.Reset();
            loading = true;
            try { build(); }
            finally { loading = false; }
            foreach (var go in sceneObjects.ToList())
                if (go.Live)
                    foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                        Wake(mb);
        }

        /// <summary>Destroys every object of the current scene (OnDisable runs).</summary>
        public static void Unload()
        {
            foreach (var go in sceneObjects.Where(g => g.transform.parent == null).ToList())
                DestroyNow(go);
            sceneObjects.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
        }

        public static void Frame()
        {
            frameCount++;
            StartNew();
            // Only Update is sent each frame here; Unity also sends FixedUpdate and LateUpdate.
            foreach (var b in Running().ToList())
                if (b.gameObject.Live && b.enabled) Call(b, "Update");
            StepCoroutines(false);
            StepCoroutines(true);
            foreach (var o in pendingDestroy.ToList()) DestroyNow(o);
            pendingDestroy.Clear();
            if (pendingScene != null)
            {
                var name = pendingScene;
                pendingScene = null;
                LoadScene(name);
            }
        }

        /// <summary>Calls Start on the behaviours that have not started yet, as before any input.</summary>
        public static void StartNew()
        {
            List<MonoBehaviour> toStart;
            while ((toStart = Running().Where(b => !b.started).ToList()).Count > 0)
                foreach (var b in toStart)
                {
                    b.started = true;
                    Call(b, "Start");
                }
        }

        static IEnumerable<MonoBehaviour> Running() =>
            sceneObjects.Where(g => g.Live).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled && b.awakened);

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done || c.WaitsForEndOfFrame != endOfFrame || !c.Ready) continue;
                c.Step();
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static IEnumerable<MonoBehaviour> LiveBehaviours(GameObject go) =>
            go.Live ? go.GetComponentsInChildren<MonoBehaviour>() : Enumerable.Empty<MonoBehaviour>();

        internal static void SetInScene(GameObject go, bool inScene)
        {
            if (go.inScene == inScene) return;
            go.inScene = inScene;
            if (inScene) sceneObjects.Add(go); else sceneObjects.Remove(go);
            foreach (var c in go.transform.children) SetInScene(c.gameObject, inScene);
        }

        internal static void ActivationChanged(GameObject go, List<MonoBehaviour> before)
        {
            if (loading) return;
            var after = LiveBehaviours(go).ToList();
            foreach (var b in before.Except(after)) Disable(b);
            foreach (var b in after.Except(before)) Wake(b);
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb && c.gameObject.Live && !loading) Wake(mb);
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.awakened)
            {
                b.awakened = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b.enableCalled && b.gameObject.Live) Enable(b);
        }

        internal static void Enable(MonoBehaviour b)
        {
            b.enableCalled = true;
            Call(b, "OnEnable");
        }

        internal static void Disable(MonoBehaviour b)
        {
            // Runs on enabled = false too, so coroutines stop here when a behaviour is disabled,
            // unlike Unity, which stops them only when the GameObject goes inactive or is
            // destroyed.
            coroutines.RemoveAll(c => c.owner == b);
            if (!b.enableCalled) return;
            b.enableCalled = false;
            Call(b, "OnDisable");
        }

        internal static void DestroyLater(Object o)
        {
            if (!ReferenceEquals(o, null)) pendingDestroy.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var b in LiveBehaviours(go).ToList()) Disable(b);
                foreach (var t in go.transform.children.ToList()) DestroyNow(t.gameObject);
                go.transform.parent?.children.Remove(go.transform);
                sceneObjects.Remove(go);
                foreach (var c in go.components) c.destroyed = true;
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb && c.gameObject.Live) Disable(mb);
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        /// <summary>Copies a hierarchy with its components; references inside it point at the copies.</summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var wasLoading = loading;
            loading = true;
            GameObject copy;
            try
            {
                copy = CloneTree(original, parent, map);
                copy.name = original.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Value is Component c) Remap(c, map);
            }
            finally { loading = wasLoading; }
            if (!loading && copy.Live)
                foreach (var mb in copy.GetComponentsInChildren<MonoBehaviour>()) Wake(mb);
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.tag = original.tag;
            map[original] = copy;
            map[original.transform] = copy.transform;
            var ot = original.transform;
            copy.transform.localPosition = ot.localPosition;
            copy.transform.localRotation = ot.localRotation;
            copy.transform.localScale = ot.localScale;
            if (ot is RectTransform ort) ((RectTransform)copy.transform).sizeDelta = ort.sizeDelta;
            if (parent != null) copy.transform.SetParent(parent, false);
            if (!original.activeSelf) copy.SetActive(false);
            foreach (var c in original.components.Skip(1))
            {
                var cc = (Component)c.CloneShallow();
                cc.gameObject = copy;
                if (cc is Behaviour b) b.awakened = b.enableCalled = b.started = false;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in ot.children) CloneTree(child.gameObject, copy.transform, map);
            return copy;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(c);
                    if (v is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(c, mapped);
                    else if (v is Events.UnityEventBase e) f.SetValue(c, e.CloneFor(map));
                }
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name);
            return methods[(type, name)] = m;
        }

        /// <summary>Calls a message method; an exception is logged and the frame goes on, as in Unity.</summary>
        internal static void Call(Component c, string name, params object[] args)
        {
            var m = FindMethod(c.GetType(), name);
            if (m == null) return;
            try
            {
                m.Invoke(c, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }
}
