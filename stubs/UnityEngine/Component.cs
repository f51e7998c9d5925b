// Stand-in for UnityEngine.Component and Behaviour (Unity is not run here).
using System;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject gameObject0;

        public GameObject gameObject { get { return gameObject0; } }
        public Transform transform { get { return gameObject0.transform; } }
        public string tag { get { return gameObject0.tag; } set { gameObject0.tag = value; } }

        public bool CompareTag(string t) { return gameObject0.CompareTag(t); }
        public Component GetComponent(Type type) { return gameObject0.GetComponent(type); }
        public T GetComponent<T>() { return gameObject0.GetComponent<T>(); }
        public Component GetComponent(string type) { return gameObject0.GetComponent(type); }
        public Component[] GetComponents(Type type) { return gameObject0.GetComponents(type); }
        public T[] GetComponents<T>() { return gameObject0.GetComponents<T>(); }
        public Component GetComponentInChildren(Type type) { return gameObject0.GetComponentInChildren(type); }
        public T GetComponentInChildren<T>() { return gameObject0.GetComponentInChildren<T>(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return gameObject0.GetComponentsInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject0.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            gameObject0.SendMessage(methodName, value, options);
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            gameObject0.BroadcastMessage(methodName, value, options);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabled0 = true;

        public bool enabled
        {
            get { return enabled0; }
            set
            {
                if (enabled0 == value) return;
                bool live = gameObject0 != null && gameObject0.activeInHierarchy;
                if (!value && live) Host.Disable(this);
                enabled0 = value;
                if (value && live) Host.Enable(this);
            }
        }

        public bool isActiveAndEnabled { get { return enabled0 && gameObject0.activeInHierarchy; } }
    }
}
