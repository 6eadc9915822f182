namespace BaseLibrary;

/// <summary>
/// Reports exceptions to the developer.
/// </summary>
public interface IExceptionServices
{
    /// <summary>
    /// Sends the exception; a report that cannot go now is kept until there is a connection when
    /// <paramref name="keepWhenOffline"/> is set.
    /// </summary>
    Task SendException(System.Exception exception, bool keepWhenOffline, string? messageExtra, string? osVersion);
    bool IsConnectedToInternet();
    /// <summary>The user's consent: while false nothing is sent.</summary>
    bool TelemetryEnabled { get; set; }
}

public interface IExceptionDetailsServices
{
    string ToDetailedString(System.Exception exception);
}
