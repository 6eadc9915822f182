namespace BaseLibrary.DependencyInjection;

/// <summary>
/// Runs the queued work one item after another, in the order given.
/// </summary>
public interface ITaskQueue
{
    Task Enqueue(Action action);
    Task<T> Enqueue<T>(Func<T> function);
    /// <summary>Completes when everything queued so far has run.</summary>
    Task WaitAllAsync();
    void WaitAll();
}

public interface IHTTPServices
{
    bool IsConnectedToInternet();
    /// <summary>The connection test by ping, for networks where the plain test fails.</summary>
    bool IsConnectedToInternetPing();
    bool IsValidEmail(string email);
    void OpenUrlDefaultBrowse(string url);
}

public interface IEmailSender
{
    /// <summary>A failed send is reported in the result's Exception, not thrown.</summary>
    Task<GOSResult> SendMessage(string destinationEmail, string title, string body, bool isHTML);
}
