// Stand-ins for the Java side of the game's Android plugins (com.fentario.unity.plugins.push): the local notification
// manager keeps what it is asked to show and schedule (and logs each scheduled one); the GCM and ADM push managers keep what
// init gives them, and register the device: the registration id (the same for this device each time) goes back to the
// object init named (OnRegistrationSucceeded), as the Java side's UnitySendMessage does; isSupported says whether the
// device has the service (the player's table says GCM's is missing on an Amazon build's device).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AndroidPlugins
{
    public sealed class LocalNotification
    {
        public int Id;
        public string Title;
        public string Message;
        public DateTime FireAtUtc;

        public override string ToString() { return Id + " " + FireAtUtc.ToString("u") + " " + Title + ": " + Message; }
    }

    public static class LocalNotificationManager
    {
        public const string ClassName = "com.fentario.unity.plugins.push.LocalNotificationManager";
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static readonly List<LocalNotification> Scheduled = new List<LocalNotification>();
        public static readonly List<LocalNotification> Shown = new List<LocalNotification>();

        internal static object Call(string method, object[] a)
        {
            switch (method)
            {
                case "show":
                    Shown.Add(new LocalNotification { Id = (int)a[1], Title = (string)a[2], Message = (string)a[3], FireAtUtc = DateTime.UtcNow });
                    break;
                case "schedule":
                    Scheduled.RemoveAll(n => n.Id == (int)a[1]);
                    Scheduled.Add(new LocalNotification { Id = (int)a[1], Title = (string)a[2], Message = (string)a[3], FireAtUtc = Epoch.AddMilliseconds((long)a[4]) });
                    Console.WriteLine("notification scheduled: " + Scheduled[Scheduled.Count - 1]);
                    break;
                case "cancel":
                    Scheduled.RemoveAll(n => n.Id == (int)a[1]);
                    break;
                case "clearNotifications":
                    Shown.Clear();
                    break;
            }
            return null;
        }
    }

    public sealed class PushManager
    {
        public static readonly PushManager Gcm = new PushManager();
        public static readonly PushManager Adm = new PushManager();

        // What init was given: the receiving game object's name, then (GCM) the sender id and API key.
        public string GameObjectName;
        public string SenderId;
        public string ApiKey;
        public readonly List<string> SentMessages = new List<string>();
        public bool Registered;
        public bool Supported = true;   // whether the device has this push service (an Amazon device has no GCM)

        internal object Call(string method, object[] a)
        {
            switch (method)
            {
                case "init":
                    GameObjectName = (string)a[0];
                    if (a.Length > 2)
                    {
                        SenderId = (string)a[1];
                        ApiKey = (string)a[2];
                    }
                    return null;
                case "sendMessage":
                    SentMessages.Add((string)a[1]);
                    return null;
                case "register":
                    Registered = true;
                    Send("OnRegistrationSucceeded", (this == Gcm ? "gcm-" : "adm-") + SystemInfo.deviceUniqueIdentifier);
                    return null;
                case "unregister":
                    Registered = false;
                    Send("OnUnregistrationSucceeded", null);
                    return null;
                case "isSupported":
                    return Supported;
                case "isRegistered":
                    return Registered;
                default:
                    return null;
            }
        }

        void Send(string method, string value) { GameObject.Find(GameObjectName)?.SendMessage(method, value); }
    }

    internal static class Plugins
    {
        internal static object Call(string className, string member, object[] args)
        {
            switch (className)
            {
                case LocalNotificationManager.ClassName: return LocalNotificationManager.Call(member, args);
                case "com.fentario.unity.plugins.push.gcm.GCMManager": return PushManager.Gcm.Call(member, args);
                case "com.fentario.unity.plugins.push.adm.ADMManager": return PushManager.Adm.Call(member, args);
                default: return null;
            }
        }
    }
}
