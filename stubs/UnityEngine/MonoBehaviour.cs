// Stand-in for UnityEngine.MonoBehaviour (Unity is not run here): coroutines and Invoke, run by the frame loop in Host.
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabled;

        public bool useGUILayout { get; set; } = true;

        /// <summary>
        /// Starts the coroutine whatever the state of its game object, unlike Unity, which logs an
        /// error and starts nothing when the game object is inactive.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Host.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            object result = Host.Send(this, methodName, value == null ? new object[0] : new[] { value }, false);
            return result is IEnumerator e ? Host.StartCoroutine(this, e, methodName) : null;
        }

        public void StopCoroutine(IEnumerator routine) { Host.StopCoroutines(this, c => c.Routine == routine); }
        public void StopCoroutine(Coroutine routine) { Host.StopCoroutines(this, c => c == routine); }
        public void StopCoroutine(string methodName) { Host.StopCoroutines(this, c => c.MethodName == methodName); }
        public void StopAllCoroutines() { Host.StopCoroutines(this, c => true); }

        public void Invoke(string methodName, float time) { Host.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Host.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Host.CancelInvokes(this, null); }
        public void CancelInvoke(string methodName) { Host.CancelInvokes(this, methodName); }
        public bool IsInvoking(string methodName) { return Host.IsInvoking(this, methodName); }
        public bool IsInvoking() { return Host.IsInvoking(this, null); }

        public static void print(object message) { Debug.Log(message); }
    }
}
