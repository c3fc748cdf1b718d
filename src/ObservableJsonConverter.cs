using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Writes an ObservableInt/Long/String/Bool as its plain value (5, "Pele", true) and reads one
/// back. When the JSON is read into an existing object (JsonConvert.PopulateObject), the existing
/// observable keeps its listeners and gets the new value, so they hear of the change. An object
/// of the form {"value": x} is read as well.
/// </summary>
public class ObservableJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return GetValueProperty(objectType) != null;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, GetValueProperty(value.GetType()).GetValue(value));
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        PropertyInfo valueProperty = GetValueProperty(objectType);
        JToken token = JToken.Load(reader);

        if (token.Type == JTokenType.Object)
        {
            JObject wrapped = (JObject)token;
            token = wrapped.GetValue("value", StringComparison.OrdinalIgnoreCase) ?? JValue.CreateNull();
        }

        Type valueType = valueProperty.PropertyType;
        object value = token.Type == JTokenType.Null || token.Type == JTokenType.Undefined
            ? (valueType.IsValueType ? Activator.CreateInstance(valueType) : null)
            : token.ToObject(valueType, serializer);

        object observable = existingValue ?? Activator.CreateInstance(objectType);
        valueProperty.SetValue(observable, value);
        return observable;
    }

    private static PropertyInfo GetValueProperty(Type objectType)
    {
        for (Type type = objectType; type != null; type = type.BaseType)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Observable<>))
            {
                return type.GetProperty("Value");
            }
        }
        return null;
    }
}
