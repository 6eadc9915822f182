namespace BaseLibrary;

/// <summary>
/// The outcome of an operation: whether it succeeded, the exception that stopped it, a message for
/// the user, a numeric option (see <see cref="GOSResultType"/>) and an optional object it produced.
/// </summary>
public readonly struct GOSResult
{
    public GOSResult(bool success, System.Exception? exception = null, string? message = null, byte option = 0, object? obj = null)
    {
        Success = success;
        Exception = exception;
        Message = message;
        Option = option;
        Object = obj;
    }

    /// <summary>A failure described only by its message.</summary>
    public GOSResult(string message) : this(false, null, message) { }

    /// <summary>A failure by the exception.</summary>
    public GOSResult(System.Exception exception) : this(false, exception) { }

    public GOSResult(bool success, string? message) : this(success, null, message) { }

    public GOSResult(bool success, byte option) : this(success, null, null, option) { }

    public bool Success { get; }
    public System.Exception? Exception { get; }
    public string? Message { get; }
    public byte Option { get; }
    public object? Object { get; }
}

/// <summary>
/// The reasons a manual or online request ends, stored in <see cref="GOSResult.Option"/>.
/// </summary>
public enum GOSResultType : byte
{
    None = 0,
    NoConnToInternet,
    RequestNotNeeded,
    ErrorRetrievingFromSite,
    ErrorParsingSite,
    ErrorManualWrongVersion,
    ManualUpToDate,
    ErrorDownloadingFile,
}
