// Stand-in for UnityEngine's Transform and RectTransform: hierarchy, local and world position, rotation, scale (engine not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal Transform() { }

        public Transform parent { get => parentRef; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this || IsAncestorOf(p)) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            AttachTo(p);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = parentRef != null ? parentRef.lossyScale : Vector3.one;
                localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (Engine.loaded && wasActive != gameObject.activeInHierarchy)
            {
                // parent changed the activation: the hierarchy wakes or sleeps as SetActive would have made it
                if (wasActive) { AttachTo(null); Engine.Deactivate(gameObject); AttachTo(p); }
                else Engine.Activate(gameObject);
            }
        }
        static float Div(float a, float b) => b == 0 ? a : a / b;
        bool IsAncestorOf(Transform t) { for (; t != null; t = t.parentRef) if (t == this) return true; return false; }

        internal void AttachTo(Transform p)
        {
            parentRef?.children.Remove(this);
            parentRef = p;
            p?.children.Add(this);
        }

        /// <summary>
        /// Not a Unity member: copies local position, rotation and scale, plus the rect fields when
        /// both are RectTransforms.
        /// </summary>
        internal void CopyLocalTo(Transform t)
        {
            t.localPos = localPos; t.localRot = localRot; t.localScl = localScl;
            if (this is RectTransform a && t is RectTransform b) { b.sizeDelta = a.sizeDelta; b.anchorMin = a.anchorMin; b.anchorMax = a.anchorMax; b.pivot = a.pivot; }
        }


        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentRef == null ? localPos : parentRef.TransformPoint(localPos);
            set => localPos = parentRef == null ? value : parentRef.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentRef == null ? localRot : parentRef.rotation * localRot;
            set => localRot = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentRef == null ? localScl : Vector3.Scale(parentRef.lossyScale, localScl);
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPos + localRot * Vector3.Scale(localScl, p);
            return parentRef == null ? local : parentRef.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentRef != null) p = parentRef.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRot) * (p - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        /// <summary>
        /// Unlike Unity, where anchoredPosition is the pivot's offset from the anchors' reference
        /// point, this stub reads and writes localPosition's x and y directly. It ignores anchors,
        /// pivot and parent rect size, so the two differ whenever the anchors are not centred on
        /// the parent.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }
}
