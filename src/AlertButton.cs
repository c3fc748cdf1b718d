using System;

/// <summary>
/// One button of the alert popup: its label and what it does when pressed (the popup closes
/// either way).
/// </summary>
public class AlertButton
{
    public LocKey locKey;
    public Action callback;

    public static AlertButton Ok(Action callback = null)
    {
        return new AlertButton { locKey = LocKey.OK, callback = callback };
    }

    public static AlertButton Yes(Action callback = null)
    {
        return new AlertButton { locKey = LocKey.YES, callback = callback };
    }

    public static AlertButton No(Action callback = null)
    {
        return new AlertButton { locKey = LocKey.NO, callback = callback };
    }

    public static AlertButton Retry(Action callback = null)
    {
        return new AlertButton { locKey = LocKey.RETRY, callback = callback };
    }
}
