/// <summary>
/// Facts about the device the game runs on.
/// </summary>
public static class DeviceUtils
{
    /// <summary>
    /// True on an iPad, whose wider screen gets the tablet layout. This build targets no iPad.
    /// </summary>
    public static bool IsIpad()
    {
        return false;
    }
}
