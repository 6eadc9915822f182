// Stand-in for the outside hosts the program calls: the Velopack update feed (UpdateConfig.PublicUrl), Application
// Insights telemetry and feedback (VMMainBootstrappers), the COD database download (HttpCodDatabaseSource), a COD
// entry's CIF (CodCifSource: cod/<id>.cif) and the manual download (PelreniaManualFromAzureBlobBusiness). The program sends each fixed address here with its path
// kept (runtime setting Brivirel.Hosts), so one server answers every path:
//   GET  <path>                        the file <root>/<path> (e.g. velopackwin/releases.win.json, app/cod-version.json)
//   GET  velopackwin/releases.*.json   without a file: an empty feed (no update)
//   POST v2/track                      telemetry items, appended to <temp>/brivirel-hosts/telemetry.jsonl and counted back
// Usage: dotnet run --project stubs/Hosts [-- <prefix> [<root>]]   (default http://127.0.0.1:5071/ and stubs/Hosts/files)
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5071/";
string root = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "../../../files"));
string telemetryLog = Path.Combine(Path.GetTempPath(), "brivirel-hosts", "telemetry.jsonl");
Directory.CreateDirectory(root);
Directory.CreateDirectory(Path.GetDirectoryName(telemetryLog)!);

using var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine($"Brivirel host stand-in on {prefix}, files in {root}");

while (true)
{
    HttpListenerContext context = await listener.GetContextAsync();
    _ = Task.Run(() => Answer(context));
}

async Task Answer(HttpListenerContext context)
{
    HttpListenerRequest request = context.Request;
    HttpListenerResponse response = context.Response;
    string path = Uri.UnescapeDataString(request.Url!.AbsolutePath).TrimStart('/');
    int status = 200;
    try
    {
        if (request.HttpMethod == "POST" && path.EndsWith("v2/track", StringComparison.Ordinal))
        {
            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            JsonNode? body = JsonNode.Parse(await reader.ReadToEndAsync());
            JsonArray items = body as JsonArray ?? [body?.DeepClone()];
            lock (root)
                File.AppendAllLines(telemetryLog, items.Select(i => i?.ToJsonString() ?? "null"));
            await Write(response, "application/json", $"{{\"itemsReceived\":{items.Count},\"itemsAccepted\":{items.Count},\"errors\":[]}}");
        }
        else if (request.HttpMethod is "GET" or "HEAD")
        {
            string file = Path.GetFullPath(Path.Combine(root, path));
            if (file.StartsWith(root, StringComparison.Ordinal) && File.Exists(file))
            {
                response.ContentType = file.EndsWith(".json", StringComparison.Ordinal) ? "application/json" : "application/octet-stream";
                response.ContentLength64 = new FileInfo(file).Length;
                if (request.HttpMethod == "GET")
                {
                    await using FileStream stream = File.OpenRead(file);
                    await stream.CopyToAsync(response.OutputStream);
                }
            }
            else if (path.StartsWith("velopackwin/releases.", StringComparison.Ordinal) && path.EndsWith(".json", StringComparison.Ordinal))
                await Write(response, "application/json", "{\"Assets\":[]}");
            else
                status = 404;
        }
        else
            status = 405;
    }
    catch (Exception ex)
    {
        status = 500;
        Console.WriteLine(ex.Message);
    }
    if (status != 200)
        response.StatusCode = status;
    Console.WriteLine($"{request.HttpMethod} /{path} -> {status}");
    response.Close();
}

static async Task Write(HttpListenerResponse response, string type, string text)
{
    byte[] bytes = Encoding.UTF8.GetBytes(text);
    response.ContentType = type;
    response.ContentLength64 = bytes.Length;
    await response.OutputStream.WriteAsync(bytes);
}
