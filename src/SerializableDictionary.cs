using System;
using System.Collections.Generic;

/// <summary>
/// A dictionary that a scene fills with data (e.g. the sounds of each SFX, the tool of each
/// ToolType). Derive a non-generic [Serializable] class from it for each key and value type.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
