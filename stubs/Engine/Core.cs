// Stand-in for the Unity engine (UnityEngine): objects, GameObjects, components, transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        int id = Interlocked.Increment(ref lastId);
        string objName = "";
        internal bool destroyed;

        public virtual string name { get { return objName; } set { objName = value; } }
        public int GetInstanceID() { return id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return id; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }

        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, null)) return !Alive(b);
            if (ReferenceEquals(b, null)) return !Alive(a);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj, float t = 0f) { EngineHost.QueueDestroy(obj, t); }
        /// <summary>
        /// allowDestroyingAssets is ignored, so bundle assets are destroyed like any other object;
        /// Unity refuses to destroy an asset unless that flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { EngineHost.DestroyNow(obj); }
        /// <summary>
        /// Does nothing here; in Unity it keeps the target across scene loads instead of letting a
        /// new scene destroy it.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
        public static Object Instantiate(Object original) { return Cloner.Clone(original, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent); }

        internal Object ShallowCopy()
        {
            var o = (Object)MemberwiseClone();
            o.id = Interlocked.Increment(ref lastId);
            o.destroyed = false;
            return o;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true, inScene;

        /// <summary>
        /// Any string is accepted as a tag here; Unity reports an error when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here; Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        internal Transform tr;
        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool scene)
        {
            this.name = name;
            // Every GameObject gets a RectTransform here, unlike Unity, where only UI objects have
            // one and others carry a plain Transform.
            tr = new RectTransform();
            tr.go = this;
            components.Add(tr);
            if (scene) EngineHost.Register(this);
        }

        public bool activeSelf { get { return selfActive; } }
        public bool activeInHierarchy
        {
            get { var p = transform.parentT; return selfActive && (p == null || p.go.activeInHierarchy); }
        }
        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            EngineHost.RefreshTree(this);
        }
        /// <summary>
        /// A tag that is not defined just compares unequal here; Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in rc.types)
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            EngineHost.Refresh(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return Array.Find(GetComponentsInChildren<Component>(includeInactive), type.IsInstanceOfType);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            foreach (var c in g.components) if (c is T t) list.Add(t);
            foreach (var child in g.transform.children.ToArray()) Collect(child.go, includeInactive, list);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parentT)
            {
                var c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy) return;
            bool found = false;
            foreach (var c in components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                var m = EngineHost.FindMethod(mb.GetType(), methodName, 1) ?? EngineHost.FindMethod(mb.GetType(), methodName, 0);
                if (m == null) continue;
                found = true;
                EngineHost.Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var g in EngineHost.Objects())
            {
                if (!g.activeInHierarchy) continue;
                var t = g.transform;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t.go.name == parts[i]) { t = t.parentT; i--; }
                if (i < 0 && (!rooted || t == null)) return g;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag)
        {
            foreach (var g in EngineHost.Objects()) if (g.activeInHierarchy && g.tag == tag) return g;
            return null;
        }
        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go != null ? go.transform : null; } }
        public override string name
        {
            get { return go != null ? go.name : base.name; }
            set { if (go != null) go.name = value; else base.name = value; }
        }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public bool CompareTag(string t) { return go.tag == t; }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public void SendMessage(string methodName, object value = null) { go.SendMessage(methodName, value); }

        // Called when the object's place in the live scene may have changed.
        internal virtual void OnActiveChanged(bool active) { }
        // Fixes engine bookkeeping of a copy made by Instantiate.
        internal virtual void ResetCopy(GameObject owner) { go = owner; }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get { return isEnabled; }
            set { if (isEnabled == value) return; isEnabled = value; EngineHost.Refresh(this); }
        }
        public virtual bool isActiveAndEnabled { get { return isEnabled && go != null && go.inScene && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, live;

        public override bool isActiveAndEnabled { get { return live; } }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (go == null || !go.inScene || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineHost.StartRoutine(this, routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopCoroutine(IEnumerator routine) { EngineHost.StopRoutines(this, routine); }
        public void StopAllCoroutines() { EngineHost.StopRoutines(this, null); }
        public static void print(object message) { Debug.Log(message); }

        internal override void ResetCopy(GameObject owner)
        {
            base.ResetCopy(owner);
            awoken = started = live = false;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            for (var t = p; t != null; t = t.parentT)
                if (t == this) { Debug.LogError("Cannot parent " + name + " under itself or its child."); return; }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            EngineHost.RefreshTree(go);
        }
        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.go.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Vector3 lossyScale { get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); } }
        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.rotation * Vector3.Scale(parentT.lossyScale, localPosition) + parentT.position; }
            set
            {
                if (parentT == null) { localPosition = value; return; }
                var v = Quaternion.Inverse(parentT.rotation) * (value - parentT.position);
                var s = parentT.lossyScale;
                localPosition = new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
            }
        }
        public Quaternion rotation
        {
            get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
            set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        internal override void ResetCopy(GameObject owner)
        {
            base.ResetCopy(owner);
            parentT = null;
            children = new List<Transform>();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition { get; set; }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type[] types;
        public RequireComponent(Type t) { types = new[] { t }; }
        public RequireComponent(Type t, Type t2) { types = new[] { t, t2 }; }
        public RequireComponent(Type t, Type t2, Type t3) { types = new[] { t, t2, t3 }; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// The header, tooltip and range arguments are dropped here; Unity's attributes keep them in
    /// public fields (header, tooltip, min and max).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    // Instantiate: copies a GameObject tree, re-pointing references that pointed inside the original.
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component comp)
            {
                var copy = CloneTree(comp.go, parent);
                return copy.components[comp.go.components.IndexOf(comp)];
            }
            if (original is GameObject g) return CloneTree(g, parent);
            var o = original.ShallowCopy();
            o.name = original.name + "(Clone)";
            return o;
        }

        static GameObject CloneTree(GameObject src, Transform parent)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var created = new List<GameObject>();
            var root = Copy(src, null, map, created);
            root.name = src.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Value is Component c) RemapFields(c, map);
            foreach (var g in created) { g.inScene = true; EngineHost.Register(g); }
            if (parent != null) root.transform.SetParent(parent, false);
            else EngineHost.RefreshTree(root);
            return root;
        }

        static GameObject Copy(GameObject src, Transform parentCopy, Dictionary<Object, Object> map, List<GameObject> created)
        {
            var dst = new GameObject(src.name, false) { tag = src.tag, layer = src.layer };
            dst.selfActive = src.selfActive;
            created.Add(dst);
            map[src] = dst;
            dst.components.Clear();
            foreach (var c in src.components)
            {
                // The copy takes every instance field, private and non-serialized ones included,
                // unlike Unity's Instantiate, which copies only serialized fields and leaves the
                // others at their defaults.
                var cc = (Component)c.ShallowCopy();
                cc.ResetCopy(dst);
                dst.components.Add(cc);
                map[c] = cc;
            }
            var t = dst.tr = (Transform)dst.components[0];
            if (parentCopy != null) { t.parentT = parentCopy; parentCopy.children.Add(t); }
            foreach (var child in src.transform.children) Copy(child.go, t, map, created);
            return dst;
        }

        static void RemapFields(Component c, Dictionary<Object, Object> map)
        {
            for (var t = c.GetType(); t != null && !IsCore(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var v = f.GetValue(c);
                    var n = Remap(v, map);
                    if (!ReferenceEquals(v, n)) f.SetValue(c, n);
                }
        }
        static bool IsCore(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || typeof(Transform).IsAssignableFrom(t);
        }

        static bool IsGeneric(object v, Type def) { return v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == def; }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var r) ? r : o;
                // Each UnityEvent field of a copy gets a new, empty event, so listeners set on the
                // original are lost; Unity's Instantiate keeps the persistent listeners it
                // serializes.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType(), true);
                case Array a:
                    var arr = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                    return arr;
                case IList l when IsGeneric(v, typeof(List<>)):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(Remap(x, map));
                    return nl;
                case IDictionary d when IsGeneric(v, typeof(Dictionary<,>)):
                    var nd = (IDictionary)Activator.CreateInstance(v.GetType());
                    foreach (DictionaryEntry e in d) nd[e.Key] = Remap(e.Value, map);
                    return nd;
                default: return v;
            }
        }
    }
}
