using System;
using System.Net.Http;
using System.Text;
using SendSupportMessage.Controller;

namespace SendSupportMessage.Utils
{
    /// <summary>
    /// Posts the JSON requests to the server's public API.
    /// </summary>
    public static class RequestSender
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// The service counts as online when it answers at all, whatever the status code.
        /// </summary>
        public static bool IsDornezoServerAPIOnline(string url)
        {
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                using (Client.Send(request))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("IsDornezoServerAPIOnline: " + ex.Message, LogMessageLevel.Info);
                return false;
            }
        }

        /// <summary>
        /// Returns the body of a successful answer, or "" when the server cannot be reached or
        /// answers with an error status.
        /// </summary>
        public static string DoPost(string url, string content)
        {
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(content, Encoding.UTF8, "application/json") })
                using (var response = Client.Send(request))
                {
                    response.EnsureSuccessStatusCode();
                    return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("DoPost: " + ex.Message, LogMessageLevel.Info);
                return "";
            }
        }
    }
}
