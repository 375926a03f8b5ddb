// Stand-in for the vendor's web services that ObvaNex, the updater, SendSupportMessage with its uploader and ProjectsLib
// talk to: a small HTTP server on 127.0.0.1 that keeps what is posted or uploaded in its data folder and serves it back
// from there. Usage: WebServer <port> <data folder>. A path that is a folder stands for its file index.json.
// GET/HEAD /name: the stored file (404 if none); POST or PUT /name with a JSON body: stores it and answers with it,
// except {"function":"GetSimpleLink",...}, answered with {"value": the address of <blobContainerName>/<path> here},
// and {"cmd":...}, stored under a new key SUP-<n> in the data folder and answered with {"success":true,"value":key};
// POST or PUT multipart with a "file" part: stores it under its file name and answers with that name and its length;
// DELETE /name: removes the stored file and answers true (404 if none).
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

int port = int.Parse(args[0]);
string folder = Path.GetFullPath(args[1]);
Directory.CreateDirectory(folder);
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
var keys = new object();
Console.WriteLine($"Listening on http://127.0.0.1:{port}/, data in {folder}");
while (true)
{
    var context = await listener.GetContextAsync();
    _ = Task.Run(() => Handle(context));
}

async Task Handle(HttpListenerContext context)
{
    var request = context.Request;
    var response = context.Response;
    Console.WriteLine($"{request.HttpMethod} {request.Url!.AbsolutePath} Authorization: {request.Headers["Authorization"]}");
    string file = Path.Combine(folder, Uri.UnescapeDataString(request.Url.AbsolutePath.TrimStart('/')));
    if (Directory.Exists(file)) file = Path.Combine(file, "index.json");
    byte[] answer = [];
    try
    {
        if (request.HttpMethod is "GET" or "HEAD")
        {
            if (File.Exists(file))
                answer = await File.ReadAllBytesAsync(file);
            else
                response.StatusCode = 404;
        }
        else if (request.HttpMethod is "POST" or "PUT" && request.ContentType?.StartsWith("multipart/form-data") == true)
        {
            response.StatusCode = 400;
            string boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(request.ContentType).Boundary).Value!;
            var reader = new MultipartReader(boundary, request.InputStream);
            for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
            {
                var disposition = section.GetContentDispositionHeader();
                if (disposition?.Name.Value != "file") continue;
                string name = Path.GetFileName(disposition.FileName.Value!);
                using (var stored = File.Create(Path.Combine(folder, name)))
                    await section.Body.CopyToAsync(stored);
                answer = JsonSerializer.SerializeToUtf8Bytes(new { name, length = new FileInfo(Path.Combine(folder, name)).Length });
                response.StatusCode = 200;
            }
        }
        else if (request.HttpMethod is "POST" or "PUT")
        {
            using (var body = new MemoryStream())
            {
                await request.InputStream.CopyToAsync(body);
                answer = body.ToArray();
            }
            JsonObject call = null;
            try { call = JsonNode.Parse(answer) as JsonObject; } catch (JsonException) { }
            if (call?["function"]?.ToString() == "GetSimpleLink")
                answer = JsonSerializer.SerializeToUtf8Bytes(new { value = $"http://127.0.0.1:{port}/{call["parameters"]?["blobContainerName"]}/{call["parameters"]?["path"]}" });
            else if (call?["cmd"] != null)
                lock (keys)
                {
                    int n = 1;
                    while (File.Exists(Path.Combine(folder, $"SUP-{n}"))) n++;
                    File.WriteAllBytes(Path.Combine(folder, $"SUP-{n}"), answer);
                    answer = JsonSerializer.SerializeToUtf8Bytes(new { success = true, value = $"SUP-{n}" });
                }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                await File.WriteAllBytesAsync(file, answer);
            }
            response.ContentType = "application/json";
        }
        else if (request.HttpMethod == "DELETE")
        {
            if (File.Exists(file))
            {
                File.Delete(file);
                answer = "true"u8.ToArray();
            }
            else
                response.StatusCode = 404;
        }
        else
            response.StatusCode = 405;
    }
    catch (Exception e)
    {
        Console.WriteLine(e.Message);
        response.StatusCode = 500;
        answer = [];
    }
    response.ContentLength64 = answer.Length;
    if (request.HttpMethod != "HEAD")
        await response.OutputStream.WriteAsync(answer);
    response.Close();
}
