// Stand-ins for the maker's ClientSDK.Utils.Metrics and MixPanel (outside libraries, not to be had): analytics events
// queued by Track and sent by the Flush coroutine. Metrics posts them as a JSON array to its APIUrl (the game server's
// metrics endpoint); MixPanel's servers are out of reach here, so its Flush writes each event to the log.
using System;
using System.Collections;
using System.Collections.Generic;
using ClientSDK.Renrevel;

namespace ClientSDK.Utils
{
    internal class TrackedMetric
    {
        public string Event;
        public Dictionary<string, object> Properties;
        public DateTime Time;
        public bool IncludePersistentProps;
        public int AppId;
    }

    public static class Metrics
    {
        static readonly List<TrackedMetric> s_queue = new List<TrackedMetric>();

        public static string APIUrl { get; set; }
        public static int AppId { get; set; }
        public static bool Enabled { get; set; }

        public static void Track(string eventName, Dictionary<string, object> properties, DateTime creationDate, bool includePersistentProps)
        {
            if (!Enabled) return;
            s_queue.Add(new TrackedMetric { Event = eventName, Properties = properties, Time = creationDate, IncludePersistentProps = includePersistentProps, AppId = AppId });
        }

        // Sends the queued events; those the server did not take go back in the queue.
        public static IEnumerator Flush()
        {
            if (!Enabled || string.IsNullOrEmpty(APIUrl) || s_queue.Count == 0) yield break;
            var batch = new List<TrackedMetric>(s_queue);
            s_queue.Clear();
            var send = Http.Send("POST", APIUrl, Json.GetJsonString(batch), null);
            while (!send.Wait(100)) yield return null;
            if (send.Result.Status < 200 || send.Result.Status >= 300)
            {
                Logger.LogWarning("Metrics.Flush failed: " + send.Result.Status + " " + send.Result.Reason);
                s_queue.InsertRange(0, batch);
            }
        }
    }

    public static class MixPanel
    {
        static readonly List<TrackedMetric> s_queue = new List<TrackedMetric>();

        public static string Token { get; set; }
        public static bool Enabled { get; set; }

        public static void Track(string eventName, Dictionary<string, object> properties, DateTime creationDate, bool includePersistentProps)
        {
            if (!Enabled || string.IsNullOrEmpty(Token)) return;
            s_queue.Add(new TrackedMetric { Event = eventName, Properties = properties, Time = creationDate, IncludePersistentProps = includePersistentProps });
        }

        public static IEnumerator Flush()
        {
            foreach (TrackedMetric m in s_queue) Logger.Log("MixPanel: " + m.Event + " " + Json.GetJsonString(m.Properties));
            s_queue.Clear();
            yield break;
        }
    }
}
