// Stand-ins for the maker's ClientSDK.Renrevel config records (outside library, not to be had): DataObject, the base of the
// game's config records, and DataCache, the records kept by type and found by Id or HumanId.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ClientSDK.Renrevel
{
    public abstract class DataObject { }

    public static class DataCache
    {
        static readonly Dictionary<Type, List<object>> s_records = new Dictionary<Type, List<object>>();

        public static void Add<T>(IEnumerable<T> records)
        {
            if (records == null) return;
            if (!s_records.TryGetValue(typeof(T), out List<object> list)) s_records[typeof(T)] = list = new List<object>();
            list.AddRange(records.Where(r => r != null).Cast<object>());
        }

        public static void Clear<T>() { s_records.Remove(typeof(T)); }

        public static List<T> Find<T>()
        {
            return s_records.TryGetValue(typeof(T), out List<object> list) ? list.Cast<T>().ToList() : new List<T>();
        }

        // The record whose Id or HumanId is the given id.
        public static T Find<T>(string id)
        {
            if (id == null || !s_records.TryGetValue(typeof(T), out List<object> list)) return default(T);
            return list.Cast<T>().FirstOrDefault(r => Key(r, "Id") == id || Key(r, "HumanId") == id);
        }

        static string Key(object record, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            PropertyInfo p = record.GetType().GetProperty(name, flags);
            if (p != null && p.GetIndexParameters().Length == 0) return Convert.ToString(p.GetValue(record, null));
            FieldInfo f = record.GetType().GetField(name, flags);
            return f == null ? null : Convert.ToString(f.GetValue(record));
        }
    }
}
