/*
 * Creates a StcLibraryClient over the caller's HttpClient with BaseUrl set to serverUrl.
 */
using System.Net.Http;
using ProjectsLib.Controller.StcLibraryClient;

namespace ProjectsLib.Controller.Client
{
    public class StcLibraryClientFactory
    {
        public static StcLibraryClient.StcLibraryClient CreateClient(string serverUrl, HttpClient httpClient)
        {
            // On each request SendAsync trims trailing slashes from serverUrl and then appends
            // /api/v1/.
            return new StcLibraryClient.StcLibraryClient(httpClient)
            {
                BaseUrl = serverUrl
            };
        }
    }
}
