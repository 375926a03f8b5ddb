/*
 * Wraps the shared HttpClient for network tasks: saving a text file, streaming a binary download
 * with retries and progress events, requesting a temporary download link from a JSON API, reading
 * a remote size with HEAD, probing a URL for a control string, and posting statistics.
 * ProgressChanged is static, so every subscriber hears about every download in the process. Most
 * methods wrap failures in a general Exception that keeps the original as InnerException.
 */
using CommonLibrary.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CommonLibrary.Services
{
    public class WebService
    {
        private static readonly HttpClient HttpClient = HttpClientSingleton.GetClient();

        /// <summary>
        /// Receives the running byte total of the current attempt, not a percentage.
        /// </summary>
        public delegate void ProgressChangedHandler(long totalBytesDownloaded); 

        public static event ProgressChangedHandler ProgressChanged;

        public static async Task DownloadTextFileAsync(string url, string filePath)
        {
            string response;
            HttpResponseMessage httpResponse;

            try
            {
                 httpResponse = await HttpClient.GetAsync(url);
                // A non-success status throws before the body is read, so nothing is written in
                // that case.
                response = await httpResponse.EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                File.WriteAllText(filePath, response);
            }
            catch (Exception e)
            {
                throw new Exception($"Failed to download or write text file", e);
            }
        }

        public static async Task DownloadFileWithProgressAsync(string url, string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            int retries = 0;
            bool isDownload = false;

            // Allows up to three attempts; isDownload ends the loop after a complete one.
            while (retries < 3 && isDownload == false)
            {
                try
                {
                    // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                    // instead of buffered in memory.
                    using (HttpResponseMessage response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                    {
                        response.EnsureSuccessStatusCode();

                        using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                        {
                            long totalBytesRead = 0;
                            long readCount = 0;
                            byte[] buffer = new byte[8192];
                            bool isMoreToRead = true;

                            // FileMode.Create truncates the file, so each retry rewrites it from
                            // the start, and the counters restart at zero.
                            using (FileStream fileStream = new FileStream(filePath, FileMode.Create,
                                FileAccess.Write, FileShare.None, 8192, true))
                            {

                                do
                                {
                                    int bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                                    if (bytesRead == 0)
                                    {
                                        isMoreToRead = false;
                                        continue;
                                    }


                                    await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);

                                    totalBytesRead += bytesRead;
                                    readCount += 1;

                                    // Reports every tenth read. Each read returns at most 8192
                                    // bytes, so events come at most every 81920 bytes; with 25
                                    // reads, events follow reads 10 and 20.
                                    if (readCount % 10 == 0)
                                    {
                                        TriggerProgressChanged(totalBytesRead);
                                    }

                                } while (isMoreToRead);

                            }

                            // A final event after the file is closed carries the full total, even
                            // for downloads of fewer than ten reads.
                            TriggerProgressChanged(totalBytesRead);
                        }
                    }

                    isDownload = true;
                }
                catch (Exception e)
                {
                    // Cancellation also lands here and counts as a failed attempt.
                    retries++;

                    if(retries == 3)
                    {
                        throw new Exception($"Failed to download file after {3} attempts, " +
                        $"url - {url}, filePath - {filePath}", e);
                    }

                    // The delay observes the same token, so cancelling between attempts ends the
                    // method with a cancellation exception.
                    await Task.Delay(500, cancellationToken);
                }
            }

        }

        private static void TriggerProgressChanged(long totalBytesRead)
        {
            ProgressChanged?.Invoke(totalBytesRead);
        }


        public static async Task<string> GenerateTempLinkAsync(string linkGeneratorKey, string apiPublicUrl, string container, string path)
        {
            string response = "";

            // Serialised as
            // {"function":"GetSimpleLink","parameters":{"key":...,"blobContainerName":...,"path":...}}.
            var requestBody = new
            {
                function = "GetSimpleLink",
                parameters = new
                {
                    key = linkGeneratorKey,
                    blobContainerName = container,
                    path = path
                }
            };


            try
            {
                var request = JsonConvert.SerializeObject(requestBody);

                var data = new StringContent(request, Encoding.UTF8, "application/json");

                var httpResponse = await HttpClient.PostAsync(apiPublicUrl, data);

                response = await httpResponse.EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                // The reply must be a JSON object whose values are strings. A missing "value"
                // entry throws KeyNotFoundException, which is wrapped below together with the raw
                // response.
                var jobject = JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
                return jobject["value"];
            }
            catch(Exception e)
            {
                throw new Exception($"Error during link generation, path - {path}, response - {response}" , e);
            }
        }

        public static async Task<long?> GetRemoteModuleSize(string moduleUrl)
        {
            var request = new HttpRequestMessage(HttpMethod.Head, moduleUrl);
            using (var response = await HttpClient.SendAsync(request))
            {
                response.EnsureSuccessStatusCode();
                // Null when the server sends no Content-Length. A non-success status throws
                // unwrapped.
                return response.Content.Headers.ContentLength;
            }
        }

        public static async Task<bool> InsideOfficeCheck(string url, string controlValue)
        {
            try
            {
                var officepng = await HttpClient.GetStringAsync(url);

                // True only when the fetched text contains controlValue; any error, including an
                // unreachable URL, yields false.
                if (officepng.Contains(controlValue))
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }

            return false;
        }


        public static async Task<string> SendInfoForStatistics(string apiPublicUrl, string content)
        {
            string response = string.Empty;

            try
            {
                // content is posted as-is and must already be JSON text.
                var data = new StringContent(content, Encoding.UTF8, "application/json");

                var httpResponse = await HttpClient.PostAsync(apiPublicUrl, data);

                response = await httpResponse.EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                return response;
            }
            catch(Exception e)
            {
                throw new Exception($"Failed to send info for statistics, response string - {response}", e);
            }
        }

    }
}
