// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject, Transform, RectTransform): only the members that the game's
// scripts and the host (example/) call. The lifecycle runs as Unity runs it; see Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj, float t = 0f) => Engine.destroys.Add((obj, Time.time + t));

        public static GameObject Instantiate(GameObject original, Transform parent = null) =>
            Instantiate(original, original.transform.position, original.transform.rotation, parent);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            var copy = GameObject.Clone(original, parent, original.name + "(Clone)", position, rotation);
            foreach (var c in copy.GetComponentsInChildren<Component>(true)) c.Refresh();
            return copy;
        }

        /// <summary>The components of type T on active objects of the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        /// <summary>False for a prefab asset: it never wakes, updates or is found.</summary>
        internal bool inScene = true;

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy =>
            !destroyed && inScene && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Of the component types, only RectTransform is taken: it replaces the Transform.</summary>
        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            Add(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Engine.objects.Add(this);
        }

        void Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is Transform t) transform = t;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            Add(c);
            c.Refresh();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy) found.AddRange(components.OfType<T>());
            foreach (var child in transform.children.ToArray())
                found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            foreach (var c in GetComponentsInChildren<Component>(true)) c.Refresh();
            if (!value) Engine.StopOrphanedCoroutines();
        }

        /// <summary>
        /// Only an exact whole name matches here. Unity's GameObject.Find also accepts a path with
        /// slashes.
        /// </summary>
        public static GameObject Find(string name) =>
            Engine.objects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);

        /// <summary>Copies the object with its children and components (field values copied) into the scene.</summary>
        internal static GameObject Clone(GameObject original, Transform parent, string name, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(name) { activeSelf = original.activeSelf };
            copy.components.Clear();
            foreach (var c in original.components) copy.Add(c.Copy());
            copy.transform.SetParent(parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var child in original.transform.children)
                Clone(child.gameObject, copy.transform, child.gameObject.name, child.position, child.rotation);
            return copy;
        }

        internal void DestroyNow()
        {
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in components.ToArray()) c.DestroyNow();
            destroyed = true;
            transform.SetParent(null);
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal virtual void Refresh() { }

        internal virtual Component Copy()
        {
            // MemberwiseClone copies fields shallowly, so a field that points into the copied
            // hierarchy still points at the original. Unity's Instantiate instead redirects such
            // references to the copies.
            var copy = (Component)MemberwiseClone();
            copy.destroyed = false;
            return copy;
        }

        internal virtual void DestroyNow()
        {
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        bool isEnabled = true;
        internal bool awoken, live, started;

        public bool enabled
        {
            get => isEnabled;
            set { isEnabled = value; Refresh(); }
        }

        /// <summary>Awake once the object is first active, then OnEnable / OnDisable as it turns on and off.</summary>
        internal override void Refresh()
        {
            if (Engine.loading || destroyed) return;
            if (gameObject.activeInHierarchy && !awoken)
            {
                awoken = true;
                Call("Awake");
            }
            bool on = awoken && isEnabled && gameObject.activeInHierarchy && !destroyed;
            if (on == live) return;
            live = on;
            Call(on ? "OnEnable" : "OnDisable");
        }

        /// <summary>Calls a lifecycle method, private ones too, found by name as Unity finds them.</summary>
        internal void Call(string method)
        {
            var key = (GetType(), method);
            if (!methods.TryGetValue(key, out var m))
                methods[key] = m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            m?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal override Component Copy()
        {
            var copy = (Behaviour)base.Copy();
            copy.awoken = copy.live = copy.started = false;
            return copy;
        }

        internal override void DestroyNow()
        {
            if (live)
            {
                live = false;
                Call("OnDisable");
            }
            base.DestroyNow();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => Engine.coroutines.Remove(routine);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only calls new: no Awake or OnEnable runs. Unity calls both on a new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        /// <summary>
        /// Each transform stores its own position, so moving a parent leaves its children in place.
        /// In Unity, a child's world position follows its parent.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }

        public void SetAsLastSibling()
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Add(this);
        }

        internal override Component Copy()
        {
            var copy = (Transform)base.Copy();
            copy.children = new List<Transform>();
            copy.parent = null;
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition, anchorMin, anchorMax;
    }
}
