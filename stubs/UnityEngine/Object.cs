// Stand-in for Unity's UnityEngine.Object: names, life, Instantiate, Destroy and the object search.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HostStandIn;

namespace UnityEngine
{

    /// <summary>
    /// Gives each object an id from a static counter and a destroyed flag, which ==, Equals and the
    /// bool conversion read so that a destroyed object matches null. Destroy, Instantiate and the
    /// Find calls work through GameObject's live list, its component list and Host's scheduler.
    /// </summary>
    public class Object
    {
        private static int nextId = 1;
        private readonly int instanceId = nextId++;
        private string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value ?? ""; }

        public int GetInstanceID() => instanceId;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static implicit operator bool(Object o) => IsAlive(o);

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = IsAlive(a), bAlive = IsAlive(b);
            if (!aAlive || !bAlive) return !aAlive && !bAlive;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Destroys at once, or after t seconds of stand-in time.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            // With no delay the object goes at once, while Unity holds even Destroy(obj) until the
            // end of the current frame's update.
            if (t > 0f) { Host.Schedule(t, () => DestroyNow(obj)); return; }
            DestroyNow(obj);
        }

        /// <summary>
        /// The allowDestroyingAssets flag is ignored, while Unity refuses to destroy an asset
        /// unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj) => DestroyNow(obj);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyNow(obj);

        private static void DestroyNow(Object obj)
        {
            if (!IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go: go.DestroyTree(); break;
                case Transform tr: break; // Unity refuses to destroy a Transform alone.
                case Component c: c.DestroyComponent(); break;
                default: obj.destroyed = true; break;
            }
        }

        /// <summary>
        /// This does nothing here, while Unity marks the object to survive scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneObject(original, null, null, parent);
        /// <summary>
        /// instantiateInWorldSpace is ignored, while in Unity it chooses whether the clone keeps
        /// its world position or its local one under the parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)CloneObject(original, null, null, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)CloneObject(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)CloneObject(original, position, rotation, parent);
        public static Object Instantiate(Object original) => CloneObject(original, null, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => CloneObject(original, position, rotation, null);

        private static Object CloneObject(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy.ResetIdentity(original.name + "(Clone)");
                return copy;
            }
            GameObject clone = sourceGo.CloneTree(parent, position, rotation);
            if (original is GameObject) return clone;
            int index = sourceGo.ComponentList.IndexOf((Component)original);
            return clone.ComponentList[index];
        }

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        internal void ResetIdentity(string newName)
        {
            typeof(Object).GetField(nameof(instanceId), BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, nextId++);
            destroyed = false;
            objectName = newName;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            foreach (GameObject go in GameObject.Live.ToArray())
            {
                if (!go || go.IsAsset || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.ComponentList)
                    if (type.IsInstanceOfType(c) && (includeInactive || !(c is Behaviour b) || b.enabled))
                        found.Add(c);
            }
            return found.ToArray();
        }
    }

    /// <summary>Unity's asset container base; CreateInstance makes a plain object.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Behaviour.CallMessage(so, "Awake");
            Behaviour.CallMessage(so, "OnEnable");
            return so;
        }
    }
}
