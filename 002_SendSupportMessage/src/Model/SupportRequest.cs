/*
 * Sends a support message to the server and then hands the attachments to a separate uploader
 * process. SendRequest posts the request JSON and reads the created issue id from the answer. It
 * then writes one upload job per attachment into a temp JSON file, starts the uploader with that
 * file's path and the UI culture id, and shuts the application down. A connection or server
 * failure throws before any file or process is touched.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SendSupportMessage.Controller;
using SendSupportMessage.Utils;
using SendSupportMessageLocalization.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace SendSupportMessage.Model
{
    public class SupportRequest : Request
    {
        /// <summary>
        /// This value is static, so one minimum is shared by all requests. IsValidMessage needs at
        /// least this many characters: 49 fails and 50 passes.
        /// </summary>
        public static int MessageMinLength { get; set; } = 50;

        public bool CrashReport { get; set; }   //признак отчета об ошибке

        public string Message { get; set; }

        public List<AttachedFile> AttachedFilesList { get; set; }



        /// <summary>
        /// This overload includes project archives in the upload.
        /// </summary>
        public void SendRequest()
        {
            SendRequest(true);
        }


        public void SendRequest(bool sendProject)
        {
            Logger.Log("start SendRequest", LogMessageLevel.Info);
            string supportRequestContent = GetSupportRequestContent();
            Logger.Log("server url: " + PublicConstants.UrlApiPublic, LogMessageLevel.Info);
            string respond = RequestSender.DoPost(PublicConstants.UrlApiPublic, supportRequestContent);
            Logger.Log("server answer: " + respond, LogMessageLevel.Info);

            // Throwing here skips the upload and leaves the application open.
            if (respond.Length == 0)
            {
                throw new Exception(Strings.MsgConnectionError);
            }


            string issue = GetCreatedJiraIssue(respond);
            Logger.Log("issue: " + issue, LogMessageLevel.Info);
            // A null id means the server reported failure, and ids of four characters or fewer are
            // rejected as well.
            if ((issue == null) || (issue.Length <= 4))
            {
                throw new Exception(Strings.MsgServerError);
            }

            //если все нормально, значит заявка создана и есть id,
            //можно отправлять файлы

            List<OutputUploadingTask> outputUploadingTaskList = new List<OutputUploadingTask>();
            foreach (AttachedFile attachedFile in AttachedFilesList)
            {
                // With sendProject false, files whose names end in project.zip are left out, and
                // every other attachment is uploaded.
                if (sendProject || !attachedFile.IsProjectFile())
                {
                    // Each job's target is the created issue id behind a fixed prefix.
                    outputUploadingTaskList.Add(new OutputUploadingTask(attachedFile.InputUploadingTask, "jira:" + issue));
                }
            }

            var fileUploaderOutputParameters = new FileUploaderOutputParameters(App.ServerURL, outputUploadingTaskList);
            string content = JsonConvert.SerializeObject(fileUploaderOutputParameters);

            string uploadingTaskTempFilePath = Common.GetUploadingTaskTempFilePath();
            Logger.Log("argumentsFilePath: " + uploadingTaskTempFilePath, LogMessageLevel.Info);

            File.WriteAllText(uploadingTaskTempFilePath, content, Encoding.UTF8);

            // The uploader sits next to the application folder. For example, an entry assembly in
            // D:\App\bin gives D:\App\SCFileUploader\SCFileUploader.exe.
            string basePath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            Logger.Log("basePath: " + basePath, LogMessageLevel.Info);
            string parentDir = Directory.GetParent(basePath).FullName;
            Logger.Log("parentDir: " + parentDir, LogMessageLevel.Info);
            string fileUploaderExePath = parentDir + "\\" + PublicConstants.SCFILEUPLOADER_EXE_FILENAME;
            Logger.Log("SCFileUploader.exe path: " + fileUploaderExePath, LogMessageLevel.Info);

            if (File.Exists(fileUploaderExePath))
            {
                if (File.Exists(uploadingTaskTempFilePath))
                {
                    // The job file path is quoted so spaces in it survive. The process runs on its
                    // own and is not awaited.
                    Process.Start(fileUploaderExePath, "\"" + uploadingTaskTempFilePath + "\"" + " /lcid=" + App.AppCultureInfo.LCID.ToString());
                }
                else
                {
                    Logger.Log("argumentsFile is not exist", LogMessageLevel.Info);
                }
            }
            else
            {
                Logger.Log("SCFileUploader.exe is not exist", LogMessageLevel.Info);
            }

            // Reached even when the uploader or the job file is missing, in which case the problem
            // is only logged.
            App.ShutDown(false);
        }

        public bool IsValidMessage()
        {
            return ((Message != null) && (Message.Length >= MessageMinLength));
        }



        /// <summary>
        /// Uses the same {cmd, value} envelope as the postprocessor request, adding the message,
        /// the request type and the crash flag.
        /// </summary>
        private string GetSupportRequestContent()
        {
            string cmd = "sendSupportMessagePublic_v2";

            JObject tmp1 = new JObject
            {
                {"appName", AppName },
                {"appVersion", AppVersion },
                {"distribId", DistribId },
                {"revision", Revision },
                {"licId", LicId },
                {"replyTo", Email},
                {"setMailDefault", false},
                {"message", Message}, 
                {"requestType", Type.ToString()},
                {"crashReport", CrashReport}
            };

            JObject tmp2 = new JObject
            {
                { "cmd", cmd},
                {"value", tmp1},
            };

            return tmp2.ToString();
        }


        /// <summary>
        /// Parses the answer as JSON and takes the id from "value" only when "success" is true.
        /// Otherwise it returns null, which SendRequest rejects.
        /// </summary>
        private string GetCreatedJiraIssue(string serverAnswer)
        {
            string result = null;
            JObject tmp = JObject.Parse(serverAnswer);
            if ((bool)tmp["success"])
            {
                result = (string)tmp["value"];
            }

            return result;
        }

    }
}
