namespace Phantom
{
    /// <summary>
    /// HTTP methods of a PhantomRequest.
    /// </summary>
    public enum PhantomMethods
    {
        GET,
        POST
    }
}
