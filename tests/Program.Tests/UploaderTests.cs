/*
 * Tests the uploader's non-UI parts. They check that input parameters parse from the JSON that the
 * support-message side serializes, and that TaskPoolEx keeps its concurrency limit, start order,
 * failure handling and removal of waiting jobs. They check that Uploader.UploadAsync posts a
 * multipart form to a local Loopback server that queues what it receives, and returns false or
 * throws on refusal or cancellation. Byte-size formatting is checked through Common.BytesToString.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SendSupportMessage.Model;
using ValvoNia.Controller;
using ValvoNia.Helpers;
using ValvoNia.Model;
using ValvoNia.Utils;
using Xunit;
using InputParameters = ValvoNia.Model.InputParameters;

namespace Program.Tests
{
    // The uploader's classes that name App or a WPF interface (App, SupportedApplications, the value
    // converters and UploadingTaskPresenter, which calls them) can't be loaded here: the converters'
    // size text is tested through Utils.Common.
    public class UploaderTests
    {
        /// <summary>
        /// Stores each reported percentage synchronously and in order, unlike Progress&lt;T&gt;,
        /// which may post reports to a synchronization context after the upload returns.
        /// </summary>
        private class Recorder : IProgress<int>
        {
            public List<int> Values { get; } = new List<int>();
            public void Report(int value) => Values.Add(value);
        }

        /// <summary>
        /// Builds the task through a JSON round trip, so the anonymous object's camel-case names
        /// must match what UploadingTask accepts when deserialized.
        /// </summary>
        private static UploadingTask Task(string filePath) =>
            JsonConvert.DeserializeObject<UploadingTask>(JsonConvert.SerializeObject(new { filePath, target = "jira:SUP-12", hash = "9e107d9d", delete = true }));

        [Fact]
        public void InputParametersAreReadFromSupportMessageOutput()
        {
            // One entry is built from an InputUploadingTask and one from plain values, so both
            // constructors must serialize to fields that InputParameters reads back.
            var sent = new FileUploaderOutputParameters("http://127.0.0.1:8080", new List<OutputUploadingTask>
            {
                new OutputUploadingTask(new InputUploadingTask("/tmp/logs.zip", true, true), "jira:SUP-12"),
                new OutputUploadingTask("/tmp/shot.png", "jira:SUP-12", false)
            });
            var json = JsonConvert.SerializeObject(sent);

            var read = JsonConvert.DeserializeObject<InputParameters>(json);

            Assert.Equal("http://127.0.0.1:8080", read.ServerURL);
            Assert.Equal(new[] { ("/tmp/logs.zip", "jira:SUP-12", true), ("/tmp/shot.png", "jira:SUP-12", false) },
                read.UploadTaskList.Select(t => (t.FilePath, t.Target, t.Delete)));
        }

        [Fact]
        public async Task PoolRunsTasksInOrderWithinItsLimit()
        {
            var pool = new TaskPoolEx(2);
            var gates = Enumerable.Range(0, 5).Select(_ => new TaskCompletionSource<bool>()).ToArray();
            var started = new List<int>();
            int running = 0, most = 0, completed = 0;
            pool.Completed += (s, e) => completed++;

            // A job runs synchronously up to its first await, so with a limit of two only jobs 0
            // and 1 have started when Add returns.
            var done = Enumerable.Range(0, 5).Select(i => pool.Add(async () =>
            {
                started.Add(i);
                most = Math.Max(most, ++running);
                await gates[i].Task;
                running--;
            }, "task" + i)).ToList();
            Assert.Equal(new[] { 0, 1 }, started);

            // Releasing gates one by one never raises Completed early: the counter stays 0 until
            // the last job finishes.
            foreach (var gate in gates)
            {
                Assert.Equal(0, completed);
                gate.SetResult(true);
            }

            await System.Threading.Tasks.Task.WhenAll(done);
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, started);
            // The peak of running jobs equals the limit, and Completed fires once, after the pool
            // drains.
            Assert.Equal((2, 1), (most, completed));

            // A failing job fails its own task and frees its place for the next one.
            var one = new TaskPoolEx(1);
            var fail = new TaskCompletionSource<bool>();
            var failing = one.Add(async () => { await fail.Task; throw new InvalidOperationException(); }, "bad");
            var next = one.Add(() => System.Threading.Tasks.Task.CompletedTask, "next");
            fail.SetResult(true);
            // WhenAny with a ten-second delay makes a pool that never finishes the failing job
            // fail the test rather than hang it.
            Assert.Same(failing, await System.Threading.Tasks.Task.WhenAny(failing, System.Threading.Tasks.Task.Delay(10_000)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => failing);
            // Awaiting the second job proves the failure freed the single slot.
            await next;
        }

        [Fact]
        public void WaitingTasksCanBeTakenFromThePool()
        {
            var pool = new TaskPoolEx(1);
            var gate = new TaskCompletionSource<bool>();
            var started = new List<string>();
            int completed = 0;
            pool.Completed += (s, e) => completed++;
            foreach (var id in new[] { "a", "b", "c", "d" })
            {
                // Each job waits on the same gate, so "a" holds the only slot while "b" to "d"
                // wait.
                pool.Add(async () => { started.Add(id); await gate.Task; }, id);
            }

            // "b" is removed by id and "c" and "d" by clearing the queue, so after the gate opens
            // only "a" has run and Completed has fired once.
            pool.RemoveTaskFromPool("b");
            pool.ClearWaitingQueue();
            // SetResult resumes "a" inline by default, so the assertions below see its completion
            // without awaiting.
            gate.SetResult(true);

            Assert.Equal(new[] { "a" }, started);
            Assert.Equal(1, completed);
        }

        [Fact]
        public async Task UploadSendsFileTargetAndHashAsMultipart()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "logs.zip");
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes("zip-bytes"));
            using var server = new Loopback(r => Loopback.Json("{\"success\":true}"));
            var progress = new Recorder();

            Assert.True(await Uploader.UploadAsync(server.Url + "DornezoServerApi/UploadSupportAttachment", Task(path), progress, CancellationToken.None));

            Assert.True(server.Requests.TryDequeue(out var received));
            Assert.Equal(("POST", "/DornezoServerApi/UploadSupportAttachment"), (received.Method, received.Path));
            Assert.StartsWith("multipart/form-data", received.ContentType);
            Assert.Contains("name=file; filename=logs.zip", received.Text);
            Assert.Contains("zip-bytes", received.Text);
            // The pattern lets extra part header lines, such as a content type, sit between the
            // name line and the blank line before the value.
            Assert.Matches("name=target\r\n(.*\r\n)*\r\njira:SUP-12\r\n", received.Text);
            Assert.Matches("name=hash\r\n(.*\r\n)*\r\n9e107d9d\r\n", received.Text);
            // Only the final report is checked: it must reach 100.
            Assert.Equal(100, progress.Values.Last());
        }

        [Fact]
        public async Task UploadFailsOnRefusalAndThrowsWhenCancelled()
        {
            var path = Path.GetTempFileName();
            using (var server = new Loopback(r => (500, null, null)))
            {
                // A 500 status yields false instead of an exception, and progress may be null.
                Assert.False(await Uploader.UploadAsync(server.Url, Task(path), null, CancellationToken.None));
            }
            using (var server = new Loopback(r => (200, null, null)))
            {
                // The token is already cancelled, and ThrowsAny also accepts
                // TaskCanceledException, which derives from OperationCanceledException.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Uploader.UploadAsync(server.Url, Task(path), null, new CancellationToken(true)));
            }
        }

        [Fact]
        public void SizesAreShownInTheLargestWholeUnit()
        {
            // 1536 bytes is 1536/1024 = 1.5 KB and 5<<20 is exactly 5 MB. Fractions are
            // concatenated so the decimal separator follows the current culture.
            Assert.Equal(new[] { "0 B", "1023 B", 1.5 + " KB", "5 MB", 2.3 + " GB" },
                new[] { 0L, 1023, 1536, 5 << 20, (long)(2.3 * (1 << 30)) }.Select(Common.BytesToString));
        }
    }
}
