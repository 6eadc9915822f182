namespace BaseLibrary;

/// <summary>
/// A notice reported through IProgress: its message, the operation (severity) byte and an object
/// that goes with it, such as the exception.
/// </summary>
public sealed class GOSNotification(string message, byte operation, object? obj)
{
    public string Message { get; } = message;
    public byte Operation { get; } = operation;
    public object? Object { get; } = obj;
}
