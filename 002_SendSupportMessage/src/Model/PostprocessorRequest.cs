/*
 * Sends a postprocessor request that describes the user's machines. It packs the shared request
 * fields and a text rendering of MachineList into a JSON command and posts it to the public API.
 */
using Newtonsoft.Json.Linq;
using SendSupportMessage.Model.Presenters.EnumPresenters;
using SendSupportMessage.Utils;
using SendSupportMessageLocalization.Properties;
using System;
using System.Collections.Generic;

namespace SendSupportMessage.Model
{
    public class PostprocessorRequest : Request
    {
        public List<Machine> MachineList { get; set; }


        /// <summary>
        /// Any non-empty response counts as success and closes the application; its content is not
        /// inspected. An empty response throws, so the caller can report a connection error.
        /// </summary>
        public void SendRequest()
        {
            string postprocessorRequestContent = GetPostprocessorRequestContent();

            string respond = RequestSender.DoPost(PublicConstants.UrlApiPublic, postprocessorRequestContent);

            if (respond.Length == 0)
            {
                throw new Exception(Strings.MsgConnectionError);
            }
            else
            {
                App.ShutDown(false);
            }
        }

        /// <summary>
        /// Wraps the fields in a {cmd, value} envelope. These key names and the command string are
        /// exactly what the server receives.
        /// </summary>
        private string GetPostprocessorRequestContent()
        {
            string cmd = "SendPostprocessorRequestPublic";

            JObject tmp1 = new JObject
            {
                {"apikey", PublicConstants.APIKEY_POSTPROCESSOR_REQUEST },
                {"licId", LicId},
                {"replyTo", Email},
                {"appName", AppName},
                {"appVersion", AppVersion},
                {"distribId", DistribId},
                {"revision", Revision},
                {"taskText", GetTaskText() }
            };

            JObject tmp2 = new JObject
            {
                { "cmd", cmd},
                {"value", tmp1},
            };

            return tmp2.ToString();
        }


        /// <summary>
        /// Builds one numbered block per machine with Russian labels and joins the blocks with
        /// CRLF, with no trailing line break; an empty list gives "". For example, two machines
        /// give "1. ..." then CRLF and "2. ...", with each parameter on its own line indented four
        /// spaces. MachineList and each MachineParameterList must be non-null.
        /// </summary>
        private string GetTaskText()
        {
            string fullMessage = "";
            string endLine = "\r\n";

            foreach (Machine machine in MachineList)
            {
                int number = MachineList.IndexOf(machine) + 1;

                string machineParams = "";
                foreach (Machine.MachineParameter keyValue in machine.MachineParameterList)
                {
                    machineParams += endLine + "    " + keyValue.ToString();
                }

                string oneMachineMessage = number.ToString() 
                    + ". Тип станка: " + new MachineTypePresenter(machine.MType).ToString()
                    + endLine + "Наименование: " + machine.MachineName
                    + endLine + "Стойка ЧПУ: " + machine.CncName
                    + endLine + "Комментарий: " + machine.Comment
                    + endLine + "Параметры: " + machineParams;

                if (number == 1)
                {
                    fullMessage = oneMachineMessage;
                }
                else
                {
                    fullMessage += endLine + oneMachineMessage; 
                }
            }

            return fullMessage;
        }

    }
}
