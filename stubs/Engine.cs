// Stand-in for the Unity engine's core (UnityEngine): objects and their hierarchy, components, the
// frame loop, coroutines, maths, input and a ground-plane raycast. No renderer: it draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] private string _name = "";
        // assets (fonts, materials, sprites) that Resources can find
        internal static readonly List<Object> Assets = new List<Object>();

        public virtual string name { get => _name; set => _name = value; }
        public override string ToString() => name;

        private static bool Dead(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => ReferenceEquals(this, o) || (o == null && Dead(this));
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var go = Clone(original);
            go.name += "(Clone)";
            go.transform.SetPositionAndRotation(position, rotation);
            go.Wake();
            return go;
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var go = Clone(original);
            go.name += "(Clone)";
            go.transform.SetParent(parent, false);
            go.Wake();
            return go;
        }

        // destroyed at the end of the frame, as Unity does
        public static void Destroy(Object o) { if (o) Engine.Doomed.Add(o); }
        public static void DestroyImmediate(Object o) { if (o) o.Kill(); }
        internal virtual void Kill() { _destroyed = true; }

        // copies a hierarchy with its components; references inside it point at the copies, assets stay shared
        private static GameObject Clone(GameObject src)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var copy = CloneTree(src, map, pairs);
            foreach (var (from, to) in pairs)
            {
                for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    // Copies every instance field not marked NonSerialized, private ones included,
                    // whereas Unity's Instantiate carries over only public and [SerializeField]
                    // fields and leaves other private fields as a fresh instance has them.
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var v = f.GetValue(from);
                        if (!f.IsNotSerialized && Serialized(v)) f.SetValue(to, Copy(v, map));
                    }
                }
            }
            return copy;
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, src.transform.GetType()) { _active = src._active };
            map[src] = go;
            map[src.transform] = go.transform;
            pairs.Add((src.transform, go.transform));
            foreach (var c in src._components.Where(c => !(c is Transform)))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in src.transform._children.ToArray())
            {
                // attached without waking: Awake waits until the fields are copied
                var t = CloneTree(child.gameObject, map, pairs).transform;
                t._parent = go.transform;
                go.transform._children.Add(t);
            }
            return go;
        }

        // what Unity's serialisation carries over; any other field keeps the copy's own fresh value
        private static bool Serialized(object v) => v == null || v is Object || v is string || v is IList || v.GetType().IsValueType ||
            (v.GetType().IsSerializable && v.GetType().Assembly != typeof(object).Assembly);

        private static object Copy(object v, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsArray)
            {
                var a = (Array)v;
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (var i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map), i);
                return r;
            }
            if (v is IList list && t.IsGenericType)
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var x in list) r.Add(Copy(x, map));
                return r;
            }
            if (t.IsValueType || !t.IsSerializable || t.Assembly == typeof(object).Assembly || v is Delegate) return v;
            var c = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
            for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
            {
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(c, f.IsNotSerialized ? f.GetValue(v) : Copy(f.GetValue(v), map));
                }
            }
            return c;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> _components = new List<Component>();
        [NonSerialized] internal bool _active = true;
        // kept when a world is left, as DontDestroyOnLoad does
        [NonSerialized] internal bool _keep;

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.Objects.Add(this);
            var tt = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            Attach((Component)Activator.CreateInstance(tt, true));
            foreach (var t in components.Where(t => t != tt)) AddComponent(t);
        }

        public Transform transform => (Transform)_components[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only Awake is sent on activation; no OnEnable, OnDisable or Start is ever called in this
        /// stub, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            _active = value;
            if (value) Wake();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            Attach(c);
            Wake();
            return c;
        }

        internal void Attach(Component c)
        {
            c._go = this;
            _components.Add(c);
            if (c is MonoBehaviour b) Engine.Behaviours.Add(b);
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t._parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(_components.OfType<T>());
            foreach (var child in transform._children) child.gameObject.Collect(found, includeInactive);
        }

        // Awake runs once, when the object is first active in the scene
        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (var b in _components.OfType<MonoBehaviour>().Where(b => !b._awake).ToArray())
            {
                b._awake = true;
                Engine.Call(b, "Awake");
            }
            foreach (var child in transform._children.ToArray()) child.gameObject.Wake();
        }

        internal override void Kill()
        {
            if (_destroyed) return;
            foreach (var child in transform._children.ToArray()) child.gameObject.Kill();
            foreach (var c in _components.ToArray()) c.Kill();
            transform._parent?._children.Remove(transform);
            Engine.Objects.Remove(this);
            base.Kill();
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _go;
        public GameObject gameObject => _go;
        public Transform transform => _go.transform;
        public override string name { get => _go.name; set => _go.name = value; }
        public T GetComponent<T>() => _go.GetComponent<T>();

        internal override void Kill()
        {
            if (_destroyed) return;
            base.Kill();
            if (!(this is Transform)) _go._components.Remove(this);
            if (this is MonoBehaviour b)
            {
                Engine.Behaviours.Remove(b);
                if (b._awake) Engine.Call(b, "OnDestroy");
            }
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: changing it sends no OnEnable or OnDisable, unlike Unity's enabled
        /// property; here it only decides whether Update runs.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _awake;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { Owner = this, Routine = routine };
            if (c.Step()) Engine.Routines.Add(c);
            return c;
        }
    }

    public class YieldInstruction { }

    // the stand-in has no time scale, so real time runs as game time does
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSecondsRealtime(float seconds) { Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal float WakeAt;
        internal int Frame;

        // runs to the next yield; false once the routine is over
        internal bool Step()
        {
            if (!Routine.MoveNext()) return false;
            // Only WaitForSecondsRealtime delays by time; any other yielded value, another
            // Coroutine included, resumes on the next frame, whereas Unity waits for a yielded
            // coroutine to finish.
            WakeAt = Routine.Current is WaitForSecondsRealtime r ? Time.time + r.Seconds : 0f;
            Frame = Time.frameCount;
            return true;
        }
    }

    // the frame loop's lists; StandIn.Host drives it
    internal static class Engine
    {
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();
        internal static readonly List<Object> Doomed = new List<Object>();
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(MonoBehaviour b, string method)
        {
            var key = (b.GetType(), method);
            if (!Methods.TryGetValue(key, out var m))
            {
                for (var t = key.Item1; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Methods[key] = m;
            }
            try { m?.Invoke(b, null); }
            catch (TargetInvocationException e) { StandIn.Host.Print($"[Error] {b.GetType().Name}.{method}: {e.InnerException}"); }
        }

        internal static void Frame()
        {
            Time.frameCount++;
            if (EventSystems.EventSystem.current) EventSystems.EventSystem.current.Process();
            foreach (var b in Behaviours.ToArray())
            {
                // Only Update is called each frame; LateUpdate and FixedUpdate never run here,
                // unlike Unity.
                if (b && b._awake && b.enabled && b.gameObject.activeInHierarchy) Call(b, "Update");
            }
            foreach (var c in Routines.ToArray())
            {
                if (!c.Owner || !c.Owner.gameObject.activeInHierarchy) Routines.Remove(c);
                else if (Time.frameCount > c.Frame && Time.time >= c.WakeAt && !c.Step()) Routines.Remove(c);
            }
            while (Doomed.Count > 0)
            {
                var doomed = Doomed.ToArray();
                Doomed.Clear();
                foreach (var o in doomed) o.Kill();
            }
            // Each frame advances time by the fixed 0.05 s step whatever real time has passed, so
            // 20 frames make one second; Unity measures each frame's real duration.
            Time.time += Time.Step;
            Time.unscaledTime += Time.Step;
            Input.Clear();
        }
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;

        public Transform parent => _parent;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public Transform Find(string n) => _children.FirstOrDefault(c => c.name == n);
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t._parent) if (t == p) return true; return false; }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var (pos, rot) = (position, rotation);
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            if (worldPositionStays) SetPositionAndRotation(pos, rot);
            gameObject.Wake();
        }

        public void SetAsLastSibling()
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Add(this);
        }

        public Vector3 position
        {
            // This Transform has no scale, so positions combine only the parent's position and
            // rotation, unlike Unity where localScale also applies.
            get => _parent == null ? _localPosition : _parent.position + _parent.rotation * _localPosition;
            set => _localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 eulerAngles => rotation.eulerAngles;

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        // where it lies on the 1920 x 1080 screen, origin bottom-left, by Unity's anchor rules
        internal Rect ScreenRect()
        {
            var p = _parent is RectTransform pr ? pr.ScreenRect() : new Rect(0f, 0f, 1920f, 1080f);
            float ax0 = p.x + anchorMin.x * p.width, ax1 = p.x + anchorMax.x * p.width;
            float ay0 = p.y + anchorMin.y * p.height, ay1 = p.y + anchorMax.y * p.height;
            float w = ax1 - ax0 + sizeDelta.x, h = ay1 - ay0 + sizeDelta.y;
            float px = ax0 + (ax1 - ax0) * pivot.x + anchoredPosition.x, py = ay0 + (ay1 - ay0) * pivot.y + anchoredPosition.y;
            return new Rect(px - w * pivot.x, py - h * pivot.y, w, h);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        /// <summary>
        /// All four edges count as inside here; Unity's Rect.Contains leaves out the right and top
        /// edges.
        /// </summary>
        public bool Contains(Vector2 p) => p.x >= x && p.x <= x + width && p.y >= y && p.y <= y + height;
        public override string ToString() => $"({x:0},{y:0} {width:0}x{height:0})";
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
    }

    public class Collider : Component { }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
    }

    public class Animator : Behaviour { }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        internal Material(string name, Color? color)
        {
            this.name = name;
            if (color != null) _colors["_Color"] = color.Value;
            Assets.Add(this);
        }

        public Material(Material source) : this(source.name, null)
        {
            foreach (var kv in source._colors) _colors[kv.Key] = kv.Value;
        }

        public bool HasProperty(string property) => _colors.ContainsKey(property);

        public Color color
        {
            get => _colors.TryGetValue("_Color", out var c) ? c : Color.white;
            set => _colors["_Color"] = value;
        }
    }

    // a blank placeholder: there is no art
    public sealed class Sprite : Object
    {
        internal Sprite(string name)
        {
            this.name = name;
            Assets.Add(this);
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Finds only objects registered in Assets, such as the materials and sprites made here,
        /// while Unity's call also returns scene objects and every other loaded object of the type.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Assets.OfType<T>().Where(a => a).ToArray();
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        public override string ToString() => $"RGBA({r:0.###}, {g:0.###}, {b:0.###}, {a:0.###})";
    }

    public static class ColorUtility
    {
        /// <summary>
        /// Accepts only "#RRGGBB" and "#RRGGBBAA"; Unity also takes the short "#RGB" and "#RGBA"
        /// forms and colour names such as "red". Six digits get FF appended as alpha, so "#102030"
        /// reads as 0x102030FF, alpha 1.
        /// </summary>
        public static bool TryParseHtmlString(string html, out Color color)
        {
            color = default;
            if (html == null || !html.StartsWith("#") || (html.Length != 7 && html.Length != 9)) return false;
            if (!uint.TryParse(html.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out var v)) return false;
            if (html.Length == 7) v = (v << 8) | 0xFF;
            color = new Color((v >> 24) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 normal) => v - normal * (Dot(v, normal) / Dot(normal, normal));
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
        public static Vector3 operator /(Vector3 a, float k) => new Vector3(a.x / k, a.y / k, a.z / k);
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        private static Quaternion Axis(Vector3 axis, float degrees)
        {
            var half = degrees * Mathf.Deg2Rad / 2f;
            var s = (float)Math.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        // Unity's order: z, then x, then y
        public static Quaternion Euler(float x, float y, float z) =>
            Axis(Vector3.up, y) * Axis(new Vector3(1f, 0f, 0f), x) * Axis(Vector3.forward, z);

        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = forward.normalized;
            var yaw = (float)Math.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            var pitch = -(float)Math.Asin(Math.Max(-1f, Math.Min(1f, f.y))) * Mathf.Rad2Deg;
            return Euler(pitch, yaw, 0f);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public Vector3 eulerAngles
        {
            get
            {
                var f = this * Vector3.forward;
                var up = this * Vector3.up;
                var right = this * new Vector3(1f, 0f, 0f);
                var pitch = -(float)Math.Asin(Math.Max(-1f, Math.Min(1f, f.y)));
                float yaw, roll;
                if (Math.Abs(f.y) < 0.9999f)
                {
                    yaw = (float)Math.Atan2(f.x, f.z);
                    roll = (float)Math.Atan2(right.y, up.y);
                }
                else
                {
                    yaw = (float)Math.Atan2(-right.z, right.x);
                    roll = 0f;
                }
                float Deg(float r) => ((r * Mathf.Rad2Deg) % 360f + 360f) % 360f;
                return new Vector3(Deg(pitch), Deg(yaw), Deg(roll));
            }
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public const float Rad2Deg = (float)(180.0 / Math.PI);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp01(float f) => Math.Max(0f, Math.Min(1f, f));
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public static class Random
    {
        /// <summary>
        /// The fixed seed 1 makes every run draw the same sequence; Unity seeds its generator
        /// differently at each start.
        /// </summary>
        internal static System.Random Source = new System.Random(1);
        public static float Range(float min, float max) => min + (float)Source.NextDouble() * (max - min);

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.magnitude <= 1f) return v;
                }
            }
        }
    }

    public static class LayerMask
    {
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "effect", "character",
            "piece", "terrain", "item", "ghost", "character_trigger", "static_solid", "piece_nonsolid", "character_ghost", "hitbox",
            "skybox", "Default_small", "WaterVolume", "weapon", "blocker", "pathblocker", "viewblock", "character_net", "character_noenv", "vehicle" };

        public static int NameToLayer(string n) => Array.IndexOf(Names, n);
        public static int GetMask(params string[] names) => names.Select(NameToLayer).Where(i => i >= 0).Aggregate(0, (m, i) => m | (1 << i));
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
    }

    // the world has one collider: the terrain, the ground plane y = 0
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            var d = direction.normalized;
            if ((layerMask & (1 << LayerMask.NameToLayer("terrain"))) == 0 || d.y >= 0f || origin.y < 0f) return false;
            var t = origin.y / -d.y;
            if (t > maxDistance) return false;
            hit.point = origin + d * t;
            hit.point.y = 0f;
            hit.distance = t;
            return true;
        }
    }

    public static class Time
    {
        internal const float Step = 0.05f;
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float time { get; internal set; }
    }

    // fed by the host for one frame at a time
    public static class Input
    {
        internal static readonly HashSet<KeyCode> Keys = new HashSet<KeyCode>();
        internal static readonly HashSet<int> Buttons = new HashSet<int>();
        internal static float Scroll;
        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKeyDown(KeyCode key) => Keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => Buttons.Contains(button);
        /// <summary>
        /// Every axis but the scroll wheel reads 0 here; Unity reads the input manager's axes and
        /// throws on a name it does not define.
        /// </summary>
        public static float GetAxis(string axis) => axis == "Mouse ScrollWheel" ? Scroll : 0f;

        internal static void Clear()
        {
            Keys.Clear();
            Buttons.Clear();
            Scroll = 0f;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Mouse0 = 323, Mouse1, Mouse2,
    }
}
