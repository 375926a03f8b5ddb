/*
 * Creates one shared HttpClient on the first call, with redirects followed and a 30-second
 * timeout, and returns that same instance on every later call. WebService keeps it in a static
 * field.
 */
using System;
using System.Net.Http;

namespace CommonLibrary
{
    public class HttpClientSingleton
    {
        private static HttpClient _instance = null;

        public static HttpClient GetClient()
        {
            if (_instance == null)
            {
                var httpClientHandler = new HttpClientHandler()
                {
                    AllowAutoRedirect = true
                };

                _instance = new HttpClient(httpClientHandler);

                _instance.Timeout = TimeSpan.FromSeconds(30);
            }

            return _instance;
        }
    }
}
