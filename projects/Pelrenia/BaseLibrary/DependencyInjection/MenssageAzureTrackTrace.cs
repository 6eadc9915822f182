using System.Text.Json.Nodes;

namespace BaseLibrary.DependencyInjection;

/// <summary>
/// Sends a message (the feedback form) as an Application Insights trace to the ingestion endpoint of the
/// connection string; a failed send is the result's Exception, not thrown.
/// </summary>
public class MenssageAzureTrackTrace(string key) : IEmailSender
{
    public async Task<GOSResult> SendMessage(string destinationEmail, string title, string body, bool isHTML)
    {
        var data = new JsonObject
        {
            ["ver"] = 2,
            ["message"] = body,
            ["severityLevel"] = 1,
            ["properties"] = new JsonObject { ["destination"] = destinationEmail, ["title"] = title, ["isHTML"] = isHTML }
        };
        bool sent = await ExceptionServicesAzure.PostAsync(key, [ExceptionServicesAzure.Envelope(key, "Message", "MessageData", data)]);
        return sent ? new GOSResult(true) : new GOSResult(new HttpRequestException("The message could not reach the telemetry endpoint."));
    }
}
