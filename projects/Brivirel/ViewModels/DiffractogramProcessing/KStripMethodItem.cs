using System.Collections.Generic;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>Método de remoção Kα₂ selecionável no seletor.</summary>
public sealed class KStripMethodItem
{
    /// <summary>
    /// References are kept as given, not copied; the caller owns the list.
    /// </summary>
    public KStripMethodItem(
        KStripMethod method,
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
    public KStripMethod Method { get; }

    /// <summary>Texto exibido no seletor.</summary>
    public string Label { get; }

    /// <summary>Título descritivo do método.</summary>
    public string Title { get; }

    /// <summary>Referências bibliográficas do método.</summary>
    public IReadOnlyList<PaperReference> References { get; }

    /// <summary>
    /// The selector falls back to ToString for display, so this returns the short label rather than
    /// the title.
    /// </summary>
    public override string ToString() => Label;
}
