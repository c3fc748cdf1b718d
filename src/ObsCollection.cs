using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// A list whose owner calls SetChanged after changing it, which raises OnChanged for the views
/// bound to it. In JSON it is a plain array; read into an existing list (PopulateObject), it
/// replaces the content instead of appending to it (see ObsCollectionJsonConverter).
/// </summary>
[JsonConverter(typeof(ObsCollectionJsonConverter))]
public class ObsCollection<T> : List<T>
{
    public event Action OnChanged;

    public void SetChanged()
    {
        if (OnChanged != null)
        {
            OnChanged();
        }
    }
}
