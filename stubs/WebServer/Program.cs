// Stand-in for the vendor's web services that ObvaNex, the updater, SendSupportMessage with its uploader and ProjectsLib
// talk to: a small HTTP server on 127.0.0.1 that keeps what is posted or uploaded in its data folder and serves it back
// from there. Usage: WebServer <port> <data folder>. A path that is a folder stands for its file index.json.
// GET/HEAD /name: the stored file (404 if none); POST or PUT /name with a JSON body: stores it and answers with it,
// except {"function":"GetSimpleLink",...}, answered with {"value": the address of <blobContainerName>/<path> here},
// and {"cmd":...}, stored under a new key SUP-<n> in the data folder and answered with {"success":true,"value":key};
// POST or PUT multipart with a "file" part: stores it under its file name and answers with that name and its length;
// DELETE /name: removes the stored file and answers true (404 if none); GET of a folder without index.json: the names
// of its files as a JSON list (a number as a number).
// Under keycloak/realms/licsys/ it is a plain sign-in service (OpenID Connect, code flow) for the licence manager's
// browser sign-in: its form asks only for the e-mail; the tokens, signed with an RSA key made at start, carry it with
// name, roles and group from users/<e-mail>.json in the data folder when that is there.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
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
const string realm = "keycloak/realms/licsys";
string issuer = $"http://127.0.0.1:{port}/{realm}", endpoints = issuer + "/protocol/openid-connect/";
var rsa = RSA.Create(2048);
string kid = Guid.NewGuid().ToString("N");
var sessions = new ConcurrentDictionary<string, (string email, string nonce, string client)>(); // code, access or refresh token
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
    string path = Uri.UnescapeDataString(request.Url.AbsolutePath.TrimStart('/')), file = Path.Combine(folder, path);
    string listing = Directory.Exists(file) ? file : null;
    if (listing != null) file = Path.Combine(file, "index.json");
    byte[] answer = [];
    try
    {
        if (path.StartsWith(realm + "/"))
            answer = await SignIn(path[(realm.Length + 1)..], request, response);
        else if (request.HttpMethod is "GET" or "HEAD")
        {
            if (File.Exists(file))
                answer = await File.ReadAllBytesAsync(file);
            else if (listing != null)
                answer = JsonSerializer.SerializeToUtf8Bytes(Directory.GetFiles(listing).Select(Path.GetFileName).Select(n => long.TryParse(n, out long id) ? (object)id : n));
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


async Task<byte[]> SignIn(string path, HttpListenerRequest request, HttpListenerResponse response)
{
    var query = QueryHelpers.ParseQuery(request.Url!.Query);
    response.ContentType = "application/json";
    switch (path)
    {
        case ".well-known/openid-configuration":
            return JsonSerializer.SerializeToUtf8Bytes(new { issuer, authorization_endpoint = endpoints + "auth", token_endpoint = endpoints + "token",
                jwks_uri = endpoints + "certs", userinfo_endpoint = endpoints + "userinfo", end_session_endpoint = endpoints + "logout" });
        case "protocol/openid-connect/certs":
            var key = rsa.ExportParameters(false);
            return JsonSerializer.SerializeToUtf8Bytes(new { keys = new[] { new { kty = "RSA", kid, use = "sig", alg = "RS256",
                n = Base64Url.EncodeToString(key.Modulus), e = Base64Url.EncodeToString(key.Exponent) } } });
        case "protocol/openid-connect/auth" when !query.ContainsKey("login_hint"):
            response.ContentType = "text/html";
            return Encoding.UTF8.GetBytes("<form>" + string.Concat(query.Select(p => $"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(p.Key)}\" value=\"{WebUtility.HtmlEncode(p.Value)}\">")) +
                "E-mail: <input name=\"login_hint\"> <input type=\"submit\" value=\"Sign in\"></form>");
        case "protocol/openid-connect/auth":
            string code = Guid.NewGuid().ToString("N");
            sessions[code] = (query["login_hint"], query.GetValueOrDefault("nonce"), query["client_id"]);
            response.Redirect($"{query["redirect_uri"]}?code={code}&state={Uri.EscapeDataString(query["state"].ToString())}");
            return [];
        case "protocol/openid-connect/token":
            var form = QueryHelpers.ParseQuery(await new StreamReader(request.InputStream).ReadToEndAsync());
            if (!sessions.TryRemove(form[form["grant_type"] == "refresh_token" ? "refresh_token" : "code"].ToString(), out var user))
            {
                response.StatusCode = 400;
                return JsonSerializer.SerializeToUtf8Bytes(new { error = "invalid_grant" });
            }
            string token = Sign(Claims(user)), refresh = Guid.NewGuid().ToString("N");
            sessions[token] = sessions[refresh] = user;
            return JsonSerializer.SerializeToUtf8Bytes(new { access_token = token, id_token = token, refresh_token = refresh, token_type = "Bearer", expires_in = 3600 });
        case "protocol/openid-connect/userinfo":
            if (sessions.TryGetValue(request.Headers["Authorization"]?.Replace("Bearer ", "") ?? "", out user))
                return Encoding.UTF8.GetBytes(Claims(user).ToJsonString());
            response.StatusCode = 401;
            return [];
        case "protocol/openid-connect/logout":
            response.Redirect(query["post_logout_redirect_uri"]);
            return [];
    }
    response.StatusCode = 404;
    return [];
}

JsonObject Claims((string email, string nonce, string client) user)
{
    string stored = Path.Combine(folder, "users", user.email + ".json");
    var known = File.Exists(stored) ? JsonNode.Parse(File.ReadAllText(stored))!.AsObject() : new JsonObject();
    long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    var claims = new JsonObject { ["iss"] = issuer, ["aud"] = user.client, ["sub"] = user.email, ["iat"] = now, ["exp"] = now + 3600,
        ["email"] = user.email, ["name"] = known["name"]?.DeepClone() ?? user.email };
    if (user.nonce != null) claims["nonce"] = user.nonce;
    foreach (string name in new[] { "roles", "group" })
        if (known[name] != null) claims[name] = known[name]!.DeepClone();
    return claims;
}

string Sign(JsonObject claims)
{
    string data = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(new { alg = "RS256", typ = "JWT", kid })) + "." +
        Base64Url.EncodeToString(Encoding.UTF8.GetBytes(claims.ToJsonString()));
    return data + "." + Base64Url.EncodeToString(rsa.SignData(Encoding.ASCII.GetBytes(data), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
}
