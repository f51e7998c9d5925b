/*
 * Wraps a cached data object for an event with an end time and a JSON payload. Events are found by
 * id in DataCache, and expiry and remaining time are worked out from the local clock on every
 * read.
 */
using UnityEngine;
using ClientSDK.Renrevel;
using System;
using System.Collections.Generic;
using System.Reflection;
using JsonFx.Json.Resolvers;
using JsonFx.Json;

public class TimedEvent : DataObject {
    public const string RATTLES = "te_rattles";

    /// <summary>
    /// Raw JSON under the "data" key, deserialized on demand by Data and GetDataAs.
    /// </summary>
    [JsonName("data")]
    private JsonData _data;

    public string Id { get; private set; }

    public DateTime StartTime { get; private set; }
    public DateTime EndTime { get; private set; }

    [JsonIgnore]
    public Dictionary<object, object> Data {
	    // Deserializes the payload again on every read.
	    get {
		    return _data.Deserialize<Dictionary<object, object>>();
	    }
    }

    public T GetDataAs<T>() where T : class, new () {
        return _data.Deserialize<T>();
    }

    public static TimedEvent GetEvent(string id) {
        return DataCache.Find<TimedEvent>(id);
    }

    public static bool IsEventExpired(string id) {
        TimedEvent evt = GetEvent(id);
        // An id with no cached event counts as expired.
        return evt != null ? evt.IsExpired : true;
    }

    public TimeSpan TimeRemaining {
        get
        {
            // Clamped to zero once EndTime has passed, so it is never negative.
            return (IsExpired ? new TimeSpan(0) : (EndTime - DateTime.Now));
        }
    }

    public static string GetHHMMSSLeft(string id) {
        TimedEvent evt = TimedEvent.GetEvent (id);
        string timeToNext = string.Empty;
        
        if (evt == null || evt.IsExpired) {
            timeToNext = "TIME EXPIRED";
        } else {
            // Example: 1 day, 2 h, 3 min and 4 s left gives "1d : 2h : 3m : 4s".
            timeToNext = evt.TimeRemaining.Days + "d : " +
                         evt.TimeRemaining.Hours + "h : " +
                         evt.TimeRemaining.Minutes + "m : " +
                         evt.TimeRemaining.Seconds + "s";
        }
        
        return timeToNext;
    }

    public bool IsExpired {
        get {
            // Strict comparison: at exactly EndTime the event is still live.
            return DateTime.Now > EndTime;
        }
    }
}
