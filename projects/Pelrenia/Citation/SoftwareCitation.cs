using System.Text;

namespace Pelrenia.Citation;

/// <summary>How to cite one program: authors, year, title, version and link.</summary>
public sealed record CitedSoftware(IReadOnlyList<string> Authors, string Year, string Title, string Version, string Doi, string Url);

/// <summary>The citations of Brivirel and of its engine Pelrenia, as the installation's Citation folder gives them.</summary>
public sealed record CitationRecord(CitedSoftware Brivirel, CitedSoftware Pelrenia);

/// <summary>Reads the software citation of the installation and writes it in APA style.</summary>
public interface ISoftwareCitation
{
    /// <summary>The citation of the Citation folder; null when the folder or its reference file cannot be read.</summary>
    CitationRecord? TryRead(string? folder);

    /// <summary>The APA reference of one of the record's programs, with its DOI or address unless <paramref name="withLink"/> is false.</summary>
    string Apa(CitationRecord record, CitedSoftware software, bool withLink = true);
}

/// <summary>
/// The citation read from <c>brivirel_reference.ris</c> of the Citation folder: one RIS record
/// (TY COMP) for Brivirel and one for Pelrenia, told apart by their titles.
/// </summary>
public sealed class SoftwareCitation : ISoftwareCitation
{
    public const string ReferenceFile = "brivirel_reference.ris";

    public CitationRecord? TryRead(string? folder)
    {
        if (string.IsNullOrWhiteSpace(folder)) return null;
        string path = Path.Combine(folder, ReferenceFile);
        string[] lines;
        try
        {
            lines = File.ReadAllLines(path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return null;
        }

        var records = new List<CitedSoftware>();
        var authors = new List<string>();
        var fields = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (string raw in lines)
        {
            // A RIS line is "XY  - value"; ER closes a record.
            if (raw.Length < 5 || raw[2] != ' ' || raw[3] != ' ' || raw[4] != '-') continue;
            string tag = raw[..2];
            string value = raw.Length > 6 ? raw[6..].Trim() : string.Empty;
            if (tag == "ER")
            {
                records.Add(new CitedSoftware([.. authors], fields.GetValueOrDefault("PY", string.Empty),
                    fields.GetValueOrDefault("TI", string.Empty), fields.GetValueOrDefault("ET", string.Empty),
                    fields.GetValueOrDefault("DO", string.Empty), fields.GetValueOrDefault("UR", string.Empty)));
                authors.Clear();
                fields.Clear();
            }
            else if (tag is "AU" or "A1") authors.Add(value);
            else fields.TryAdd(tag, value);
        }

        CitedSoftware? brivirel = records.FirstOrDefault(r => r.Title.StartsWith("Brivirel", StringComparison.OrdinalIgnoreCase));
        CitedSoftware? pelrenia = records.FirstOrDefault(r => r.Title.StartsWith("Pelrenia", StringComparison.OrdinalIgnoreCase));
        return brivirel is null || pelrenia is null ? null : new CitationRecord(brivirel, pelrenia);
    }

    public string Apa(CitationRecord record, CitedSoftware software, bool withLink = true)
    {
        ArgumentNullException.ThrowIfNull(software);
        var sb = new StringBuilder();
        // APA: "Last, F., Last, F., & Last, F. (Year). Title (Version x) [Computer software]. Link"
        sb.Append(software.Authors.Count switch
        {
            0 => string.Empty,
            1 => software.Authors[0],
            _ => string.Join(", ", software.Authors.Take(software.Authors.Count - 1)) + ", & " + software.Authors[^1]
        });
        if (sb.Length > 0) sb.Append(' ');
        sb.Append('(').Append(string.IsNullOrEmpty(software.Year) ? "n.d." : software.Year).Append("). ");
        sb.Append(software.Title);
        if (!string.IsNullOrEmpty(software.Version)) sb.Append(" (Version ").Append(software.Version).Append(')');
        sb.Append(" [Computer software].");
        if (withLink)
        {
            string link = !string.IsNullOrEmpty(software.Doi) ? "https://doi.org/" + software.Doi : software.Url;
            if (!string.IsNullOrEmpty(link)) sb.Append(' ').Append(link);
        }
        return sb.ToString();
    }
}
