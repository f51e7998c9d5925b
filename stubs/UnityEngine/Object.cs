// Stand-in for UnityEngine.Object (Unity is not run here): identity, destruction, cloning, finding.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        readonly int _id = ++s_nextId;
        internal bool destroyed;
        internal bool destroyPending;

        string _name;

        public string name
        {
            get { return this is Component c && c.gameObject0 != null ? c.gameObject0.name : _name; }
            set { if (this is Component c && c.gameObject0 != null) c.gameObject0.name = value; else _name = value; }
        }

        public int GetInstanceID() { return _id; }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            if (other == null) return destroyed;
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode() { return _id; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Host.QueueDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Host.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Host.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
            }
            // As Unity's, the array is of the type asked for, so callers may cast it.
            Array typed = Array.CreateInstance(type, found.Count);
            Array.Copy(found.ToArray(), typed, found.Count);
            return (Object[])typed;
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        public static Object Instantiate(Object original)
        {
            // A null original fails both type tests and reaches MemberwiseClone below, which
            // throws NullReferenceException. Unity throws ArgumentException saying the object to
            // instantiate is null.
            if (original is GameObject go) return Clone(go);
            if (original is Component c)
            {
                GameObject copy = Clone(c.gameObject);
                int index = c.gameObject.components.IndexOf(c);
                return copy.components[index];
            }
            Object o = (Object)original.MemberwiseClone();
            o.name = original.name + "(Clone)";
            return o;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object o = Instantiate(original);
            Transform t = o is GameObject g ? g.transform : (o as Component)?.transform;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return o;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        // Clones a whole object tree with its components; references inside the tree point at the clones.
        // Awake and OnEnable reach the clones once the whole tree is built, as in Unity.
        static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(original, null, map);
            foreach (var pair in map)
            {
                if (!(pair.Key is Component src) || src is Transform) continue;
                CopyFields(src, (Component)pair.Value, map);
            }
            Host.Activate(root);
            return root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(parent == null ? src.name + "(Clone)" : src.name, Host.BuildingAssets);
            go.activeSelf0 = src.activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyLocal(src.transform);
            if (parent != null) go.transform.AttachTo(parent);
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component copy = go.AttachComponent(c.GetType(), false);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children.ToList())
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Host.SerializedFields(src.GetType()))
                f.SetValue(dst, Remap(f.GetValue(src), map));
            if (src is Behaviour b) ((Behaviour)dst).enabled0 = b.enabled;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object c) ? c : value;
            if (value is Array arr && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
            {
                var copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType
                && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
}
