/*
 * Runs the built ObvaNex.exe as its own process under xvfb-run and mono, and checks what it does
 * against a StandInServer. Each command is an INI text under [Params], encrypted with Protector
 * under a key that defaults to the command file's base name. Answer files are decrypted under
 * their own base names. xUnit creates one instance per test, so each test gets its own temp folder
 * and server, and Dispose removes both.
 */
using ObvaNex;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Program.Tests
{
    /// <summary>The built ObvaNex.exe under xvfb-run and mono, against stubs/WebServer on a free loopback port.</summary>
    public sealed class ObvaNexTests : IDisposable
    {
        private static readonly DirectoryInfo Bin = StandInServer.Bin;
        private static readonly string Root = StandInServer.Root;
        /// <summary>
        /// A fresh folder per test instance, which holds the commands, inputs and answers.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("obvanex").FullName;
        private readonly string data;
        private readonly string url;
        private readonly StandInServer server;

        public ObvaNexTests()
        {
            // The server's file root: downloads are served from it, and uploads and posts are
            // stored in it. Tests create it before placing files there.
            data = Path.Combine(dir, "data");
            server = new StandInServer(data);
            url = server.Url;
        }

        /// <summary>
        /// One line per request, as "METHOD /path Authorization: value"; the value is empty when no
        /// token was sent.
        /// </summary>
        private List<string> Log() => server.Log();

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(dir, true);
        }

        private string In(string name) => Path.Combine(dir, name);

        /// <summary>Writes the command file <paramref name="name"/>.ini, keyed with its name, and runs ObvaNex on it.</summary>
        private int Run(string name, string parameters, string key = null, int timeout = 30)
        {
            var file = In(name + ".ini");
            // timeout always comes first. Passing a key different from the name makes decryption
            // fail on purpose.
            File.WriteAllBytes(file, Protector.Encrypt(Encoding.UTF8.GetBytes($"[Params]\ntimeout={timeout}\n{parameters}"), key ?? name));
            int exitCode = Start(file);
            // Checked on failing runs too, since Run is used for the exit-10 cases.
            Assert.False(File.Exists(file));
            return exitCode;
        }

        /// <summary>
        /// "-a" lets xvfb-run choose a free display. With no args the program runs without a
        /// command file.
        /// </summary>
        private static int Start(params string[] args)
        {
            var start = new ProcessStartInfo("xvfb-run");
            foreach (var arg in new[] { "-a", "mono", Path.Combine(Root, "008_ObvaNex/bin", Bin.Name, "net48/ObvaNex.exe") }.Concat(args))
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            // A 60-second limit on the process, separate from the timeout inside the INI file.
            Assert.True(process.WaitForExit(60_000));
            return process.ExitCode;
        }

        /// <summary>
        /// The answer's base name is its key, so "g1" decrypts g1.json.
        /// </summary>
        private byte[] Decrypted(string name) => Protector.Decrypt(File.ReadAllBytes(In(name + ".json")), name);

        /// <summary>
        /// The cast wraps at 256, and the i/251 term shifts the pattern every 251 bytes, so it does
        /// not repeat every 256 bytes.
        /// </summary>
        private static byte[] Bytes(int length) => Enumerable.Range(0, length).Select(i => (byte)(i * 7 + i / 251)).ToArray();

        [Fact]
        public void DownloadsSaveTheFileRaw()
        {
            var payload = Bytes(300_000);
            Directory.CreateDirectory(data);
            File.WriteAllBytes(Path.Combine(data, "setup.bin"), payload);

            Assert.Equal(0, Run("download", $"mode=download\nurl={url}setup.bin\noutputFile={In("a.bin")}"));
            Assert.Equal(0, Run("downloadnew", $"mode=downloadnew\nurl={url}setup.bin\ntoken=t1\noutputFile={In("b.bin")}"));

            // Downloads are compared without decrypting: both modes save the file as sent.
            Assert.Equal(payload, File.ReadAllBytes(In("a.bin")));
            Assert.Equal(payload, File.ReadAllBytes(In("b.bin")));
            Assert.Equal(new[] { "GET /setup.bin Authorization: ", "GET /setup.bin Authorization: Bearer t1" }, Log());
        }

        [Fact]
        public void UploadsSendTheFileAsMultipart()
        {
            File.WriteAllBytes(In("one.bin"), Bytes(50_000));
            File.WriteAllBytes(In("two.bin"), Bytes(70_001));

            Assert.Equal(0, Run("upload", $"mode=upload\nurl={url}upload\ninputFile={In("one.bin")}"));
            Assert.Equal(0, Run("uploadnew", $"mode=uploadnew\nurl={url}upload\ntoken=t2\ninputFile={In("two.bin")}\noutputFile={In("answer.json")}"));

            // The server stores an upload under its original file name.
            Assert.Equal(File.ReadAllBytes(In("one.bin")), File.ReadAllBytes(Path.Combine(data, "one.bin")));
            Assert.Equal(File.ReadAllBytes(In("two.bin")), File.ReadAllBytes(Path.Combine(data, "two.bin")));
            // uploadnew writes the server's JSON answer encrypted, and its length matches the
            // 70,001 bytes sent.
            Assert.Equal("{\"name\":\"two.bin\",\"length\":70001}", Encoding.UTF8.GetString(Decrypted("answer")));
            Assert.Equal(new[] { "POST /upload Authorization: ", "POST /upload Authorization: Bearer t2" }, Log());
        }

        [Fact]
        public void GetsWriteTheAnswerEncrypted()
        {
            // The non-ASCII "ä" checks that the UTF-8 bytes come through unchanged.
            var stored = Encoding.UTF8.GetBytes("{\"version\":\"2.1\",\"name\":\"Fräse\"}");
            Directory.CreateDirectory(data);
            File.WriteAllBytes(Path.Combine(data, "item.json"), stored);

            Assert.Equal(0, Run("get", $"mode=get\nurl={url}item.json\noutputFile={In("g1.json")}"));
            Assert.Equal(0, Run("getnew", $"mode=getnew\nurl={url}item.json\ntoken=t3\noutputFile={In("g2.json")}"));

            // A tokenless getnew for a missing file exits 10 and writes no answer, yet the request
            // still appears in the log.
            Assert.Equal(10, Run("refused", $"mode=getnew\nurl={url}none.json\noutputFile={In("g3.json")}"));

            Assert.Equal(stored, Decrypted("g1"));
            Assert.Equal(stored, Decrypted("g2"));
            Assert.False(File.Exists(In("g3.json")));
            Assert.Equal(new[] { "GET /item.json Authorization: ", "GET /item.json Authorization: Bearer t3", "GET /none.json Authorization: " }, Log());
        }

        [Fact]
        public void PostsSendTheDecryptedInput()
        {
            var body = Encoding.UTF8.GetBytes("{\"machine\":\"Fräse 5\",\"count\":2}");
            // Encrypted under "request", the input file's base name, which is the key the program
            // uses to read it.
            File.WriteAllBytes(In("request.json"), Protector.Encrypt(body, "request"));

            Assert.Equal(0, Run("post", $"mode=post\nurl={url}items/p1.json\ninputFile={In("request.json")}\noutputFile={In("p1.json")}"));
            Assert.Equal(0, Run("postnew", $"mode=postnew\nurl={url}items/p2.json\ntoken=t4\ninputFile={In("request.json")}\noutputFile={In("p2.json")}"));

            // The server receives the plain JSON, so the program decrypts the input before posting
            // it.
            Assert.Equal(body, File.ReadAllBytes(Path.Combine(data, "items/p1.json")));
            Assert.Equal(body, File.ReadAllBytes(Path.Combine(data, "items/p2.json")));
            Assert.Equal(body, Decrypted("p1"));
            Assert.Equal(body, Decrypted("p2"));
            Assert.Equal(new[] { "POST /items/p1.json Authorization: ", "POST /items/p2.json Authorization: Bearer t4" }, Log());
        }

        [Fact]
        public void BadCommandsExitWith10()
        {
            // Every case exits 10: no argument, a missing file, a wrong key, an unknown mode, no
            // url, no outputFile, and a timeout.
            Assert.Equal(10, Start());
            Assert.Equal(10, Start(In("none.ini")));
            Assert.Equal(10, Run("keyed", $"mode=get\nurl={url}x\noutputFile={In("k.json")}", key: "other"));
            Assert.Equal(10, Run("mode", $"mode=fetch\nurl={url}x\noutputFile={In("m.json")}"));
            Assert.Equal(10, Run("nourl", $"mode=get\noutputFile={In("u.json")}"));
            Assert.Equal(10, Run("noout", $"mode=download\nurl={url}x"));

            var silent = new TcpListener(IPAddress.Loopback, 0); // accepts the connection and never answers
            silent.Start();
            // timeout=1 makes the program give up long before the 60-second process limit.
            Assert.Equal(10, Run("late", $"mode=getnew\nurl=http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/x\noutputFile={In("l.json")}", timeout: 1));
            silent.Stop();
            // None of these reached the StandInServer; the silent listener is a separate socket.
            Assert.Empty(Log());
        }
    }

    public class ProtectorTests
    {
        [Fact]
        public void RoundTripsAndRejectsTampering()
        {
            var plain = Encoding.UTF8.GetBytes("[Params]\nmode=get\n");
            var encrypted = Protector.Encrypt(plain, "a");
            Assert.Equal(plain, Protector.Decrypt(encrypted, "a"));

            encrypted[7] ^= 1; // key "a" (97) puts 7 random bytes before the first data byte
            // A flipped byte makes Decrypt return an empty array rather than throw.
            Assert.Empty(Protector.Decrypt(encrypted, "a"));
        }
    }
}
