using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

/// <summary>
/// Reads and writes an ObsDictionary as a plain JSON object (enum keys by name). Reading into an
/// existing dictionary replaces its content and then calls its SetChanged. A JSON null reads as
/// an empty dictionary.
/// </summary>
public class ObsDictionaryJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(ObsDictionary<,>);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        writer.WriteStartObject();
        foreach (DictionaryEntry entry in (IDictionary)value)
        {
            writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
            serializer.Serialize(writer, entry.Value);
        }
        writer.WriteEndObject();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        IDictionary dictionary = (IDictionary)(existingValue ?? Activator.CreateInstance(objectType));
        dictionary.Clear();

        if (reader.TokenType != JsonToken.Null)
        {
            Type plainType = typeof(Dictionary<,>).MakeGenericType(objectType.GetGenericArguments());
            foreach (DictionaryEntry entry in (IDictionary)serializer.Deserialize(reader, plainType))
            {
                dictionary[entry.Key] = entry.Value;
            }
        }

        objectType.GetMethod("SetChanged").Invoke(dictionary, null);
        return dictionary;
    }
}
