using System.Globalization;
using System.Text;

namespace Pelrenia;

/// <summary>
/// An error the engine found in the inscription: its code, the line (1-based, 0 when it belongs
/// to no line), the object class it was found in, the messages and, for some codes, a number that
/// hints at the fix (e.g. the parameter count an object needs).
/// </summary>
public class Error
{
    public int Code { get; init; }
    public int Line { get; init; }
    public int? Hint { get; init; }
    public string ObjectClass { get; init; } = string.Empty;
    public string MessageError { get; init; } = string.Empty;
    public string MessageObject { get; init; } = string.Empty;

    /// <summary>One line of text: "Line 12 | Error 1132: message (Object: class, detail)".</summary>
    public string ErrorToString()
    {
        StringBuilder text = new();
        if (Line > 0)
            text.Append("Line ").Append(Line.ToString(CultureInfo.InvariantCulture)).Append(" | ");
        text.Append("Error ").Append(Code.ToString(CultureInfo.InvariantCulture)).Append(": ").Append(MessageError);
        string[] details = [.. new[] { ObjectClass, MessageObject }.Where(d => !string.IsNullOrWhiteSpace(d))];
        if (details.Length > 0)
            text.Append(" (").Append(string.Join(", ", details)).Append(')');
        return text.ToString();
    }
}
