// Stand-in for UnityEngine.GameObject (Unity is not run here): name, tag, active state and components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf0 = true;
        internal bool isAsset;
        internal bool keepOnLoad;
        Transform _transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Host.BuildingAssets) { }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            _transform = new Transform();
            _transform.gameObject0 = this;
            this.components.Add(_transform);
            if (!asset) Host.Register(this);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is kept here, where Unity rejects setting a tag that is not in its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any number is kept here, where Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return activeSelf0; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset) return false;
                Transform p = _transform.parent;
                return activeSelf0 && (p == null || p.gameObject.activeInHierarchy);
            }
        }

        /// <summary>
        /// An undefined tag just fails to match here, where Unity logs an error for it.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (activeSelf0 == value) return;
            if (value)
            {
                activeSelf0 = true;
                Host.Activate(this);
            }
            else
            {
                Host.Deactivate(this);
                activeSelf0 = false;
            }
        }

        public Component AddComponent(Type type) { return AttachComponent(type, true); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        internal Component AttachComponent(Type type, bool awake)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Host.SerializedDefaults(c);
            c.gameObject0 = this;
            components.Add(c);
            if (awake && activeInHierarchy) Host.Wake(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(string type)
        {
            return components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
        }

        public Component[] GetComponents(Type type)
        {
            return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
        }

        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentsInChildren(type, false).FirstOrDefault();
        }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            Collect(this, type, includeInactive, found);
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        static void Collect(GameObject go, Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !go.activeSelf0) return;
            found.AddRange(go.GetComponents(type));
            foreach (Transform child in go.transform.children)
                Collect(child.gameObject, type, includeInactive, found);
        }

        /// <summary>
        /// The options are ignored: nothing is logged when no component receives the message,
        /// unlike Unity with RequireReceiver.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (Component c in components.ToList())
                if (c is MonoBehaviour mb) Host.Send(mb, methodName, value == null ? new object[0] : new[] { value });
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            SendMessage(methodName, value, options);
            foreach (Transform child in transform.children.ToList())
                child.gameObject.BroadcastMessage(methodName, value, options);
        }

        // An active object of that name (or path "a/b") in the level.
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in Host.SceneObjects())
            {
                if (go.name != parts[0] || !go.activeInHierarchy) continue;
                if (parts.Length == 1) return go;
                if (name.StartsWith("/") && go.transform.parent != null) continue;
                Transform t = go.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        /// <summary>
        /// An undefined tag gives null here, where Unity throws a UnityException.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            return Host.SceneObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Host.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
