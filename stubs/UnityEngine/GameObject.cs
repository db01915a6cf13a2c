// Stand-in for Unity's GameObject: a named node with components, a transform tree and activation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HostStandIn;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        /// <summary>Every scene object not yet destroyed, in creation order.</summary>
        internal static readonly List<GameObject> Live = new List<GameObject>();

        internal readonly List<Component> ComponentList = new List<Component>();
        private bool selfActive = true;

        /// <summary>True for a prefab or loaded asset: it stays out of the scene and its scripts do not run.</summary>
        public bool IsAsset { get; internal set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            IsAsset = asset;
            Live.Add(this);
            Attach(new Transform());
        }

        /// <summary>Makes a blank asset object, such as a loaded prefab.</summary>
        public static GameObject CreateAsset(string name) => new GameObject(name, true);

        public Transform transform => (Transform)ComponentList[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => !destroyed && selfActive && !IsAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            RefreshTree();
        }

        internal void RefreshTree()
        {
            foreach (Component c in ComponentList.ToArray()) Behaviour.Refresh(c);
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.RefreshTree();
        }

        internal void Attach(Component c)
        {
            c.Bind(this);
            ComponentList.Add(c);
        }

        /// <summary>Replaces the plain Transform with a RectTransform, as UI objects have.</summary>
        internal RectTransform UseRectTransform()
        {
            if (ComponentList[0] is RectTransform rt) return rt;
            var old = (Transform)ComponentList[0];
            rt = new RectTransform();
            rt.Bind(this);
            rt.CopyFrom(old);
            ComponentList[0] = rt;
            return rt;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return UseRectTransform();
            if (type == typeof(Transform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type t in req.Types)
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            Attach(c);
            Behaviour.Refresh(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => ComponentList.FirstOrDefault(c => c && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => ComponentList.FirstOrDefault(c => c && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => ComponentList.Where(c => c && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => ComponentList.Where(c => c && type.IsInstanceOfType(c)).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => Descendants(includeInactive).SelectMany(g => g.ComponentList).FirstOrDefault(c => c && type.IsInstanceOfType(c));
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Descendants(includeInactive).SelectMany(g => g.ComponentList).Where(c => c && c is T).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy && !IsAsset) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            // includeInactive is ignored, so components of every ancestor are collected, inactive
            // ones too. Unity leaves out inactive objects unless asked to include them.
            for (Transform t = transform; t != null; t = t.parent) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        /// <summary>This object and all below it, depth first; inactive ones only when asked.</summary>
        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !IsAsset) yield break;
            yield return this;
            foreach (Transform child in transform.Children.ToArray())
                foreach (GameObject g in child.gameObject.Descendants(includeInactive))
                    yield return g;
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            // Only the last segment of a slash path is matched, against any live, active,
            // non-asset object of that name. So "A/B" finds a B under any parent or under none,
            // while Unity follows the path through the hierarchy.
            string leaf = name.Split('/').Last();
            return Live.FirstOrDefault(g => g && !g.IsAsset && g.activeInHierarchy && g.name == leaf);
        }


        public void SendMessage(string methodName) => SendMessage(methodName, null);
        /// <summary>
        /// A method that no component has is skipped silently, because CallMessage returns when it
        /// finds no method. Unity's default SendMessage logs an error when there is no receiver.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in ComponentList.ToArray()) Behaviour.CallMessage(c, methodName, value);
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.DestroyTree();
            bool wasActive = activeInHierarchy;
            foreach (Component c in Enumerable.Reverse(ComponentList.ToArray()))
                if (!(c is Transform)) c.DestroyComponent();
            destroyed = true;
            transform.destroyed = true;
            transform.SetParent(null);
            Live.Remove(this);
        }

        /// <summary>Copies this object, its components and its children, as Instantiate does.</summary>
        internal GameObject CloneTree(Transform parent, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = CopyNode(map, name + "(Clone)");
            foreach (Component c in map.Values.OfType<Component>().ToArray()) RemapFields(c, map);
            if (parent != null) clone.transform.SetParent(parent, false);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            clone.selfActive = selfActive;
            foreach (GameObject g in clone.Descendants(true).ToArray()) g.RefreshTree();
            return clone;
        }

        private GameObject CopyNode(Dictionary<Object, Object> map, string cloneName)
        {
            var copy = new GameObject(cloneName, false) { layer = layer, tag = tag };
            copy.selfActive = false; // no script wakes before the whole tree is copied
            map[this] = copy;
            copy.ComponentList.Clear();
            foreach (Component c in ComponentList)
            {
                var cc = (Component)c.ShallowCopy();
                cc.ResetIdentity(c.name);
                cc.ResetLife();
                cc.Bind(copy);
                copy.ComponentList.Add(cc);
                map[c] = cc;
            }
            copy.transform.ResetChildren();
            foreach (Transform child in transform.Children)
            {
                GameObject childCopy = child.gameObject.CopyNode(map, child.gameObject.name);
                childCopy.selfActive = child.gameObject.selfActive;
                childCopy.transform.SetParentRaw(copy.transform);
            }
            copy.selfActive = true;
            return copy;
        }

        private static void RemapFields(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    if (f.GetValue(c) is Object v && map.TryGetValue(v, out Object mapped)) f.SetValue(c, mapped);
                }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type[] Types { get; }
        public RequireComponent(Type type) { Types = new[] { type }; }
    }
}
