using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// A dictionary whose owner calls SetChanged after changing it, which raises OnChanged for the
/// views bound to it. In JSON it is a plain object; read into an existing dictionary
/// (PopulateObject), it replaces the content (see ObsDictionaryJsonConverter).
/// </summary>
[JsonConverter(typeof(ObsDictionaryJsonConverter))]
public class ObsDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
    public event Action OnChanged;

    /// <summary>
    /// Adds a key that has no value of its own (e.g. an owned special card, which has no level);
    /// a key that is already there is kept as it is.
    /// </summary>
    public void Add(TKey key)
    {
        if (!ContainsKey(key))
        {
            Add(key, default(TValue));
        }
    }

    public void SetChanged()
    {
        if (OnChanged != null)
        {
            OnChanged();
        }
    }
}
