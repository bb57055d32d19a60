// Stand-in for the Unity engine (UnityEngine): a plain object, component and transform model,
// vector maths, a frame pump for the host, and box physics over the loaded scene. Not Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The copy keeps the original's name, without the "(Clone)" suffix that Unity adds to
    /// instantiated objects.
    /// </summary>
    public class Object
    {
        private static int s_nextId;
        private int _id = ++s_nextId;
        internal bool m_destroyed;

        private string _name = "";

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public int GetInstanceID() => _id;

        internal void NewId() => _id = ++s_nextId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.m_destroyed, bNull = b is null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        public override bool Equals(object other) => other is Object o && this == o;

        public override int GetHashCode() => _id;

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = original.Copy();
            copy.transform.SetParent(parent, false);
            return copy;
        }

        public static void Destroy(Object obj)
        {
            // Destruction and the OnDestroy call happen at once here, whereas Unity waits until
            // the end of the current frame.
            if (obj is GameObject go) go.DestroyAll();
            else if (obj is Component c && !c.m_destroyed) c.DestroyOne();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = [];
        internal readonly List<Component> m_components = [];
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            s_all.Add(this);
            Type transformType = components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
            AddComponent(transformType);
            foreach (Type type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public Transform transform => (Transform)m_components[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes, and no OnEnable or OnDisable runs, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            // Awake runs at once even when the object is inactive, and no OnEnable or Start
            // follows. Unity instead waits for the object to become active.
            Component.Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.GetComponentsInChildren<T>(includeInactive);

        internal GameObject Copy()
        {
            var copy = new GameObject(name) { _active = _active };
            copy.m_components.Clear();
            foreach (Component c in m_components) copy.m_components.Add(c.CloneFor(copy));
            foreach (Transform child in transform.m_children.ToArray()) child.gameObject.Copy().transform.SetParent(copy.transform, false);
            return copy;
        }

        internal void DestroyAll()
        {
            if (m_destroyed) return;
            m_destroyed = true;
            s_all.Remove(this);
            Transform t = transform;
            foreach (Component c in m_components.ToArray()) if (!c.m_destroyed) c.DestroyOne();
            foreach (Transform child in t.m_children.ToArray()) child.gameObject.DestroyAll();
            t.parent?.m_children.Remove(t);
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;

        public override string name
        {
            get => m_gameObject.name;
            set => m_gameObject.name = value;
        }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeSelf) return;
            found.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.m_children) Collect(child, includeInactive, found);
        }

        internal virtual Component CloneFor(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.m_gameObject = owner;
            copy.NewId();
            return copy;
        }

        internal void DestroyOne()
        {
            m_destroyed = true;
            m_gameObject.m_components.Remove(this);
            Call(this, "OnDestroy");
        }

        internal static void Call(Component c, string method)
        {
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(c, null);
                    return;
                }
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>The host's frame pump: time moves on, then every live behaviour gets its LateUpdate.</summary>
    public static class PlayerLoop
    {
        public static void RunFrame(float seconds)
        {
            Time.time += seconds;
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components.ToArray())
                    if (c is Behaviour { enabled: true } b && !b.m_destroyed) Component.Call(b, "LateUpdate");
            }
        }

        /// <summary>Destroys every object, for a new scene. Time goes on.</summary>
        public static void Clear()
        {
            foreach (GameObject go in GameObject.s_all.ToArray()) Object.Destroy(go);
        }
    }

    public class Transform : Component
    {
        internal List<Transform> m_children = [];
        private Transform _parent;
        public Vector3 localPosition;
        /// <summary>
        /// Forward is a plain field that is never derived from a rotation, whereas Unity computes
        /// it from the transform's rotation.
        /// </summary>
        public Vector3 forward = Vector3.forward;

        public Transform parent => _parent;

        public int childCount => m_children.Count;

        public Vector3 position
        {
            // World position is only the sum of local offsets up the parent chain. Unity also
            // applies each parent's rotation and scale.
            get => _parent != null ? _parent.position + localPosition : localPosition;
            set => localPosition = _parent != null ? value - _parent.position : value;
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 world = position;
            _parent?.m_children.Remove(this);
            _parent = p;
            p?.m_children.Add(this);
            if (worldPositionStays) position = world;
        }

        public Transform GetChild(int index) => m_children[index];
        public int GetSiblingIndex() => _parent?.m_children.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent.m_children.Remove(this);
            _parent.m_children.Insert(Math.Min(index, _parent.m_children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal override Component CloneFor(GameObject owner)
        {
            var copy = (Transform)base.CloneFor(owner);
            copy.m_children = [];
            copy._parent = null;
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new(0.5f, 0.5f);
        public Vector2 anchorMax = new(0.5f, 0.5f);
        public Vector2 pivot = new(0.5f, 0.5f);
        public Vector2 sizeDelta;

        public Vector2 anchoredPosition
        {
            // This maps straight onto localPosition whatever the anchors and pivot are, whereas
            // Unity measures it from the anchor reference point.
            get => localPosition;
            set => localPosition = value;
        }

        public Rect rect
        {
            get
            {
                Vector2 parentSize = parent is RectTransform p ? p.rect.size : Vector2.zero;
                Vector2 span = anchorMax - anchorMin;
                var size = new Vector2(span.x * parentSize.x + sizeDelta.x, span.y * parentSize.y + sizeDelta.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            Vector3 p = position;
            corners[0] = p + new Vector3(r.xMin, r.yMin);
            corners[1] = p + new Vector3(r.xMin, r.yMax);
            corners[2] = p + new Vector3(r.xMax, r.yMax);
            corners[3] = p + new Vector3(r.xMax, r.yMin);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new(0f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);

        /// <summary>Counter-clockwise positive, in degrees.</summary>
        public static float SignedAngle(Vector2 from, Vector2 to) =>
            (float)(Math.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y) * 180.0 / Math.PI);

        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 up => new(0f, 1f, 0f);
        public static Vector3 down => new(0f, -1f, 0f);
        public static Vector3 forward => new(0f, 0f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator /(Vector3 a, float f) => new(a.x / f, a.y / f, a.z / f);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 size => new(width, height);
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
        /// <summary>
        /// The tolerance here is a fixed absolute 1e-5, where Unity's tolerance grows with the size
        /// of the operands.
        /// </summary>
        public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-5f;
    }

    public static class Random
    {
        private static readonly System.Random s_random = new();

        public static int Range(int min, int max) => s_random.Next(min, max);
    }

    public static class Time
    {
        public static float time;
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, writable values, while Unity's are read-only and come from the actual
        /// display.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public class Camera : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    root = t.gameObject.GetComponent<Canvas>() ?? root;
                return root;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Space, Return, Escape, Tab, Backspace, Home, End, PageUp, PageDown,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    /// <summary>An axis-aligned box of the scene: a wall, or a roof.</summary>
    public sealed class Box
    {
        public Vector3 min, max;

        public bool Covers(Vector3 p) => p.x >= min.x && p.x <= max.x && p.z >= min.z && p.z <= max.z && p.y >= min.y && p.y <= max.y;
    }

    /// <summary>The scene's walls are boxes and the terrain is the plane y = 0; layer masks aren't told apart.</summary>
    public static class Physics
    {
        public static readonly List<Box> Walls = [];

        /// <summary>
        /// Direction and layerMask are ignored. The ray always goes straight down to the highest
        /// wall top under the origin, or to y = 0, unlike Unity's ray along the given direction.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            float top = 0f;
            foreach (Box w in Walls)
                if (origin.x >= w.min.x && origin.x <= w.max.x && origin.z >= w.min.z && origin.z <= w.max.z && w.max.y <= origin.y)
                    top = Math.Max(top, w.max.y);
            hit = new RaycastHit { point = new Vector3(origin.x, top, origin.z) };
            return top <= origin.y && origin.y - top <= maxDistance;
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask)
        {
            var r = new Vector3(radius, radius, radius);
            Vector3 lo = new Vector3(Math.Min(start.x, end.x), Math.Min(start.y, end.y), Math.Min(start.z, end.z)) - r;
            Vector3 hi = new Vector3(Math.Max(start.x, end.x), Math.Max(start.y, end.y), Math.Max(start.z, end.z)) + r;
            return Walls.Any(w => lo.x < w.max.x && hi.x > w.min.x && lo.y < w.max.y && hi.y > w.min.y && lo.z < w.max.z && hi.z > w.min.z);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Walls.Any(w => Crosses(start, end, w));

        // The slab test: the part of the segment inside each axis's slab must overlap on all three.
        private static bool Crosses(Vector3 a, Vector3 b, Box w)
        {
            float enter = 0f, leave = 1f;
            float[] from = [a.x, a.y, a.z], delta = [b.x - a.x, b.y - a.y, b.z - a.z];
            float[] lo = [w.min.x, w.min.y, w.min.z], hi = [w.max.x, w.max.y, w.max.z];
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(delta[i]) < 1e-6f)
                {
                    if (from[i] < lo[i] || from[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - from[i]) / delta[i], t2 = (hi[i] - from[i]) / delta[i];
                enter = Math.Max(enter, Math.Min(t1, t2));
                leave = Math.Min(leave, Math.Max(t1, t2));
            }
            return enter <= leave;
        }
    }

    public static class LayerMask
    {
        /// <summary>
        /// For n names this gives the lowest n bits, whatever the names are, unlike Unity, which
        /// sets each named layer's own bit.
        /// </summary>
        public static int GetMask(params string[] layerNames) => (1 << layerNames.Length) - 1;
    }
}
