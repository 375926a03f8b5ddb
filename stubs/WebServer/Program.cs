// Stand-in for the vendor's web services that ObvaNex talks to: a small HTTP server on 127.0.0.1 that keeps
// what is posted or uploaded in its data folder and serves it back from there. Usage: WebServer <port> <data folder>
// GET/HEAD /name: the stored file (404 if none); POST /name with a JSON body: stores it and answers with it;
// POST multipart with a "file" part: stores it under its file name and answers with that name and its length.
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

int port = int.Parse(args[0]);
string folder = Path.GetFullPath(args[1]);
Directory.CreateDirectory(folder);
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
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
        else if (request.HttpMethod == "POST" && request.ContentType?.StartsWith("multipart/form-data") == true)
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
        else if (request.HttpMethod == "POST")
        {
            using (var body = new MemoryStream())
            {
                await request.InputStream.CopyToAsync(body);
                answer = body.ToArray();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            await File.WriteAllBytesAsync(file, answer);
            response.ContentType = "application/json";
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
