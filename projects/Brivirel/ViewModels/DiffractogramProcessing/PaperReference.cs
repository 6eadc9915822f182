namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>Referência bibliográfica de um método.</summary>
public sealed class PaperReference
{
    public PaperReference(string citation, string doi)
    {
        Citation = citation;
        Doi = doi;
    }

    /// <summary>Autor, ano, journal e volume.</summary>
    public string Citation { get; }

    /// <summary>DOI (sem o prefixo https://doi.org/).</summary>
    public string Doi { get; }

    /// <summary>
    /// Built by plain concatenation, so Doi must not already carry the prefix or it would appear
    /// twice.
    /// </summary>
    public string Url => "https://doi.org/" + Doi;
}
