// Stand-in for UnityEngine.Object: Unity's null rules, Instantiate (deep copy with remapped references) and Destroy (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        /// <summary>
        /// The hash comes from the reference here, unlike Unity, which returns the object's
        /// instance ID.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Engine.QueueDestroy(obj, 0);
        public static void Destroy(Object obj, float t) => Engine.QueueDestroy(obj, t);

        public static T Instantiate<T>(T original) where T : Object => (T)Copy(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Copy(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Copy(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Copy(original, null, true, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Copy(original, parent, true, (position, rotation));

        static Object Copy(Object original, Transform parent, bool worldPositionStays, (Vector3, Quaternion)? placement)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var sources = new List<GameObject>();
            Collect(sourceRoot, sources);
            var remap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copies = new List<GameObject>();
            foreach (var src in sources)
            {
                var go = new GameObject(src.name, register: false);
                go.tagName = src.tagName; go.layer = src.layer; go.activeFlag = src.activeFlag;
                if (src.transform is RectTransform) go.SwapToRectTransform();
                remap[src] = go; remap[src.transform] = go.transform;
                copies.Add(go);
            }
            for (int i = 0; i < sources.Count; i++)
            {
                Transform s = sources[i].transform, t = copies[i].transform;
                if (i > 0) t.AttachTo((Transform)remap[s.parent]);
                s.CopyLocalTo(t);
                foreach (var c in sources[i].components)
                {
                    if (c is Transform || c.destroyed) continue;
                    var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                    copies[i].Attach(nc);
                    remap[c] = nc;
                }
            }
            foreach (var pair in new List<KeyValuePair<object, object>>(remap))
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, remap, 0);

            var root = copies[0];
            root.name = sourceRoot.name + "(Clone)";
            if (placement.HasValue)
            {
                if (parent != null) root.transform.SetParent(parent, false);
                root.transform.position = placement.Value.Item1;
                root.transform.rotation = placement.Value.Item2;
            }
            else if (parent != null) root.transform.SetParent(parent, worldPositionStays);
            else
            {
                root.transform.position = sourceRoot.transform.position;
                root.transform.rotation = sourceRoot.transform.rotation;
                root.transform.localScale = sourceRoot.transform.lossyScale;
            }
            foreach (var go in copies) Engine.Register(go);
            if (Engine.loaded && root.activeInHierarchy) Engine.Activate(root);
            return (Object)remap[original];
        }

        static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transform.children) Collect(child.gameObject, list);
        }

        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, List<FieldInfo>> copyable = new Dictionary<Type, List<FieldInfo>>();

        // Fields Unity would carry over: every field of the stand-ins' own types (their state is the serialized data),
        // the serialized fields of the project's types.
        static List<FieldInfo> CopyableFields(Type type)
        {
            if (copyable.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsInitOnly && t.Assembly != stubs) continue;
                    if (t.Assembly != stubs && !Engine.IsSerialized(f)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    list.Add(f);
                }
            copyable[type] = list;
            return list;
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> remap, int depth)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledFlag = b.enabledFlag;
            foreach (var f in CopyableFields(from.GetType()))
            {
                object v = f.GetValue(from);
                if (CloneValue(v, remap, depth, out object nv)) f.SetValue(to, nv);
            }
        }

        // false: keep what the copy's constructor put there
        static bool CloneValue(object v, Dictionary<object, object> remap, int depth, out object result)
        {
            result = v;
            if (v == null || v is string || v.GetType().IsValueType) return true;
            if (v is Object o) { if (remap.TryGetValue(o, out var m)) result = m; return true; }
            if (depth > 8) return false;
            if (v is Array arr)
            {
                var na = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) if (CloneValue(arr.GetValue(i), remap, depth + 1, out object e)) na.SetValue(e, i);
                result = na; return true;
            }
            var type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) { CloneValue(item, remap, depth + 1, out object e); nl.Add(e); }
                result = nl; return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var copy = Activator.CreateInstance(type, true);
                CopyFields(v, copy, remap, depth + 1);
                result = copy; return true;
            }
            return false;
        }
    }
}
