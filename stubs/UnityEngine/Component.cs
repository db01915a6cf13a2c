// Stand-in for Unity's Component, Behaviour and MonoBehaviour: the script life cycle, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HostStandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject owner;
        internal bool awoken, enabledState, started;

        internal void Bind(GameObject go) => owner = go;
        internal void ResetLife() { awoken = false; enabledState = false; started = false; (this as MonoBehaviour)?.ResetSchedules(); }

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string t) => owner.CompareTag(t);

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => owner.GetComponents(results);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => owner.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => owner.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>() => owner.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => owner.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName) => owner.SendMessage(methodName);

        internal virtual void DestroyComponent()
        {
            if (destroyed) return;
            if (enabledState) { enabledState = false; Behaviour.CallMessage(this, "OnDisable"); }
            if (awoken) Behaviour.CallMessage(this, "OnDestroy");
            destroyed = true;
            owner?.ComponentList.Remove(this);
            (this as MonoBehaviour)?.StopAllCoroutines();
        }
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set { if (enabledFlag == value) return; enabledFlag = value; Refresh(this); }
        }

        public bool isActiveAndEnabled => enabledFlag && gameObject != null && gameObject.activeInHierarchy;

        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Brings a component's life up to date: Awake once its object is active, then OnEnable/OnDisable.</summary>
        internal static void Refresh(Component c)
        {
            if (c == null || c.destroyed || c.gameObject == null) return;
            bool active = c.gameObject.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                CallMessage(c, "Awake");
                if (c.destroyed) return;
            }
            bool shouldRun = active && (!(c is Behaviour b) || b.enabledFlag);
            if (shouldRun == c.enabledState) return;
            c.enabledState = shouldRun;
            if (!(c is Behaviour)) return;
            CallMessage(c, shouldRun ? "OnEnable" : "OnDisable");
            if (!shouldRun && c is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        internal static MethodInfo FindMessage(Type type, string method)
        {
            if (Messages.TryGetValue((type, method), out MethodInfo mi)) return mi;
            for (Type t = type; t != null && t != typeof(Object) && mi == null; t = t.BaseType)
                mi = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return Messages[(type, method)] = mi;
        }

        /// <summary>Calls a Unity message such as Awake or Update by name, as the engine does.</summary>
        internal static void CallMessage(Object target, string method, object arg = null)
        {
            MethodInfo mi = FindMessage(target.GetType(), method);
            if (mi == null && arg != null)
            {
                for (Type t = target.GetType(); t != null && t != typeof(Object) && mi == null; t = t.BaseType)
                    mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == 1);
                if (mi == null) return;
                Run(target, mi, new[] { arg });
                return;
            }
            if (mi == null) return;
            object result = Run(target, mi, null);
            if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
        }

        private static object Run(Object target, MethodInfo mi, object[] args)
        {
            try { return mi.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> Routines = new List<Coroutine>();
        private List<(string method, float due)> invokes = new List<(string, float)>();

        /// <summary>A copy made by Instantiate starts with no coroutines or Invoke timers of its own.</summary>
        internal void ResetSchedules() { Routines = new List<Coroutine>(); invokes = new List<(string, float)>(); }


        /// <summary>
        /// The routine is started and run at once whatever the object's state. Unity refuses to
        /// start a coroutine on an inactive GameObject and logs an error instead.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Routines.Add(c);
            c.Step(Coroutine.Phase.Start);
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo mi = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)mi.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            Routines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Routines.Where(r => r.Routine == routine).ToArray()) StopCoroutine(c);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Routines.ToArray()) c.Stop();
            Routines.Clear();
        }

        public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.time + time));
        public void CancelInvoke() => invokes.Clear();
        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);
        public bool IsInvoking() => invokes.Count > 0;
        public bool IsInvoking(string methodName) => invokes.Any(i => i.method == methodName);

        /// <summary>Runs the Invoke timers that are due.</summary>
        internal void RunInvokes()
        {
            for (int i = 0; i < invokes.Count; i++)
            {
                var inv = invokes[i];
                if (inv.due > Time.time + 1e-5f) continue;
                invokes.RemoveAt(i--);
                MethodInfo mi = GetType().GetMethod(inv.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (mi != null) mi.Invoke(this, null);
                if (destroyed) return;
            }
        }

    }
}
