/*
 * Builds one multipart request and posts it through a single shared HttpClient. The file part is a
 * custom HttpContent that copies the open file to the request stream in 81920-byte chunks and
 * reports the percent sent after each chunk. The answer's status alone decides the result.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ValvoNia.Model;

namespace ValvoNia.Controller
{
    /// <summary>
    /// Sends one file to the server's UploadSupportAttachment as multipart form data: the file
    /// (part "file"), its target and its hash, with the API key.
    /// </summary>
    public static class Uploader
    {
        /// <summary>
        /// With no timeout, a stalled upload ends only through the caller's token.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Reports the share sent, 0 to 100. True when the server accepted the file; a cancelled
        /// upload throws OperationCanceledException.
        /// </summary>
        public static async Task<bool> UploadAsync(string url, UploadingTask uploadingTask, IProgress<int> progress, CancellationToken token)
        {
            // The file must stay open until the response arrives, because FileContent reads it
            // while the request is being sent.
            using (var file = File.OpenRead(uploadingTask.FilePath))
            using (var content = new MultipartFormDataContent())
            {
                content.Add(new StringContent(PublicConstants.APIKEY_UPLOAD_SUPPORT_ATTACHMENT), "apikey");
                // A null target or hash is sent as an empty field rather than left out.
                content.Add(new StringContent(uploadingTask.Target ?? ""), "target");
                content.Add(new StringContent(uploadingTask.Hash ?? ""), "hash");
                content.Add(new FileContent(file, progress), "file", Path.GetFileName(uploadingTask.FilePath));
                // Network failures and cancellation throw from here; an error status from the
                // server only gives false.
                using (var response = await Client.PostAsync(url, content, token))
                {
                    return response.IsSuccessStatusCode;
                }
            }
        }

        private class FileContent : HttpContent
        {
            private readonly FileStream file;
            private readonly IProgress<int> progress;

            public FileContent(FileStream file, IProgress<int> progress)
            {
                this.file = file;
                this.progress = progress;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context, CancellationToken token)
            {
                var buffer = new byte[81920];
                long sent = 0;
                int read;
                while ((read = await file.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, read, token);
                    sent += read;
                    // Percent of the file's length, e.g. 40960 of 163840 bytes gives 25; Math.Max
                    // keeps a length of 0 from dividing by zero.
                    progress?.Report((int)(sent * 100 / Math.Max(file.Length, 1)));
                }
            }

            /// <summary>
            /// The overload without a token sends without any way to cancel.
            /// </summary>
            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                return SerializeToStreamAsync(stream, context, CancellationToken.None);
            }

            protected override bool TryComputeLength(out long length)
            {
                // Giving the length up front lets the multipart content work out its total length.
                length = file.Length;
                return true;
            }
        }
    }
}
