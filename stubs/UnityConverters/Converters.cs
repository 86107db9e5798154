// Stand-in for the Newtonsoft.Json.UnityConverters package (not its code).
using System;
using System.Reflection;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Newtonsoft.Json.UnityConverters.Math
{
    public abstract class XyzConverter<T> : JsonConverter where T : struct
    {
        protected abstract T Make(double x, double y, double z);
        protected abstract void Write(JsonWriter w, T v);
        public override bool CanConvert(Type t) => t == typeof(T) || t == typeof(T?);
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null) { writer.WriteNull(); return; }
            writer.WriteStartObject();
            Write(writer, (T)value);
            writer.WriteEndObject();
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                if (objectType == typeof(T?)) return null;
                throw new JsonSerializationException($"Cannot convert null to {typeof(T).Name}.");
            }
            if (reader.TokenType != JsonToken.StartObject) throw new JsonSerializationException($"Expected an object for {typeof(T).Name}, got {reader.TokenType}.");
            double x = 0, y = 0, z = 0;
            while (reader.Read() && reader.TokenType != JsonToken.EndObject)
            {
                string name = (string)reader.Value;
                reader.Read();
                if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray) { reader.Skip(); continue; }
                double v = reader.Value == null ? 0 : Convert.ToDouble(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
                switch (name) { case "x": x = v; break; case "y": y = v; break; case "z": z = v; break; }
            }
            return Make(x, y, z);
        }
    }

    public class Vector3Converter : XyzConverter<Vector3>
    {
        protected override Vector3 Make(double x, double y, double z) => new Vector3((float)x, (float)y, (float)z);
        protected override void Write(JsonWriter w, Vector3 v)
        {
            w.WritePropertyName("x"); w.WriteValue(v.x);
            w.WritePropertyName("y"); w.WriteValue(v.y);
            w.WritePropertyName("z"); w.WriteValue(v.z);
        }
    }

    public class Vector3IntConverter : XyzConverter<Vector3Int>
    {
        protected override Vector3Int Make(double x, double y, double z) => new Vector3Int((int)x, (int)y, (int)z);
        protected override void Write(JsonWriter w, Vector3Int v)
        {
            w.WritePropertyName("x"); w.WriteValue(v.x);
            w.WritePropertyName("y"); w.WriteValue(v.y);
            w.WritePropertyName("z"); w.WriteValue(v.z);
        }
    }
}

namespace Newtonsoft.Json.UnityConverters
{
    public class UnityTypeContractResolver : DefaultContractResolver
    {
        static bool FieldsOnly(Type t) => t.IsValueType && !t.IsEnum && t.Namespace == "UnityEngine"
            && t.GetFields(BindingFlags.Public | BindingFlags.Instance).Length > 0;

        protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            if (!FieldsOnly(type)) return base.CreateProperties(type, memberSerialization);
            var list = new System.Collections.Generic.List<JsonProperty>();
            foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var p = CreateProperty(f, memberSerialization);
                p.Readable = p.Writable = true;
                list.Add(p);
            }
            return list;
        }
    }
}
