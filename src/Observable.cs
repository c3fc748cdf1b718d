using System;
using System.Collections.Generic;

/// <summary>
/// A value that tells its listeners when it changes: OnValueChanged(newValue, oldValue) runs
/// after each assignment of a different value. In JSON it is the plain value (see
/// ObservableJsonConverter).
/// </summary>
public abstract class Observable<T>
{
    private T value;

    public event Action<T, T> OnValueChanged;

    public T Value
    {
        get
        {
            return value;
        }
        set
        {
            if (EqualityComparer<T>.Default.Equals(this.value, value))
            {
                return;
            }

            T oldValue = this.value;
            this.value = value;

            if (OnValueChanged != null)
            {
                OnValueChanged(value, oldValue);
            }
        }
    }

    public override string ToString()
    {
        return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
}
