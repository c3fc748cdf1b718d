/// <summary>
/// Message keys of the user service results.
/// </summary>
public static class UserServiceResultMethods
{
    /// <summary>
    /// Gives the message key shown for a result. OK and Ok share SUCCESS's value, so they also get
    /// LocKey.OK.
    /// </summary>
    public static LocKey GetLocKey(this UserServiceResult result)
    {
        switch (result)
        {
            case UserServiceResult.SUCCESS:
                return LocKey.OK;
            case UserServiceResult.CONNECTION_FAILED:
                return LocKey.ERROR_CONNECTION_FAILED;
            case UserServiceResult.AUTHENTICATION_FAILED:
                return LocKey.ERROR_AUTHENTICATION_FAILED;
            case UserServiceResult.INVALID_DATA:
                return LocKey.ERROR_INVALID_DATA;
            // Covers UNKNOWN_ERROR and any number outside the enum, such as an unexpected server
            // code cast to this type.
            default:
                return LocKey.ERROR_UNKNOWN_ERROR;
        }
    }
}
