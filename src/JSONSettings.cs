/*
 * Holds one shared Json.NET settings object and two converters that write Vector3Int-keyed
 * dictionaries as JSON objects, since JSON property names must be strings. The settings register
 * the generic converter for byte and VoxelChunkModifications values, alongside the Unity vector
 * converters and contract resolver.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.UnityConverters.Math;
using Newtonsoft.Json.UnityConverters;
using UnityEngine;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using Mirror;

namespace alrilix.core
{
    public static class JSONSettings
    {
        public static readonly JsonSerializerSettings fsmStates;

        static JSONSettings()
        {
            // TypeNameHandling.Auto writes $type only where the runtime type differs from the
            // declared type, which lets a dictionary declared with BaseState values keep its
            // subclasses. Null values are left out, and the output is a single line.
            fsmStates = new JsonSerializerSettings
            {
                Converters = new List<JsonConverter>
                {
                    new Vector3Converter(),
                    new Vector3IntConverter(),
                    new Vector3IntDictionaryConverter<byte>(),
                    new Vector3IntDictionaryConverter<VoxelChunkModifications>(),
                },
                ContractResolver = new UnityTypeContractResolver(),
                TypeNameHandling = TypeNameHandling.Auto,
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
            };
        }
    }

    public class Vector3IntDictionaryByteConverter : JsonConverter<Dictionary<Vector3Int, byte>>
    {
        public override void WriteJson(JsonWriter writer, Dictionary<Vector3Int, byte> value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var kvp in value)
            {
                // A key (1, -2, 3) is written as the property name "(1, -2, 3)".
                string key = $"({kvp.Key.x}, {kvp.Key.y}, {kvp.Key.z})";
                writer.WritePropertyName(key);
                writer.WriteValue(kvp.Value);
            }
            writer.WriteEndObject();
        }

        public override Dictionary<Vector3Int, byte> ReadJson(JsonReader reader, System.Type objectType, Dictionary<Vector3Int, byte> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var dict = new Dictionary<Vector3Int, byte>();
            var jsonObject = JObject.Load(reader);

            foreach (var property in jsonObject.Properties())
            {
                // Parsing strips the outer parentheses and splits on commas. int.TryParse accepts
                // the space left after each comma, so "(1, -2, 3)" reads back as (1,-2,3). Names
                // that do not give three integers are skipped silently, and a repeated key keeps
                // its last value.
                string[] parts = property.Name.Trim('(', ')').Split(',');

                if (parts.Length == 3 &&
                    int.TryParse(parts[0], out int x) &&
                    int.TryParse(parts[1], out int y) &&
                    int.TryParse(parts[2], out int z))
                {
                    Vector3Int key = new Vector3Int(x, y, z);
                    byte blockId = property.Value.ToObject<byte>();
                    dict[key] = blockId;
                }
            }

            return dict;
        }
    }

    /// <summary>
    /// Same scheme with underscore-joined names. Values go through the outer serializer, so its
    /// converters and settings apply to T.
    /// </summary>
    public class Vector3IntDictionaryConverter<T> : JsonConverter<Dictionary<Vector3Int, T>>
    {
        public override void WriteJson(JsonWriter writer, Dictionary<Vector3Int, T> value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var kvp in value)
            {
                // (1, -2, 3) becomes "1_-2_3"; a minus sign does not clash with the underscore
                // separator.
                string key = $"{kvp.Key.x}_{kvp.Key.y}_{kvp.Key.z}";
                writer.WritePropertyName(key);
                serializer.Serialize(writer, kvp.Value);
            }
            writer.WriteEndObject();
        }

        public override Dictionary<Vector3Int, T> ReadJson(JsonReader reader, System.Type objectType, Dictionary<Vector3Int, T> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var jsonDict = JObject.Load(reader);
            var dict = new Dictionary<Vector3Int, T>();

            foreach (var property in jsonDict.Properties())
            {
                // The name must split into exactly three integer parts; any other name is dropped
                // rather than raising an error.
                string[] parts = property.Name.Split('_');

                if (parts.Length == 3 &&
                    int.TryParse(parts[0], out int x) &&
                    int.TryParse(parts[1], out int y) &&
                    int.TryParse(parts[2], out int z))
                {
                    Vector3Int key = new Vector3Int(x, y, z);
                    // Passing the serializer keeps the same converters and type name handling when
                    // T is read back.
                    T value = property.Value.ToObject<T>(serializer);
                    dict[key] = value;
                }
            }

            return dict;
        }
    }
}
