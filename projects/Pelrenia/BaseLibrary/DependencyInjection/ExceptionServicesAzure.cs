using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace BaseLibrary.DependencyInjection;

/// <summary>
/// Sends exceptions as Application Insights telemetry to the ingestion endpoint of the connection string.
/// A send that does not go through is reported to the trace listeners, never thrown; with keepWhenOffline
/// the report waits and goes with the next send that reaches the endpoint.
/// </summary>
public class ExceptionServicesAzure(string key, string[] mine) : IExceptionServices
{
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(15) };
    private readonly List<JsonObject> pending = [];
    private readonly HTTPServices http = new();

    public bool TelemetryEnabled { get; set; } = true;

    public bool IsConnectedToInternet() => http.IsConnectedToInternet();

    public async Task SendException(Exception exception, bool keepWhenOffline, string? messageExtra, string? osVersion)
    {
        if (!TelemetryEnabled)
            return;
        string stack = exception.ToString();
        var properties = new JsonObject
        {
            ["messageExtra"] = messageExtra,
            ["osVersion"] = osVersion,
            // Whether the failure passed through the program's own code (the mine names) or only through libraries.
            ["mine"] = mine.Any(name => stack.Contains(name, StringComparison.Ordinal))
        };
        var data = new JsonObject
        {
            ["ver"] = 2,
            ["exceptions"] = new JsonArray(new JsonObject
            {
                ["typeName"] = exception.GetType().FullName,
                ["message"] = exception.Message,
                ["hasFullStack"] = true,
                ["stack"] = stack
            }),
            ["properties"] = properties
        };
        JsonObject item = Envelope(key, "Exception", "ExceptionData", data);
        List<JsonObject> batch;
        lock (pending)
        {
            batch = [.. pending, item];
            pending.Clear();
        }
        if (!await PostAsync(key, batch) && keepWhenOffline)
            lock (pending)
                pending.InsertRange(0, batch);
    }

    internal static JsonObject Envelope(string key, string name, string baseType, JsonObject data) => new()
    {
        ["name"] = "Microsoft.ApplicationInsights." + name,
        ["time"] = DateTimeOffset.UtcNow.ToString("O"),
        ["iKey"] = Part(key, "InstrumentationKey"),
        ["data"] = new JsonObject { ["baseType"] = baseType, ["baseData"] = data }
    };

    /// <summary>Posts the items to the track endpoint; false (and a trace line) when it is unreachable or refuses them.</summary>
    internal static async Task<bool> PostAsync(string key, IReadOnlyList<JsonObject> items)
    {
        try
        {
            string endpoint = HostAddress.Resolve(Part(key, "IngestionEndpoint") ?? throw new FormatException("The connection string names no IngestionEndpoint."));
            using var response = await Client.PostAsJsonAsync(new Uri(new Uri(endpoint), "v2/track"), new JsonArray([.. items.Select(i => i.DeepClone())]));
            response.EnsureSuccessStatusCode();
            return true;
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("Telemetry not sent: " + ex.Message);
            return false;
        }
    }

    private static string? Part(string key, string name) =>
        key.Split(';').Select(p => p.Split('=', 2)).FirstOrDefault(p => p.Length == 2 && p[0].Trim().Equals(name, StringComparison.OrdinalIgnoreCase))?[1].Trim();
}
