/*
 * Entry point of a windowless helper that performs one HTTP transfer described by an encrypted INI
 * file passed as its only argument. It decrypts the file with its base name as the key, reads the
 * [Params] section and validates the mode and required paths. It then copies the message settings
 * onto a hidden MainForm and starts the matching transfer. After that it polls the form's
 * Completed and Success flags while pumping messages, until the transfer finishes or the timeout
 * expires. The exit code is 0 only on a reported success and 10 otherwise, and a parameter file
 * that was found is deleted whatever the outcome.
 */
using IniParser.Parser;
using IniParser;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;

namespace ObvaNex
{
    static class Program
    {
        /// <summary>
        /// unknown is the starting value; only the eight names matched below select another mode.
        /// </summary>
        enum Mode { download, upload, post, get, unknown, postnew, getnew, uploadnew, downloadnew }

        /// <summary>
        /// Windows Forms requires a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Show is not called. The form exists to own a window handle that can receive the
                // stop message.
                var form = new MainForm();
                form.WindowState = FormWindowState.Minimized;
                form.ShowInTaskbar = false;

                int exitCode = 0;
                // Exactly one argument is required; any other count exits with 10.
                if (args.Length == 1)
                {
                    var fileName = args[0];
                    if (File.Exists(fileName))
                    {
                        var parser = new FileIniDataParser();
                        try
                        {
                            // The key is the parameter file's base name, for example "job42" for
                            // job42.ini.
                            MemoryStream ms = new MemoryStream(Protector.Decrypt(File.ReadAllBytes(fileName), Path.GetFileNameWithoutExtension(fileName)));
                            StreamReader sr = new StreamReader(ms, Encoding.UTF8);
                            var data = parser.ReadData(sr);

                            if (data != null)
                            {
                                var modeTemp = data["Params"]["mode"];
                                var inputFileTemp = data["Params"]["inputFile"];
                                var outputFileTemp = data["Params"]["outputFile"];
                                var urlTemp = data["Params"]["url"];
                                // The timeout is in seconds, since the wait loop compares it with
                                // TotalSeconds. A missing or non-numeric value falls back to 300,
                                // because TryParse sets its out value to 0 on failure.
                                var timout = PublicConstants.DEFAULT_TIMEOUT;
                                if (!int.TryParse(data["Params"]["timeout"], out timout))
                                {
                                    timout = PublicConstants.DEFAULT_TIMEOUT;
                                }


                                var progress_message_id_temp = 0;
                                // An unparsable or missing value ends up 0, which MainForm treats
                                // as "do not post this message".
                                if (!int.TryParse(data["Params"]["progressMessageId"], out progress_message_id_temp))
                                {
                                    progress_message_id_temp = 0;
                                }
                                var success_message_id_temp = 0;
                                if (!int.TryParse(data["Params"]["successMessageId"], out success_message_id_temp))
                                {
                                    success_message_id_temp = 0;
                                }
                                var clientHandleMessageId_temp = 0;
                                if (!int.TryParse(data["Params"]["clientHandleMessageId"], out clientHandleMessageId_temp))
                                {
                                    clientHandleMessageId_temp = 0;
                                }


                                var stopDownloadingMessageId_temp = 0;
                                if (!int.TryParse(data["Params"]["stopDownloadingMessageId"], out stopDownloadingMessageId_temp))
                                {
                                    stopDownloadingMessageId_temp = 0;
                                }


                                var progress_message_handle_temp = 0;
                                if (!int.TryParse(data["Params"]["progressMessageHandle"], out progress_message_handle_temp))
                                {
                                    progress_message_handle_temp = 0;
                                }
                                var progress_message_param_id_temp = 0;
                                if (!int.TryParse(data["Params"]["progressMessageParamId"], out progress_message_param_id_temp))
                                {
                                    progress_message_param_id_temp = 0;
                                }
                                var tokenTemp = data["Params"]["token"];

                                // mode and url are required for every mode; if either is missing
                                // the program exits with 10 before any network call.
                                if (modeTemp == null || urlTemp == null)
                                {
                                    exitCode = 10;
                                    return exitCode; //invalid files
                                }
                                Mode mode = Mode.unknown;
                                // Matching ignores case through ToLower. The checks are separate
                                // ifs, but at most one can match because the names differ.
                                if (modeTemp.ToLower().Equals("download"))
                                {
                                    mode = Mode.download;
                                }
                                if (modeTemp.ToLower().Equals("upload"))
                                {
                                    mode = Mode.upload;
                                }
                                if (modeTemp.ToLower().Equals("get"))
                                {
                                    mode = Mode.get;
                                }
                                if (modeTemp.ToLower().Equals("post"))
                                {
                                    mode = Mode.post;
                                }

                                if (modeTemp.ToLower().Equals("getnew"))
                                {
                                    mode = Mode.getnew;
                                }
                                if (modeTemp.ToLower().Equals("postnew"))
                                {
                                    mode = Mode.postnew;
                                }
                                if (modeTemp.ToLower().Equals("uploadnew"))
                                {
                                    mode = Mode.uploadnew;
                                }
                                if (modeTemp.ToLower().Equals("downloadnew"))
                                {
                                    mode = Mode.downloadnew;
                                }

                                if (mode == Mode.unknown)
                                {
                                    exitCode = 10;
                                    return exitCode; //invalid files
                                }

                                // Required paths are checked here only for the download, get,
                                // upload and post modes.
                                if(mode == Mode.download || mode == Mode.get)
                                {
                                    if (outputFileTemp == null)
                                    {
                                        exitCode = 10;
                                        return exitCode; //invalid files
                                        
                                    }
                                }
                                if (mode == Mode.upload)
                                {
                                    if (inputFileTemp == null)
                                    {
                                        //invalid files
                                        exitCode = 10;
                                        return exitCode;
                                    }
                                }
                                if (mode == Mode.post)
                                {
                                    if (inputFileTemp == null || outputFileTemp == null)
                                    {
                                        //invalid files
                                        exitCode = 10;
                                        return exitCode;
                                    }
                                }

                                

                                // The message settings must be on the form before a transfer
                                // starts, because the handlers read them while it runs.
                                form.ProgressMessageHandle = progress_message_handle_temp;
                                form.ProgressMessageId = progress_message_id_temp;
                                form.SuccessMessageId = success_message_id_temp;
                                form.ClientHandleMessageId = clientHandleMessageId_temp;
                                form.StopDownloadingeMessageId = stopDownloadingMessageId_temp;
                                form.ProgressMessageParamId = progress_message_param_id_temp;
                                // Used by the completion handlers to remove a partial file after a
                                // cancellation or failure.
                                form.OutputFileName = outputFileTemp;

                                // download mode uses the streamed HttpClient path with no token,
                                // not the WebClient startDownload.
                                if (mode == Mode.download)
                                {
                                    // The handle is sent first so the receiving window can post a
                                    // stop message while the transfer runs.
                                    form.client_SendHandle();
                                    form.startDownloadNew(urlTemp, null, outputFileTemp);
                                }
                                if (mode == Mode.upload)
                                {
                                    form.client_SendHandle();
                                    form.startUpload(urlTemp, inputFileTemp);
                                }
                                // get and post run synchronously, so Completed is already true
                                // when the wait loop starts.
                                if (mode == Mode.get)
                                {
                                    form.doGet(urlTemp, outputFileTemp);
                                }

                                if (mode == Mode.post)
                                {
                                    form.doPost(urlTemp, inputFileTemp, outputFileTemp);
                                }

                                if (mode == Mode.getnew)
                                {
                                    // Started without await, so the code after its first await
                                    // runs while the wait loop below is active.
                                    form.doGetNewHttpClient(urlTemp, tokenTemp, outputFileTemp);
                                }

                                if (mode == Mode.postnew)
                                {
                                    form.doPostNewHttpClient(urlTemp, tokenTemp, inputFileTemp, outputFileTemp);
                                }

                                if (mode == Mode.uploadnew)
                                {
                                    form.client_SendHandle();
                                    form.startUploadNew(urlTemp, tokenTemp, inputFileTemp, outputFileTemp);
                                }

                                if (mode == Mode.downloadnew)
                                {
                                    form.client_SendHandle();
                                    form.startDownloadNew(urlTemp, tokenTemp, outputFileTemp);
                                }

                                // Preset to 10 so that running out of time leaves the failure code
                                // in place.
                                exitCode = 10; //timed out
                                var start = DateTime.Now;
                                var current = DateTime.Now;

                                // Polls every 10 ms, and DoEvents handles queued window messages,
                                // including the stop message that WndProc acts on. With the
                                // default timeout of 300 the loop gives up about 300 seconds after
                                // start.
                                while ((current - start).TotalSeconds < timout)
                                {
                                    current = DateTime.Now;

                                    // Success is read only after Completed is true, since every
                                    // path sets Success before Completed.
                                    if (form.Completed)
                                    {
                                        if(form.Success)
                                        {
                                            exitCode = 0;

                                        }
                                        else
                                        {
                                            exitCode = 10;
                                            
                                        }
                                        break;
                                    }

                                    //continue on next
                                    System.Threading.Thread.Sleep(10);
                                    Application.DoEvents();
                                }

                                
                            }
                            else
                            {
                                exitCode = 10;
                            }

                        }
                        catch (Exception e)
                        {
                            // Any exception while reading or decrypting the parameters, or while
                            // running a synchronous transfer, exits with 10.
                            exitCode = 10;
                        }
                        finally
                        {
                            // Runs on every path out of the try, the early returns included, so
                            // the parameter file is removed after a single attempt.
                            File.Delete(fileName);
                        }
                    }
                    else
                    {
                        exitCode = 10;
                    }
                }
                else
                {
                    exitCode = 10;
                }
                return exitCode;
            }
        }
    }
}
