using System.Collections.Generic;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>Método de detecção selecionável no seletor.</summary>
public sealed class PeakDetectionMethodItem
{
    /// <summary>
    /// References are stored as given; the list is shared with the caller.
    /// </summary>
    public PeakDetectionMethodItem(
        Brivirel.Models.DiffractogramProcessing.PeakDetectionMethod method,
        string label,
        string title,
        IReadOnlyList<PaperReference> references)
    {
        Method = method;
        Label = label;
        Title = title;
        References = references;
    }

    /// <summary>Identificador do método.</summary>
    public Brivirel.Models.DiffractogramProcessing.PeakDetectionMethod Method { get; }

    /// <summary>Texto exibido no seletor.</summary>
    public string Label { get; }

    /// <summary>Título descritivo do método.</summary>
    public string Title { get; }

    /// <summary>Referências bibliográficas do método.</summary>
    public IReadOnlyList<PaperReference> References { get; }

    /// <summary>
    /// Returns the label so selectors that display ToString show the short text.
    /// </summary>
    public override string ToString() => Label;
}
