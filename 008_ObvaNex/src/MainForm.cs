/*
 * Runs one HTTP transfer for a hidden helper process and reports its progress and outcome to
 * another window through posted Windows messages. Program first sets the message ids, target
 * window handle, parameter id and output file name through the public properties, then calls one
 * transfer method. Each transfer path ends by setting Success and then Completed, and Program
 * polls those two flags. WndProc listens for a stop message that cancels a running download.
 * Request bodies are read from files through Protector.Decrypt and replies are written through
 * Protector.Encrypt, each keyed by that file's name without extension.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ObvaNex
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Last known percentage. The WebClient progress handlers copy each reported value into it,
        /// and the synchronous and HttpClient methods set it to 100 when they end.
        /// </summary>
        private int progress;
        /// <summary>
        /// Set once a transfer path has ended, whether it succeeded or failed; Program's wait loop
        /// stops when it sees this flag.
        /// </summary>
        private bool completed;
        private bool success;
        /// <summary>
        /// Window message numbers supplied by Program from the parameter file. A value of 0 turns
        /// off the messages that depend on it, because each post is guarded by a check for values
        /// above 0.
        /// </summary>
        private int progressMessageId;
        private int successMessageId;
        private int clientHandleMessageId;
        private int stopDownloadingeMessageId;
        /// <summary>
        /// Target window handle stored as an int; it is converted to an IntPtr for each PostMessage
        /// call.
        /// </summary>
        private int progressMessageHandle;
        /// <summary>
        /// Sent as wParam in every message this form posts, so the receiving window can tell which
        /// transfer a message belongs to. WndProc also requires it to match before it cancels
        /// anything.
        /// </summary>
        private int progressMessageParamId;
        /// <summary>
        /// Partial output file removed by the completion handlers after a cancelled or failed
        /// download; Program sets it to the configured output file.
        /// </summary>
        private string outputFileName = "";
        /// <summary>
        /// WebClient from the latest startDownload or startUpload call, kept in a field so WndProc
        /// can cancel it.
        /// </summary>
        private WebClient client;
        /// <summary>
        /// Created by startDownloadNew; WndProc cancels it to stop the streamed download.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        public MainForm()
        {
            InitializeComponent();
        }



        /// <summary>
        /// Win32 PostMessage queues a message for another window and returns without waiting for it
        /// to be handled, so progress reports do not hold up the transfer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, UInt32 Msg, int wParam, int lParam);

        /// <summary>
        /// Plain accessors over the fields above. Program assigns all six of them before it starts
        /// a transfer.
        /// </summary>
        public int ProgressMessageId { get { return progressMessageId; } set { progressMessageId = value; } }
        public int ProgressMessageHandle { get { return progressMessageHandle; } set { progressMessageHandle = value; } }
        public int ProgressMessageParamId { get { return progressMessageParamId; } set { progressMessageParamId = value; } }
        public int SuccessMessageId { get { return successMessageId; } set { successMessageId = value; } }

        public int ClientHandleMessageId { get { return clientHandleMessageId; } set { clientHandleMessageId = value; } }
        public int StopDownloadingeMessageId { get { return stopDownloadingeMessageId; } set { stopDownloadingeMessageId = value; } }

        public bool Completed
        {
            get => completed;
            set => completed = value;
        }

        public bool Success
        {
            get => success;
            set => success = value;
        }

        /// <summary>
        /// Read by the completion handlers to find the file to delete after a cancellation or
        /// failure.
        /// </summary>
        public string OutputFileName
        {
            get => outputFileName;
            set => outputFileName = value;
        }


        /// <summary>
        /// Handles the stop request from the receiving window. A message numbered
        /// StopDownloadingeMessageId with lParam -1 and wParam equal to ProgressMessageParamId
        /// cancels whichever download is in progress.
        /// </summary>
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == stopDownloadingeMessageId) // Check if a custom message is received.
            {
                // lParam carries the status and wParam the transfer id, the same order this form
                // uses when it posts its own messages.
                int status = (int)m.LParam;
                int id = (int)m.WParam;

                if (status == -1 && id == ProgressMessageParamId)
                {
                    // The null-conditional calls make this a no-op when no WebClient or token
                    // source has been created yet, as in the get and post modes.
                    client?.CancelAsync(); // Cancel the download.
                    cancellationTokenSource?.Cancel();
                }
            }

            // Every message, the stop message included, still reaches the base handler so normal
            // form processing continues.
            base.WndProc(ref m); // Call the base class implementation.
        }

        /// <summary>
        /// Starts an event-driven WebClient download on a new thread and returns at once. Progress
        /// and completion arrive through client_ProgressChanged and client_Completed, which post
        /// messages and set Completed.
        /// </summary>
        public void startDownload(string url, string file)
        {
            var thred = new Thread(() => 
            {
                // Stored in the shared field so a stop message handled by WndProc can cancel this
                // client.
                client = new WebClient();
                client.DownloadProgressChanged += client_ProgressChanged;
                client.DownloadFileCompleted += client_Completed;

                // DownloadFileAsync returns immediately, so the thread ends soon after; the two
                // event handlers do the rest of the work.
                client.DownloadFileAsync(new Uri(url), file);
            });

            thred.Start();
        }

        /// <summary>
        /// Upload counterpart of startDownload; it uses the same shared client field and the same
        /// completion handler.
        /// </summary>
        public void startUpload(string url, string file)
        {
            var thred = new Thread(() =>
            {
                client = new WebClient();
                client.UploadProgressChanged += client_ProgressChanged;
                client.UploadFileCompleted += client_Completed;

                // Sends the local file's bytes. client_Completed reads only the cancel and error
                // state, so the server's reply is not stored.
                client.UploadFileAsync(new Uri(url), file);
            });

            thred.Start();
        }

        /// <summary>
        /// Synchronous JSON POST. It decrypts the input file using its own base name as the key,
        /// sends the text as the request body, and stores the reply encrypted with the output
        /// file's base name as the key. Any exception along the way leaves Success false.
        /// </summary>
        public void doPost(string url, string inputFile, string outputFile)
        {
            try
            {
                byte[] rawbytes = File.ReadAllBytes(inputFile);
                // Example: for the input file req.dat the key is "req". A failed integrity check
                // returns an empty array, which becomes an empty request body.
                byte[] tempBytes = Protector.Decrypt(rawbytes, Path.GetFileNameWithoutExtension(inputFile));
                string stringData = System.Text.Encoding.UTF8.GetString(tempBytes);
                WebClient webClient = new WebClient();
                webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                webClient.Encoding = System.Text.Encoding.UTF8;
                // UploadString posts by default and blocks until the reply arrives. A non-success
                // status throws a WebException, which the catch below turns into Success false.
                string data = webClient.UploadString(url, stringData);

                tempBytes = System.Text.Encoding.UTF8.GetBytes(data);
                rawbytes = Protector.Encrypt(tempBytes, Path.GetFileNameWithoutExtension(outputFile));
                File.WriteAllBytes(outputFile, rawbytes);
                Success = true;
            }
            catch (Exception ex)
            {
                Success = false;
            }
            // Set after the try/catch so the caller's wait loop stops on both outcomes.
            Completed = true;
            progress = 100;
        }

        /// <summary>
        /// Synchronous GET that saves the response text to outputFile, encrypted with the output
        /// file's base name as the key.
        /// </summary>
        public void doGet(string url, string outputFile)
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.Encoding = System.Text.Encoding.UTF8;
                    // Blocks until the whole body is read; failures are handled by the catch
                    // below.
                    string data = webClient.DownloadString(url);
                    var outdata = Protector.Encrypt(System.Text.Encoding.UTF8.GetBytes(data), Path.GetFileNameWithoutExtension(outputFile));
                    File.WriteAllBytes(outputFile, outdata);
                }
                Success = true;
            }
            catch (Exception ex)
            {
                Success = false;
            }

            Completed = true;
            progress = 100;
        }

        /// <summary>
        /// Upload progress handler. It stores the percentage and, when a target window and message
        /// id are set, posts it as lParam with ProgressMessageParamId as wParam.
        /// </summary>
        private void client_ProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            progress = e.ProgressPercentage;
            if (ProgressMessageHandle > 0 && ProgressMessageId > 0)
            {
                PostMessage(new System.IntPtr(Convert.ToInt32(ProgressMessageHandle)), (uint)ProgressMessageId, ProgressMessageParamId, progress);
            }
        }
        /// <summary>
        /// Same as the upload overload, but for download progress events.
        /// </summary>
        private void client_ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progress = e.ProgressPercentage;
            if (ProgressMessageHandle > 0 && ProgressMessageId > 0)
            {
                PostMessage(new System.IntPtr(Convert.ToInt32(ProgressMessageHandle)), (uint)ProgressMessageId, ProgressMessageParamId, progress);
            }
        }

        /// <summary>
        /// Completion handler for both WebClient transfers. It posts SuccessMessageId with lParam
        /// 200 on success, 300 after a cancellation and 500 on any other error, then sets
        /// Completed.
        /// </summary>
        private void client_Completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                Success = false;
                if (ProgressMessageHandle > 0 && SuccessMessageId > 0)
                {
                    var handle = new System.IntPtr(Convert.ToInt32(ProgressMessageHandle));
                    if(e.Cancelled)
                    {
                        try 
                        {
                            // The partial file is removed only when a target window is configured,
                            // because this block sits inside the handle check. A failed delete is
                            // swallowed so the cancellation notice is still posted.
                            if (File.Exists(OutputFileName))    
                            {
                                File.Delete(OutputFileName);
                            }
                        }catch(Exception ex) { }
                        PostMessage(handle, (uint)SuccessMessageId, ProgressMessageParamId, 300);
                    }
                    else 
                    {
                        PostMessage(handle, (uint)SuccessMessageId, ProgressMessageParamId, 500);
                    }
                }
            }
            else
            {
                Success = true;
                if (ProgressMessageHandle > 0 && SuccessMessageId > 0)
                {
                    PostMessage(new System.IntPtr(Convert.ToInt32(ProgressMessageHandle)), (uint)SuccessMessageId, ProgressMessageParamId, 200);
                }
            }
            // Set last, after Success and the messages, so the polling loop reads the final
            // Success value.
            Completed = true;
        }

        /// <summary>
        /// Tells the receiving window this form's handle (as lParam) so that window can post the
        /// stop message back. Reading this.Handle creates the window handle if it does not exist
        /// yet, and WndProc needs it to receive anything. The message is sent only when a target
        /// window and a progress message id are set.
        /// </summary>
        public void client_SendHandle()
        {
            var Handle = this.Handle;
            if (ProgressMessageHandle > 0 && ProgressMessageId > 0)
            {
                PostMessage(new System.IntPtr(Convert.ToInt32(ProgressMessageHandle)),
                        (uint)ClientHandleMessageId, ProgressMessageParamId, Handle.ToInt32());
            }
        }

        /// <summary>
        /// Like doGet, but it adds a Bearer authorization header when a token is given and writes
        /// the raw response to the console before encrypting it.
        /// </summary>
        internal void doGetNew(string url, string token, string outputFile)
        {
            try
            {
                using (WebClient webClient = new System.Net.WebClient())
                {
                    webClient.Encoding = System.Text.Encoding.UTF8;
                    // A null or empty token means the request is sent without an Authorization
                    // header.
                    if (token != null && token.Length > 0)
                    {
                        webClient.Headers[System.Net.HttpRequestHeader.Authorization] = "Bearer " + token;
                    }
                    webClient.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                    string data = webClient.DownloadString(url);
                    Console.Write("Output : " + data+" ");
                    var outdata = Protector.Encrypt(System.Text.Encoding.UTF8.GetBytes(data), Path.GetFileNameWithoutExtension(outputFile));
                    File.WriteAllBytes(outputFile, outdata);
                    Success = true;
                }
            }
            catch (Exception ex)
            {
                Success = false;
            }

            Completed = true;
            progress = 100;
        }
        /// <summary>
        /// HttpClient form of doGetNew. EnsureSuccessStatusCode turns any non-2xx status into an
        /// exception, so an error reply is not written to the output file and Success ends false.
        /// </summary>
        internal async Task doGetNewHttpClient(string url, string token, string outputFile)
        {
            
            try
            {
                using (var httpClient = new HttpClient())
                {
                    if (token != null && token.Length > 0)
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                        "Bearer", token);
                    }
                    // Asks the server for a JSON response.
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    var response = await httpClient.GetAsync(url);
                    response.EnsureSuccessStatusCode();
                    var data = await response.Content.ReadAsStringAsync();
                    Console.Write("Output : " + data+" ");
                    var outdata = Protector.Encrypt(System.Text.Encoding.UTF8.GetBytes(data), Path.GetFileNameWithoutExtension(outputFile));
                    File.WriteAllBytes(outputFile, outdata);
                    Success = true;
                }
            }
            catch (Exception ex)
            {
                Success = false;
            }
            Completed = true;
            progress = 100;
        }


        /// <summary>
        /// Like doPost, with an optional Bearer token and console echo of the reply.
        /// </summary>
        internal void doPostNew(string url, string token, string inputFile, string outputFile)
        {
            try
            {
                byte[] rawbytes = System.IO.File.ReadAllBytes(inputFile);
                byte[] tempBytes = Protector.Decrypt(rawbytes, Path.GetFileNameWithoutExtension(inputFile));
                string stringData = System.Text.Encoding.UTF8.GetString(tempBytes);
                using (WebClient webClient = new System.Net.WebClient())
                {
                    webClient.Encoding = System.Text.Encoding.UTF8;
                    if (token != null && token.Length > 0)
                    {
                        webClient.Headers[System.Net.HttpRequestHeader.Authorization] = "Bearer " + token;
                    }
                    webClient.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                    string data = webClient.UploadString(url, stringData);
                    Console.Write("Output : " + data+" ");
                    tempBytes = System.Text.Encoding.UTF8.GetBytes(data);
                    rawbytes = Protector.Encrypt(tempBytes, Path.GetFileNameWithoutExtension(outputFile));
                    System.IO.File.WriteAllBytes(outputFile, rawbytes);
                    Success = true;
                }
            }
            catch (Exception ex)
            {
                Success = false;
            }

            Completed = true;
            progress = 100;
        }
        /// <summary>
        /// HttpClient form of doPostNew. It decrypts the input file, posts it as UTF-8 JSON
        /// content, checks the status and writes the encrypted reply to outputFile.
        /// </summary>
        internal async Task doPostNewHttpClient(string url, string token, string inputFile, string outputFile)
        {
            try
            {
                byte[] rawbytes = System.IO.File.ReadAllBytes(inputFile);
                byte[] tempBytes = Protector.Decrypt(rawbytes, Path.GetFileNameWithoutExtension(inputFile));
                string stringData = System.Text.Encoding.UTF8.GetString(tempBytes);

                using (var httpClient = new HttpClient())
                {
                    if (token != null && token.Length > 0)
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                        "Bearer", token);
                    }
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    // Sets the body's content type to application/json with UTF-8 encoding.
                    var stringContent = new StringContent(stringData, System.Text.Encoding.UTF8, "application/json");
                    var response = await httpClient.PostAsync(url, stringContent);
                    response.EnsureSuccessStatusCode();
                    var data = await response.Content.ReadAsStringAsync();
                    Console.Write("Output : " + data + " ");
                    tempBytes = System.Text.Encoding.UTF8.GetBytes(data);
                    rawbytes = Protector.Encrypt(tempBytes, Path.GetFileNameWithoutExtension(outputFile));
                    System.IO.File.WriteAllBytes(outputFile, rawbytes);
                    Success = true;
                }
            }
            catch (Exception ex)
            {
                Success = false;
            }

            Completed = true;
            progress = 100;
        }
        /// <summary>
        /// Sends the input file unencrypted as a multipart form field named "file", under its own
        /// file name, and stores the encrypted reply in outputFile. Unlike startUpload it posts no
        /// progress or completion messages, so Program learns the result only through Success and
        /// Completed.
        /// </summary>
        public async Task startUploadNew(string url, string token, string file, string outputFile)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    if (token != null && token.Length > 0)
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                        "Bearer", token);
                    }
                    using (var content = new MultipartFormDataContent())
                    {
                        // The file is read from this stream while the request is being sent.
                        var files = new StreamContent(File.OpenRead(file));
                        content.Add(files, "file", Path.GetFileName(file));
                        using (var response = await httpClient.PostAsync(url, content))
                        {
                            response.EnsureSuccessStatusCode();
                            var data = await response.Content.ReadAsStringAsync();
                            var outdata = Protector.Encrypt(System.Text.Encoding.UTF8.GetBytes(data), Path.GetFileNameWithoutExtension(outputFile));
                            File.WriteAllBytes(outputFile, outdata);
                            Success = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Success = false;
            }

            Completed = true;
            progress = 100;
        }

        /// <summary>
        /// Streams a GET into outputFile through DownloadFileAsync. A Bearer token is added when
        /// one is given.
        /// </summary>
        public async Task startDownloadNew(string url, string token, string outputFile)
        {
            using (var httpClient = new HttpClient())
            {
                if (token != null && token.Length > 0)
                {
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                    "Bearer", token);
                }
                // Create a cancellation token source
                cancellationTokenSource = new CancellationTokenSource();

                try
                {
                    // Start the download operation with the cancellation token
                    await DownloadFileAsync(httpClient, url, outputFile, cancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation occurred
                }
            }
        }

        /// <summary>
        /// Reads the response in 8 KB chunks, writes each chunk to destination and posts throttled
        /// progress, then reports through OnCompleted. A cancellation and any other exception both
        /// end in OnCompleted(true).
        /// </summary>
        private async Task DownloadFileAsync(HttpClient httpClient, string url, string destination, CancellationToken cancellationToken)
        {
            try
            {
                // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                // streamed rather than buffered in memory first.
                using (HttpResponseMessage response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    response.EnsureSuccessStatusCode();

                    // -1 marks an unknown length; in that case no progress is reported.
                    long totalBytes = response.Content.Headers.ContentLength ?? -1;
                    long totalRead = 0;
                    byte[] buffer = new byte[8192];

                    // FileMode.Create replaces any existing file at destination.
                    using (FileStream fileStream = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                    {
                        int? percentage = null;
                        int read;
                        while ((read = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            // Checked after each read, so a cancellation takes effect within one
                            // chunk.
                            cancellationToken.ThrowIfCancellationRequested();
                            await fileStream.WriteAsync(buffer, 0, read);
                            totalRead += read;

                            if (totalBytes != -1)
                            {
                                // Example: 300,000 of 1,000,000 bytes read gives 30.0.
                                double val = (double)totalRead / totalBytes * 100.0;
                                if(percentage != null)
                                {
                                    // Throttles reports. After the first one, a new report goes
                                    // out only when the value exceeds the last reported whole
                                    // percentage by more than 1. With a last report of 30, a value
                                    // of 31.0 is skipped and 31.2 is reported as 31.
                                    if(!((val - (percentage ?? 0))>1))
                                    {
                                        continue;
                                    }
                                }
                                // The cast truncates, so 99.9 is reported as 99.
                                percentage = (int)val;
                                // Report progress to the calling window
                                OnProgressChanged(percentage.Value);
                            }
                        }
                    }

                    // Reached only after the whole body has been read without an exception.
                    OnCompleted(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation occurred
                OnCompleted(true);
            }
            catch (Exception ex)
            {
                // An error occurred during the download
                OnCompleted(true);
            }
        }

        /// <summary>
        /// Posts a percentage as lParam, but only when a target window and a progress message id
        /// are set.
        /// </summary>
        private void OnProgressChanged(int progressPercentage)
        {
            if (ProgressMessageHandle > 0 && ProgressMessageId > 0)
            {
                PostMessage(new System.IntPtr(Convert.ToInt32(ProgressMessageHandle)),
                    (uint)ProgressMessageId,
                    ProgressMessageParamId,
                    progressPercentage);
            }
        }

        /// <summary>
        /// Unlike client_Completed, every failure here is reported with lParam 300 and
        /// OutputFileName is deleted, both only when a window is configured. Success posts 200.
        /// Completed is set on both paths.
        /// </summary>
        private void OnCompleted(bool isError)
        {
            if (isError)
            {
                Success = false;
                if (ProgressMessageHandle > 0 && SuccessMessageId > 0)
                {
                    var handle = new System.IntPtr(Convert.ToInt32(ProgressMessageHandle));
                    
                        try
                        {
                            if (File.Exists(OutputFileName))
                            {
                                File.Delete(OutputFileName);
                            }
                        }
                        catch (Exception ex) { }
                        PostMessage(handle, (uint)SuccessMessageId, ProgressMessageParamId, 300);
                    
                }
            }
            else
            {
                Success = true;
                if (ProgressMessageHandle > 0 && SuccessMessageId > 0)
                {
                    PostMessage(new System.IntPtr(Convert.ToInt32(ProgressMessageHandle)),
                        (uint)SuccessMessageId,
                        ProgressMessageParamId,
                        200);
                }
            }
            Completed = true;
        }
    }
}
