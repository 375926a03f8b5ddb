/*
 * Creates a PersonProviderClient that sends through the caller's HttpClient and has its BaseUrl
 * set to serverUrl.
 */
using System.Net.Http;
using ProjectsLib.Controller.PersonProviderClient;

namespace ProjectsLib.Controller.Client
{
    public class PersonProviderClientFactory
    {
        public static PersonProviderClient.PersonProviderClient CreateClient(string serverUrl, HttpClient httpClient)
        {
            // serverUrl is assigned unchecked, so a null or empty value passes straight through.
            return new PersonProviderClient.PersonProviderClient(httpClient)
            {
                BaseUrl = serverUrl
            };
        }
    }
}
