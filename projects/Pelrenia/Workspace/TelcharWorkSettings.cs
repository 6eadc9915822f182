/*
 * Defines the Telchar option set stored with a Work and converts it to and from XML. Write emits
 * every flag as an element named after its record property, with true or false text, and emits
 * RestartCount only when it is nonzero. TryRead parses the same shape and takes each missing
 * element from Default. It fails as a whole on the first flag or count it cannot parse. Missing
 * elements and a zero count both map back to defaults, so a written document reads back equal to
 * its source whenever its restart count lies between 0 and the maximum.
 */
namespace Pelrenia.Workspace;

/// <summary>The Telchar options sheet recorded with one Brivirel Work.</summary>
public sealed record TelcharWorkSettings(
    bool AllowEditInscription = true,
    bool ProcessPreferredOrientation = true,
    bool IsLatticeStandard = false,
    bool RefineInstrumentParameters = false,
    bool RunFinalMarathon = true,
    bool EnforcePhysicalDisplacement = true,
    bool ConvertUisoToUanis = true,
    int RestartCount = 0)
{
    /// <summary>
    /// Upper bound used by ClampRestartCount. Counts read from XML are clamped to 0..20, so 35
    /// becomes 20 and -2 becomes 0.
    /// </summary>
    public const int MaxRestartCount = 20;

    /// <summary>
    /// A shared instance whose values supply the fallbacks for missing elements in TryRead and the
    /// out value whenever reading fails.
    /// </summary>
    public static TelcharWorkSettings Default { get; } = new();

    /// <summary>
    /// Write does not call this, so any nonzero count is written as given and clamped only when
    /// read.
    /// </summary>
    public static int ClampRestartCount(int value) => System.Math.Clamp(value, 0, MaxRestartCount);
}

/// <summary>The Work-local, Workspace-owned Telchar options document.</summary>
public static class TelcharOptionsXml
{
    private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";
    private const string XsdNamespace = "http://www.w3.org/2001/XMLSchema";
    /// <summary>
    /// TryRead compares only the root's local name with this value.
    /// </summary>
    internal const string Root = "TelcharWorkOptions";

    /// <summary>Every flag is written; a zero restart count is omitted.</summary>
    public static string Write(TelcharWorkSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        using var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
        using (var writer = System.Xml.XmlWriter.Create(sw, new System.Xml.XmlWriterSettings
        {
            Indent = true, NewLineChars = "\r\n"
        }))
        {
            writer.WriteStartDocument();
            writer.WriteStartElement(Root);
            writer.WriteAttributeString("xmlns", "xsi", null, XsiNamespace);
            writer.WriteAttributeString("xmlns", "xsd", null, XsdNamespace);
            Bool(writer, nameof(settings.AllowEditInscription), settings.AllowEditInscription);
            Bool(writer, nameof(settings.ProcessPreferredOrientation), settings.ProcessPreferredOrientation);
            Bool(writer, nameof(settings.IsLatticeStandard), settings.IsLatticeStandard);
            Bool(writer, nameof(settings.RefineInstrumentParameters), settings.RefineInstrumentParameters);
            Bool(writer, nameof(settings.RunFinalMarathon), settings.RunFinalMarathon);
            Bool(writer, nameof(settings.EnforcePhysicalDisplacement), settings.EnforcePhysicalDisplacement);
            Bool(writer, nameof(settings.ConvertUisoToUanis), settings.ConvertUisoToUanis);
            // Zero is the record's default, so leaving the element out still reads back as zero.
            if (settings.RestartCount != 0)
                writer.WriteElementString(nameof(settings.RestartCount),
                    System.Xml.XmlConvert.ToString(settings.RestartCount));
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }
        return sw.ToString();
    }

    /// <summary>Optional omitted primitive payloads decode to Telchar defaults.</summary>
    public static bool TryRead(string text, out TelcharWorkSettings settings)
    {
        // Set before any check so every false return still hands the caller the default options.
        settings = TelcharWorkSettings.Default;
        if (string.IsNullOrWhiteSpace(text)) return false;
        System.Xml.Linq.XElement root;
        try
        {
            var document = System.Xml.Linq.XDocument.Parse(text.TrimStart('\uFEFF'));
            if (document.Root is null || document.Root.Name.LocalName != Root) return false;
            root = document.Root;
        }
        catch (System.Xml.XmlException) { return false; }

        var defaults = TelcharWorkSettings.Default;
        // Stops at the first element whose text fails to parse, and the whole read then fails.
        // Each missing element takes the matching Default value instead.
        if (!TryBool(root, nameof(settings.AllowEditInscription), defaults.AllowEditInscription, out var allow)
            || !TryBool(root, nameof(settings.ProcessPreferredOrientation), defaults.ProcessPreferredOrientation, out var preferred)
            || !TryBool(root, nameof(settings.IsLatticeStandard), defaults.IsLatticeStandard, out var lattice)
            || !TryBool(root, nameof(settings.RefineInstrumentParameters), defaults.RefineInstrumentParameters, out var refine)
            || !TryBool(root, nameof(settings.RunFinalMarathon), defaults.RunFinalMarathon, out var marathon)
            || !TryBool(root, nameof(settings.EnforcePhysicalDisplacement), defaults.EnforcePhysicalDisplacement, out var enforce)
            || !TryBool(root, nameof(settings.ConvertUisoToUanis), defaults.ConvertUisoToUanis, out var convert)
            || !TryInt(root, nameof(settings.RestartCount), defaults.RestartCount, out var restarts))
            return false;
        // The count is clamped here, so a stored 50 loads as MaxRestartCount.
        settings = new TelcharWorkSettings(allow, preferred, lattice, refine, marathon, enforce, convert,
            TelcharWorkSettings.ClampRestartCount(restarts));
        return true;
    }

    private static void Bool(System.Xml.XmlWriter writer, string name, bool value) =>
        writer.WriteElementString(name, System.Xml.XmlConvert.ToString(value));

    private static bool TryBool(System.Xml.Linq.XElement root, string name, bool fallback, out bool value)
    {
        value = fallback;
        var element = root.Element(name);
        if (element is null) return true;
        // The text is trimmed first. XmlConvert accepts true, false, 1 and 0, so "1" reads as true
        // and "yes" fails the read.
        try { value = System.Xml.XmlConvert.ToBoolean(element.Value.Trim()); return true; }
        catch (FormatException) { return false; }
    }

    private static bool TryInt(System.Xml.Linq.XElement root, string name, int fallback, out int value)
    {
        value = fallback;
        var element = root.Element(name);
        if (element is null) return true;
        // A value that overflows int fails like malformed text. Values within int range but
        // outside 0..20 pass here and are clamped by the caller.
        try { value = System.Xml.XmlConvert.ToInt32(element.Value.Trim()); return true; }
        catch (Exception ex) when (ex is FormatException or OverflowException) { return false; }
    }
}
