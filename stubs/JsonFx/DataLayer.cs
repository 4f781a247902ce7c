// Stand-in for JsonFx.Json: the attribute that gives a field another name in the JSON text.
using System;

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonNameAttribute : Attribute
    {
        public string Name;
        public JsonNameAttribute(string name) { Name = name; }
    }
}
