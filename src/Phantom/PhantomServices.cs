namespace Phantom
{
    /// <summary>
    /// Where the account services are: the base URL the balancer gave.
    /// </summary>
    public static class PhantomServices
    {
        private static string servicesUrl;

        public static void Init(string servicesUrl)
        {
            PhantomServices.servicesUrl = servicesUrl == null ? null : servicesUrl.TrimEnd('/');
        }

        /// <summary>
        /// The full URL of a service path, e.g. "/api/users/registerGuest".
        /// </summary>
        public static string ServiceUrlFor(string path)
        {
            return servicesUrl + "/" + path.TrimStart('/');
        }
    }
}
