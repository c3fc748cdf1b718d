using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Reads and writes an ObsCollection as a plain JSON array. Reading into an existing collection
/// clears it first and then calls its SetChanged, so a second INITIAL_DATA does not double the
/// lists of the user's information. A JSON null reads as an empty collection.
/// </summary>
public class ObsCollectionJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(ObsCollection<>);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        writer.WriteStartArray();
        foreach (object item in (IEnumerable)value)
        {
            serializer.Serialize(writer, item);
        }
        writer.WriteEndArray();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        IList collection = (IList)(existingValue ?? Activator.CreateInstance(objectType));
        collection.Clear();

        if (reader.TokenType != JsonToken.Null)
        {
            Type listType = typeof(List<>).MakeGenericType(objectType.GetGenericArguments());
            foreach (object item in (IEnumerable)serializer.Deserialize(reader, listType))
            {
                collection.Add(item);
            }
        }

        objectType.GetMethod("SetChanged").Invoke(collection, null);
        return collection;
    }
}
