// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvents that keep listeners and call them on Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>The listener list that every UnityEvent keeps; listeners run in the order they were added.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> Listeners = new List<Delegate>();

        protected void AddDelegate(Delegate d) { if (d != null) Listeners.Add(d); }
        protected void RemoveDelegate(Delegate d)
        {
            int i = Listeners.LastIndexOf(d);
            if (i >= 0) Listeners.RemoveAt(i);
        }


        /// <summary>A snapshot, so a listener that adds or removes listeners does not disturb this call.</summary>
        protected T[] Snapshot<T>() where T : Delegate
        {
            var list = new List<T>();
            foreach (Delegate d in Listeners) list.Add((T)d);
            return list.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);
        public void Invoke() { foreach (UnityAction a in Snapshot<UnityAction>()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot<UnityAction<T0>>()) a(arg0); }
    }
}
