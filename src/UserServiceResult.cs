/// <summary>
/// Result of a user service call. The numbers are the server's <c>resultCode</c> values and the
/// names its message texts, so both must stay as they are. OK and Ok are other names of SUCCESS.
/// </summary>
public enum UserServiceResult
{
    SUCCESS = 0,
    OK = SUCCESS,
    Ok = SUCCESS,
    CONNECTION_FAILED = 1,
    AUTHENTICATION_FAILED = 2,
    UNKNOWN_ERROR = 3,
    INVALID_DATA = 4
}
