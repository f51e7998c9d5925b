// Stand-in for JsonFx.Json's member attributes (outside library; the work is done by Newtonsoft.Json through JsonNameResolver).
using System;

namespace JsonFx.Json
{
    // Names the JSON key of a field or property; Mode says whether the name is used when reading, writing or both.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonNameAttribute : Attribute
    {
        public enum ReadWriteMode { ReadWrite, Read, Write }

        public JsonNameAttribute(string name) : this(name, ReadWriteMode.ReadWrite) { }

        public JsonNameAttribute(string name, ReadWriteMode mode)
        {
            Name = name;
            Mode = mode;
        }

        public string Name { get; private set; }
        public ReadWriteMode Mode { get; private set; }
    }

    // Leaves a field or property out of reading and writing.
    [AttributeUsage(AttributeTargets.All)]
    public class JsonIgnoreAttribute : Attribute { }
}
