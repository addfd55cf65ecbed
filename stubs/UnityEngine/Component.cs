// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour, with Invoke and coroutines (engine not available here).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;
        internal int order;
        internal bool awoken, started;

        public GameObject gameObject => gameObjectRef;
        public Transform transform => gameObjectRef?.transformRef;
        public override string name { get => gameObjectRef != null ? gameObjectRef.name : base.name; set { if (gameObjectRef != null) gameObjectRef.name = value; else base.name = value; } }
        public string tag { get => gameObjectRef.tag; set => gameObjectRef.tag = value; }
        public bool CompareTag(string tag) => gameObjectRef.CompareTag(tag);
        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectRef.GetComponent(type);
        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObjectRef.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (Engine.loaded && awoken && !destroyed && gameObjectRef.activeInHierarchy)
                    Engine.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction { internal bool done; }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
