namespace BaseLibrary;

/// <summary>
/// Severity of a notice, as the notification feed reads the byte: 1 success, 2 warning, 3 error,
/// others information (pending work).
/// </summary>
public static class GOSMessageType
{
    public const byte Information = 0;
    public const byte Success = 1;
    public const byte Warning = 2;
    public const byte Error = 3;
    public const byte Pending = 4;
}
