// Stand-in for UnityEngine.AndroidJavaObject and AndroidJavaClass (Unity's bridge to Java; no Java runs here).
// Every call is recorded in Calls. The game's Java plugins answer through their stand-ins (AndroidPlugins);
// any other call answers the default of its type (null, 0, false).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public sealed class Call
        {
            public string ClassName;
            public string Member;
            public object[] Args;

            public override string ToString() { return ClassName + "." + Member + "(" + string.Join(", ", Array.ConvertAll(Args, a => a?.ToString() ?? "null")) + ")"; }
        }

        // The calls made on Java classes and objects, in order (the tests read it).
        public static readonly List<Call> Calls = new List<Call>();

        protected readonly string className;

        protected AndroidJavaObject(string className) { this.className = className; }

        protected T Answer<T>(string member, object[] args)
        {
            Calls.Add(new Call { ClassName = className, Member = member, Args = args ?? new object[0] });
            object result = AndroidPlugins.Plugins.Call(className, member, args ?? new object[0]);
            // A class or method that Java does not have gives the default of T here, where Unity
            // throws an AndroidJavaException.
            return result is T t ? t : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName, null); }

        public void CallStatic(string methodName, params object[] args) { Answer<object>(methodName, args); }

        public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
    }
}
