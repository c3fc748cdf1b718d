namespace Phantom
{
    /// <summary>
    /// The reply to a PhantomRequest. StatusCode is 0 when no reply came (network error).
    /// </summary>
    public class PhantomResponse
    {
        public PhantomResponse(int statusCode, string dataAsText)
        {
            StatusCode = statusCode;
            DataAsText = dataAsText;
        }

        public int StatusCode { get; private set; }

        public string DataAsText { get; private set; }
    }
}
