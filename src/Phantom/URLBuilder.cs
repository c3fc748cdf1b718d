 
/*
 * Appends key=value pairs to a URL, using ? before the first pair and & after it; each Add returns
 * the builder for chaining.
 */
namespace Phantom
{
    public class URLBuilder
    {
        private string url;
        private bool alreadyAdded;

        public URLBuilder(string baseUrl)
        {
            this.url = baseUrl;
            // A base already holding ? gets & instead, e.g. "list?p=1" plus Add("n", 5) gives
            // "list?p=1&n=5".
            alreadyAdded = baseUrl.Contains("?");
        }

        public URLBuilder Add(string key, string value)
        {
            if(alreadyAdded)
                url = string.Format("{0}&{1}={2}", url, key, value);
            else
                url = string.Format("{0}?{1}={2}", url, key, value);

            alreadyAdded = true;
            return this;
        }

        public URLBuilder Add(string key, int value)
        {
            return Add(key, value.ToString());
        }

        public string GetUrl()
        {
            return url;
        }
    }
}
