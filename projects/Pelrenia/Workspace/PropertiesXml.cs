/*
 * Converts the three kinds of properties documents to and from XML text. Each Write method passes
 * a body callback to one shared routine. That routine emits the declaration, the named root with
 * xsi and xsd prefix declarations, and the shared title, description and timestamp elements before
 * the callback adds its own. Each TryRead method checks the root name first, then the shared
 * elements, then its own, and reports any failure as false. UpdateWorkQuality instead edits a
 * parsed Work document in place, so elements it does not touch survive. Dates keep their
 * DateTimeKind, and numbers use XmlConvert's culture-independent forms.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Pelrenia.Workspace;

/// <summary>Reads and writes Brivirel's <c>.Project</c>, <c>.Experiment</c> and <c>.Work</c> properties XML.</summary>
public static class PropertiesXml
{
    /// <summary>
    /// Declared as the xsi and xsd prefixes on each root that Write emits; the readers compare only
    /// the root's local name, so these declarations play no part in reading.
    /// </summary>
    private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";
    private const string XsdNamespace = "http://www.w3.org/2001/XMLSchema";
    /// <summary>
    /// Each reader accepts a document only when its root's local name matches the name for its
    /// kind, so a Project document passed to TryReadWork returns false.
    /// </summary>
    internal const string ProjectRoot = "ProjectInfo";
    internal const string ExperimentRoot = "ExperimentInfo";
    internal const string WorkRoot = "WorkInfo";

    /// <summary>Serializes title, description, fit window and timestamp.</summary>
    public static string WriteProject(LibraryProjectProperties properties)
    {
        ArgumentNullException.ThrowIfNull(properties);
        return Write(ProjectRoot, writer =>
        {
            WriteBase(writer, properties.Title, properties.Description, properties.LastTitleChanged);
            writer.WriteElementString("Start", ToXml(properties.Start));
            writer.WriteElementString("End", ToXml(properties.End));
        });
    }

    /// <summary>Serializes title, description and date.</summary>
    public static string WriteExperiment(LibraryExperimentProperties properties)
    {
        ArgumentNullException.ThrowIfNull(properties);
        return Write(ExperimentRoot, writer =>
        {
            WriteBase(writer, properties.Title, properties.Description, properties.LastTitleChanged);
            writer.WriteElementString("Date", ToXml(properties.Date));
        });
    }

    /// <summary>Serializes title, description, associations and quality.</summary>
    public static string WriteWork(LibraryWorkProperties properties)
    {
        ArgumentNullException.ThrowIfNull(properties);
        return Write(WorkRoot, writer =>
        {
            WriteBase(writer, properties.Title, properties.Description, properties.LastTitleChanged);
            WriteStrings(writer, "RelatedSamplesToXml", properties.RelatedSamples);
            WriteStrings(writer, "RelatedDiffractometersToXml", properties.RelatedDiffractometers);
            // XmlConvert formats floats with invariant rules, so 1.5F becomes "1.5" whatever the
            // machine's locale, and TryFloat parses with the same rules.
            writer.WriteElementString("Chi2", XmlConvert.ToString(properties.Chi2));
            writer.WriteElementString("Rwp", XmlConvert.ToString(properties.Rwp));
        });
    }

    /// <summary>Returns false (leaving the caller on defaults) when the document is unreadable or of another kind.</summary>
    public static bool TryReadProject(string text, out LibraryProjectProperties? properties)
    {
        // Cleared first so every false return leaves the out value null.
        properties = null;
        if (!TryRoot(text, ProjectRoot, out var root)) return false;
        // Title and Description may be absent and then come back null; only an unparseable
        // LastTitleChanged fails here.
        if (!TryBase(root!, out var title, out var description, out var changed)) return false;
        // A missing Start or End yields default(DateTime) rather than failure; only unparseable
        // date text makes the whole read fail.
        if (!TryDate(root!, "Start", out var start) || !TryDate(root!, "End", out var end)) return false;
        properties = new LibraryProjectProperties(title, description, changed, start, end);
        return true;
    }

    /// <summary>As <see cref="TryReadProject"/> for an Experiment.</summary>
    public static bool TryReadExperiment(string text, out LibraryExperimentProperties? properties)
    {
        properties = null;
        if (!TryRoot(text, ExperimentRoot, out var root)) return false;
        if (!TryBase(root!, out var title, out var description, out var changed)) return false;
        if (!TryDate(root!, "Date", out var date)) return false;
        properties = new LibraryExperimentProperties(title, description, changed, date);
        return true;
    }

    /// <summary>As <see cref="TryReadProject"/> for a Work, including its quality figures.</summary>
    public static bool TryReadWork(string text, out LibraryWorkProperties? properties)
    {
        properties = null;
        if (!TryRoot(text, WorkRoot, out var root)) return false;
        if (!TryBase(root!, out var title, out var description, out var changed)) return false;
        // A missing Chi2 or Rwp reads as 0. The sample and diffractometer lists cannot fail and
        // come back empty when absent.
        if (!TryFloat(root!, "Chi2", out var chi2) || !TryFloat(root!, "Rwp", out var rwp)) return false;
        properties = new LibraryWorkProperties(title, description, changed,
            Strings(root!, "RelatedSamplesToXml"), Strings(root!, "RelatedDiffractometersToXml"),
            chi2, rwp);
        return true;
    }

    /// <summary>
    /// Updates only Chi2 and Rwp in an existing Work-properties document, leaving
    /// title, description, timestamp, samples and diffractometers intact.
    /// </summary>
    public static string? UpdateWorkQuality(string text, float chi2, float? rwp)
    {
        // Returns null rather than the input when the text is blank, malformed or not a Work
        // document.
        if (!TryRoot(text, WorkRoot, out var root)) return null;
        SetValue(root!, "Chi2", XmlConvert.ToString(chi2));
        // A null rwp leaves any existing Rwp element untouched. A Chi2 or Rwp element that is
        // missing is appended at the end of the root.
        if (rwp is { } rwpValue) SetValue(root!, "Rwp", XmlConvert.ToString(rwpValue));
        // Saved with the same indentation and CRLF line endings as newly written documents.
        return Serialize(root!.Document!);
    }

    private static string Write(string rootName, Action<XmlWriter> body)
    {
        using var sw = new Utf8StringWriter();
        // The inner using block disposes the XmlWriter, flushing its buffered output into sw;
        // reading sw before that point would return incomplete text.
        using (var writer = XmlWriter.Create(sw, Settings()))
        {
            writer.WriteStartDocument();
            writer.WriteStartElement(rootName);
            writer.WriteAttributeString("xmlns", "xsi", null, XsiNamespace);
            writer.WriteAttributeString("xmlns", "xsd", null, XsdNamespace);
            body(writer);
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }
        return sw.ToString();
    }

    /// <summary>A string writer whose XML declaration says utf-8, the encoding the properties files are saved in.</summary>
    public sealed class Utf8StringWriter : StringWriter
    {
        public Utf8StringWriter() : base(CultureInfo.InvariantCulture) { }

        /// <summary>
        /// StringWriter otherwise reports UTF-16, and XmlWriter copies the writer's encoding name
        /// into the XML declaration.
        /// </summary>
        public override Encoding Encoding => Encoding.UTF8;
    }

    private static string Serialize(XDocument document)
    {
        using var sw = new Utf8StringWriter();
        using (var writer = XmlWriter.Create(sw, Settings())) document.Save(writer);
        return sw.ToString();
    }

    /// <summary>
    /// Indented output with CRLF line endings, shared by Write and Serialize so new and updated
    /// documents look alike.
    /// </summary>
    private static XmlWriterSettings Settings() => new() { Indent = true, NewLineChars = "\r\n" };

    private static void WriteBase(XmlWriter writer, string? title, string? description, DateTime changed)
    {
        // A null title or description writes no element, and the readers turn that back into null.
        // An empty string writes an empty element and reads back as an empty string.
        if (title is not null) writer.WriteElementString("Title", title);
        if (description is not null) writer.WriteElementString("Description", description);
        writer.WriteElementString("LastTitleChanged", ToXml(changed));
    }

    private static void WriteStrings(XmlWriter writer, string name, IReadOnlyList<string> values)
    {
        writer.WriteStartElement(name);
        // A null list writes an empty wrapper element, so the wrapper is always present. Each
        // value becomes a child named "string", the shape that Strings reads back.
        foreach (var value in values ?? Array.Empty<string>()) writer.WriteElementString("string", value);
        writer.WriteEndElement();
    }

    /// <summary>
    /// RoundtripKind keeps the DateTimeKind: UTC values end in Z, Local values carry their offset
    /// and Unspecified values carry neither. TryDate parses with the same mode.
    /// </summary>
    private static string ToXml(DateTime value) =>
        XmlConvert.ToString(value, XmlDateTimeSerializationMode.RoundtripKind);

    private static bool TryRoot(string text, string rootName, out XElement? root)
    {
        root = null;
        if (string.IsNullOrWhiteSpace(text)) return false;
        try
        {
            // Any leading byte-order-mark characters are removed before parsing. Parse errors
            // become false rather than escaping as exceptions.
            var document = XDocument.Parse(text.TrimStart('\uFEFF'));
            // Only the local name is compared, so a root in some namespace but with the expected
            // name still matches.
            if (document.Root is null || document.Root.Name.LocalName != rootName) return false;
            root = document.Root;
            return true;
        }
        catch (XmlException) { return false; }
    }

    private static bool TryBase(XElement root, out string? title, out string? description, out DateTime changed)
    {
        title = root.Element("Title")?.Value;
        description = root.Element("Description")?.Value;
        return TryDate(root, "LastTitleChanged", out changed);
    }

    private static bool TryDate(XElement root, string name, out DateTime value)
    {
        value = default;
        var element = root.Element(name);
        // An absent element counts as success with default(DateTime), so partial documents still
        // load.
        if (element is null) return true;
        try { value = XmlConvert.ToDateTime(element.Value, XmlDateTimeSerializationMode.RoundtripKind); return true; }
        catch (FormatException) { return false; }
    }

    private static bool TryFloat(XElement root, string name, out float value)
    {
        value = 0F;
        var element = root.Element(name);
        // An absent element counts as success with 0. Text that is not a float, or that lies
        // outside float range, fails the read.
        if (element is null) return true;
        try { value = XmlConvert.ToSingle(element.Value); return true; }
        catch (Exception ex) when (ex is FormatException or OverflowException) { return false; }
    }

    private static IReadOnlyList<string> Strings(XElement root, string name)
    {
        var element = root.Element(name);
        if (element is null) return Array.Empty<string>();
        // Collects only direct children named "string", in document order; other children are
        // ignored.
        return [.. element.Elements("string").Select(item => item.Value)];
    }

    private static void SetValue(XElement root, string name, string value)
    {
        var element = root.Element(name);
        // Assigning Value replaces all of the element's existing content, including any child
        // elements, with the single text value.
        if (element is not null) element.Value = value;
        else root.Add(new XElement(name, value));
    }
}
