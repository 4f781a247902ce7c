// Stand-in for JsonFx.Json, handing on to the Newtonsoft.Json package. It reads and writes what the
// game's calls expect of it: public fields and public read/write properties of objects, enums by
// name, [JsonName] renames, and untyped values (object, Hashtable, Dictionary<string, object>)
// read back as plain values: Dictionary<string, object> for objects, arrays (typed when all items
// share one type) for lists, int or long for whole numbers, double for the others.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
    /// <summary>Names the member in the JSON text.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Enum | AttributeTargets.Parameter, AllowMultiple = false)]
    public class JsonNameAttribute : Attribute
    {
        public string Name { get; set; }
        public JsonNameAttribute() { }
        public JsonNameAttribute(string jsonName) { Name = jsonName; }
    }

    /// <summary>Leaves the member out of the JSON text.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class JsonIgnoreAttribute : Attribute { }

    public class JsonDeserializationException : Exception
    {
        /// <summary>
        /// The JsonFx exception records where in the text reading failed; this one keeps only the
        /// message and wraps the Newtonsoft exception as its inner exception.
        /// </summary>
        public JsonDeserializationException(string message, Exception inner) : base(message, inner) { }
    }

    public class JsonReader
    {
        readonly string m_Text;
        /// <summary>
        /// Only a string source is taken here; the JsonFx JsonReader also reads from a TextReader
        /// or a Stream and accepts reader settings.
        /// </summary>
        public JsonReader(string input) { m_Text = input; }
        public T Deserialize<T>() => (T)Deserialize(m_Text, typeof(T));
        public object Deserialize() => Deserialize(m_Text, null);
        public object Deserialize(Type type) => Deserialize(m_Text, type);

        public static T Deserialize<T>(string value) => (T)Deserialize(value, typeof(T));
        public static object Deserialize(string value) => Deserialize(value, null);
        public static object Deserialize(string value, Type type)
        {
            if (string.IsNullOrWhiteSpace(value)) return type != null && type.IsValueType ? Activator.CreateInstance(type) : null;
            try
            {
                if (type == null || type == typeof(object)) return JsonFxSettings.Plain(JToken.Parse(value, JsonFxSettings.LoadSettings));
                return JsonConvert.DeserializeObject(value, type, JsonFxSettings.Settings);
            }
            catch (JsonException e) { throw new JsonDeserializationException(e.Message, e); }
        }
    }

    public class JsonWriter
    {
        /// <summary>
        /// Only the static Serialize is given here; the JsonFx JsonWriter can also be built over a
        /// TextWriter or StringBuilder and written to with Write.
        /// </summary>
        public static string Serialize(object value) => JsonConvert.SerializeObject(value, JsonFxSettings.Settings);
    }

    static class JsonFxSettings
    {
        internal static readonly JsonLoadSettings LoadSettings = new JsonLoadSettings();
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            Converters = { new StringEnumConverter(), new PlainConverter() },
            DateParseHandling = DateParseHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        /// <summary>Turns a parsed token into the plain value JsonFx gives for untyped members.</summary>
        internal static object Plain(JToken t)
        {
            switch (t)
            {
                case null: return null;
                case JObject o:
                    var d = new Dictionary<string, object>();
                    foreach (var p in o.Properties()) d[p.Name] = Plain(p.Value);
                    return d;
                case JArray a:
                    var items = a.Select(Plain).ToArray();
                    Type common = items.Length > 0 && items.All(i => i != null && i.GetType() == items[0].GetType()) ? items[0].GetType() : null;
                    if (common == null) return items;
                    var typed = Array.CreateInstance(common, items.Length);
                    Array.Copy(items, typed, items.Length);
                    return typed;
                case JValue v:
                    switch (v.Type)
                    {
                        case JTokenType.Integer:
                            var big = Convert.ToDecimal(v.Value);
                            if (big >= int.MinValue && big <= int.MaxValue) return (int)big;
                            if (big >= long.MinValue && big <= long.MaxValue) return (long)big;
                            return (double)big;
                        case JTokenType.Float: return Convert.ToDouble(v.Value);
                        case JTokenType.Null: case JTokenType.Undefined: return null;
                        default: return v.Value;
                    }
                default: return t.ToString();
            }
        }
    }

    /// <summary>Reads untyped members (object, Hashtable, Dictionary&lt;string, object&gt;) as plain values.</summary>
    class PlainConverter : JsonConverter
    {
        public override bool CanWrite => false;
        public override bool CanConvert(Type t) => t == typeof(object) || t == typeof(Hashtable) || t == typeof(Dictionary<string, object>) || t == typeof(object[]);
        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var plain = JsonFxSettings.Plain(JToken.Load(reader));
            if (objectType == typeof(Hashtable) && plain is Dictionary<string, object> d)
            {
                var h = new Hashtable();
                foreach (var kv in d) h[kv.Key] = kv.Value;
                return h;
            }
            if (objectType == typeof(object[]) && plain is Array arr && !(plain is object[]))
            {
                var o = new object[arr.Length];
                Array.Copy(arr, o, arr.Length);
                return o;
            }
            return plain;
        }
        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }

    /// <summary>Public fields and public read/write properties, with [JsonName] and [JsonIgnore].</summary>
    class FieldsResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var flags = BindingFlags.Public | BindingFlags.Instance;
            var members = new List<MemberInfo>();
            foreach (var f in objectType.GetFields(flags))
                if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsDefined(typeof(JsonIgnoreAttribute))) members.Add(f);
            foreach (var p in objectType.GetProperties(flags))
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null
                    && !p.IsDefined(typeof(JsonIgnoreAttribute))) members.Add(p);
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            var name = member.GetCustomAttribute<JsonNameAttribute>();
            if (name != null && !string.IsNullOrEmpty(name.Name)) p.PropertyName = name.Name;
            p.Ignored = false;
            p.Readable = true;
            p.Writable = true;
            return p;
        }
    }
}
