/*
 * Tests SendSupportMessage's request building, HTTP posting and validation without the WPF App.
 * Content calls a request's private content builder by reflection and parses the JSON it returns,
 * so the tests see exactly what would be posted without going through the sender that reads App.
 * RequestSender is driven against Loopback servers: one that answers normally, one that fails, and
 * a port where nothing listens. The presenter and Machine tests show that validation messages stay
 * empty until validation is switched on, and that ClearFields turns them off again.
 */
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using SendSupportMessage.Model;
using SendSupportMessage.Model.Presenters;
using SendSupportMessage.Utils;
using Xunit;

namespace Program.Tests
{
    // SendSupportMessage's classes that name App (the WPF application) can't be loaded here, so the
    // requests are read from their content builders (SendRequest reads the server address from App)
    // and the e-mail check (Request.IsValidEmail reads App) is not reached; the zipping runs in the
    // WPF pages.
    public class SupportMessageTests
    {
        /// <summary>
        /// Looks up a non-public instance method by name, invokes it with no arguments and parses
        /// its string result; a misspelt builder name makes GetMethod return null.
        /// </summary>
        private static JObject Content(object request, string builder) =>
            JObject.Parse((string)request.GetType().GetMethod(builder, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(request, null));

        [Fact]
        public void SupportRequestIsSentAsSupportMessageCommand()
        {
            var request = new SupportRequest
            {
                AppName = "CAM", AppVersion = "18.1", DistribId = "en", Revision = "r42", LicId = 7, Email = "user@example.com",
                Message = "It stops", Type = RequestType.BugInfo, CrashReport = true
            };

            // The builder wraps the request as a command name plus a value object.
            var json = Content(request, "GetSupportRequestContent");

            Assert.Equal("sendSupportMessagePublic_v2", (string)json["cmd"]);
            // DeepEquals compares the whole value object. Email is sent as replyTo, setMailDefault
            // is false because it was not set, and the request type is sent as its name.
            Assert.True(JToken.DeepEquals(JObject.Parse(@"{appName:'CAM',appVersion:'18.1',distribId:'en',revision:'r42',licId:7,
                replyTo:'user@example.com',setMailDefault:false,message:'It stops',requestType:'BugInfo',crashReport:true}"), json["value"]));
        }

        [Fact]
        public void PostprocessorRequestNumbersEachMachineWithItsParameters()
        {
            var milling = new Machine { MType = Machine.MachineType.Milling, MachineName = "DMU 50", CncName = "Heidenhain", Comment = "",
                MachineParameterList = new List<Machine.MachineParameter> { new Machine.MachineParameter("Оси", "5") } };
            var lathe = new Machine { MType = Machine.MachineType.Lathe, MachineName = "NL 2000", CncName = "Fanuc", Comment = "C axis",
                MachineParameterList = new List<Machine.MachineParameter>() };
            var request = new PostprocessorRequest { AppName = "CAM", LicId = 7, Email = "user@example.com", MachineList = new List<Machine> { milling, lathe } };

            // Each machine's type, name, control and comment go into one taskText string.
            var json = Content(request, "GetPostprocessorRequestContent");

            Assert.Equal("SendPostprocessorRequestPublic", (string)json["cmd"]);
            Assert.Equal("user@example.com", (string)json["value"]["replyTo"]);
            Assert.Equal(7, (int)json["value"]["licId"]);
            // An apikey is required to be present, but its value is not checked.
            Assert.NotNull(json["value"]["apikey"]);
            // Machines are numbered from 1 and lines end in CRLF. Each parameter follows
            // "Параметры: " on its own line, indented four spaces; a machine without parameters
            // ends right after that label.
            Assert.Equal("1. Тип станка: Milling\r\nНаименование: DMU 50\r\nСтойка ЧПУ: Heidenhain\r\nКомментарий: \r\nПараметры: \r\n    Оси: 5\r\n"
                + "2. Тип станка: Lathe\r\nНаименование: NL 2000\r\nСтойка ЧПУ: Fanuc\r\nКомментарий: C axis\r\nПараметры: ", (string)json["value"]["taskText"]);
        }

        [Fact]
        public void DoPostGivesTheAnswerOrEmptyOnFailure()
        {
            using (var server = new Loopback(r => Loopback.Json("{\"success\":true,\"value\":\"SUP-12\"}")))
            {
                // DoPost returns the raw response body.
                Assert.Equal("{\"success\":true,\"value\":\"SUP-12\"}", RequestSender.DoPost(server.Url + "DornezoServerApi/ApiPublic", "{\"cmd\":\"x\"}"));
                // Requests is dequeued here, so the recorded request is taken off the queue.
                Assert.True(server.Requests.TryDequeue(out var received));
                Assert.Equal(("POST", "/DornezoServerApi/ApiPublic", "{\"cmd\":\"x\"}"), (received.Method, received.Path, received.Text));
                Assert.StartsWith("application/json", received.ContentType);
            }
            using (var failing = new Loopback(r => (500, "text/plain", null)))
            {
                // On a 500, DoPost returns an empty string instead of throwing.
                Assert.Equal("", RequestSender.DoPost(failing.Url, "{}"));
            }
        }

        [Fact]
        public void ServerCountsAsOnlineWhenItAnswers()
        {
            using (var server = new Loopback(r => (405, null, null)))
            {
                // A 405 still counts as online, because any HTTP answer from the server is enough.
                Assert.True(RequestSender.IsDornezoServerAPIOnline(server.Url + "DornezoServerApi/ApiPublic"));
            }
            // A free port has no listener, so the connection fails and the check reports offline.
            Assert.False(RequestSender.IsDornezoServerAPIOnline($"http://127.0.0.1:{Loopback.FreePort()}/"));
        }

        [Fact]
        public void MessageAndMachineAreCheckedOnlyOnceValidationIsOn()
        {
            var presenter = new SupportRequestPresenter { Message = "too short" };
            // Before EnableMsgValidation, even a too-short message reports no error.
            Assert.Equal("", presenter["Message"]);
            presenter.EnableMsgValidation();
            Assert.Equal("The message is too short", presenter["Message"]);
            // A message exactly MessageMinLength characters long passes.
            presenter.Message = new string('x', SupportRequest.MessageMinLength);
            Assert.Equal("", presenter["Message"]);

            var machine = new Machine { MachineName = "", CncName = "Fanuc", MachineParameterList = new List<Machine.MachineParameter>() };
            Assert.Equal("", machine["MachineName"]);
            machine.EnableErrorValidation();
            // With validation on, an empty name and an unselected machine type are errors, while
            // the filled-in CNC name gives none.
            Assert.Equal(("Enter the machine name", "", "The value is not selected"), (machine["MachineName"], machine["CncName"], machine["MTypePresenter"]));
            machine.ClearFields();
            // After ClearFields, the machine reports no error for CncName.
            Assert.Equal("", machine["CncName"]);
        }
    }
}
