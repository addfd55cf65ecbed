// Stand-in for UnityEngine.GameObject: components, hierarchy activation, tags (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's GameObject: components sit in a list with the Transform first, activity is
    /// checked by walking up the parents, and AddComponent adds RequireComponent types before
    /// registering the new component with Engine.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformRef;
        internal bool activeFlag = true;
        internal string tagName = "Untagged";
        internal int order;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            Attach(new Transform());
            if (register) Engine.Register(this);
        }

        public Transform transform => transformRef;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here, while Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public string tag { get => tagName; set => tagName = value ?? "Untagged"; }
        /// <summary>
        /// A tag that is not defined just gives false here, while Unity reports an error.
        /// </summary>
        public bool CompareTag(string tag) => tagName == tag;

        public bool activeSelf => activeFlag;
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (var t = transformRef; t != null; t = t.parentRef)
                    if (!t.gameObject.activeFlag) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value || destroyed) return;
            bool wasActive = activeInHierarchy;
            if (!value && wasActive && Engine.loaded) Engine.Deactivate(this);
            activeFlag = value;
            if (value && activeInHierarchy && Engine.loaded) Engine.Activate(this);
        }

        internal void Attach(Component c)
        {
            c.gameObjectRef = this;
            if (c is Transform t) { transformRef = t; components.Insert(0, t); }
            else components.Add(c);
        }

        // Turns the plain Transform into a RectTransform in place (UI objects), keeping parent, children and local values.
        internal void SwapToRectTransform()
        {
            var old = transformRef;
            if (old is RectTransform) return;
            var rt = new RectTransform();
            old.CopyLocalTo(rt);
            var parent = old.parentRef;
            int index = parent != null ? parent.children.IndexOf(old) : -1;
            if (parent != null) parent.children[index] = rt;
            rt.parentRef = parent;
            foreach (var child in old.children) { child.parentRef = rt; rt.children.Add(child); }
            old.children.Clear();
            old.parentRef = null;
            components.Remove(old);
            old.destroyed = true;
            Attach(rt);
            Engine.ReplaceComponent(old, rt);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transformRef;
            if (type == typeof(RectTransform) || (type.Namespace ?? "").StartsWith("UnityEngine.UI")) SwapToRectTransform();
            if (type == typeof(RectTransform)) return transformRef;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.Register(c);
            if (Engine.loaded && activeInHierarchy) Engine.Awaken(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (!c.destroyed && c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Gather(this, includeInactive, list);
            return list.ToArray();
        }
        static void Gather<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components) if (!c.destroyed && c is T t) list.Add(t);
            foreach (var child in go.transformRef.children) Gather(child.gameObject, includeInactive, list);
        }
        /// <summary>
        /// Walks every parent whatever its active state, unlike Unity, whose GetComponentInParent
        /// skips inactive GameObjects by default.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transformRef; t != null; t = t.parentRef)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }
}
