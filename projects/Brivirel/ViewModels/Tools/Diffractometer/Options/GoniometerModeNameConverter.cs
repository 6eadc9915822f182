using Pelrenia.Diffractometer;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// System.Text.Json converter for <see cref="GoniometerMode"/> that writes the enum member name instead of its numeric value and reads back only an exact member name; any other token becomes <see cref="Unknown"/>.
/// </summary>
internal sealed class GoniometerModeNameConverter : JsonConverter<GoniometerMode>
{
    /// <summary>
    /// Cached member names; checked before parsing because Enum.TryParse also accepts numeric
    /// strings and comma-separated flag lists, which must not round-trip as valid modes.
    /// </summary>
    private static readonly string[] Names = Enum.GetNames<GoniometerMode>();

    /// <summary>
    /// Sentinel outside the declared members, returned for any unreadable token instead of
    /// throwing.
    /// </summary>
    internal const GoniometerMode Unknown = (GoniometerMode)(-1);

    public override GoniometerMode Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Non-string tokens, including numbers and objects, are skipped whole so the reader stays
        // positioned correctly for the caller.
        if (reader.TokenType != JsonTokenType.String)
        {
            reader.Skip();
            return Unknown;
        }

        var text = reader.GetString();

        return Array.IndexOf(Names, text) >= 0 && Enum.TryParse(text, ignoreCase: false, out GoniometerMode mode)
            ? mode
            : Unknown;
    }

    public override void Write(Utf8JsonWriter writer, GoniometerMode value, JsonSerializerOptions options)
    {
        ArgumentNullException.ThrowIfNull(writer);

        // Writing Unknown or any undeclared value emits its numeric text, which Read maps back to
        // Unknown.
        writer.WriteStringValue(value.ToString());
    }
}
