using System;
using System.Globalization;
using AvaloniaEdit.CodeCompletion;
using AvaloniaEdit.Document;
using AvaloniaEdit.Editing;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Pelrenia.Basic;
using Brivirel.ViewModels.Pelrenia;

namespace Brivirel.Views.Pelrenia;

/// <summary>
/// Completion data for view_twotheta — shows analyzer name (e.g. "Si(220)") in list,
/// with (2θ, λ) details in description footer.
/// Inserts the value (2θ or cos 2θ) followed by a "// analyzer" comment.
/// </summary>
internal sealed partial class PelreniaMonochromatorCompletionData : ICompletionData
{
    private const double ItemFontSize = 11;
    private const double DescFontSize = 10;

    private readonly MonochromatorInfo _info;
    private readonly double _twoTheta;
    private readonly double _lambda;
    private readonly MonochromatorCompletionValueKind _valueKind;
    /// <summary>
    /// Description footer content for <see cref="AvaloniaEdit.CodeCompletion.ICompletionData.Description"/>
    /// when <c>FilteredCompletionData.FoundParameterDescription</c> is null.
    /// Returns independent instances for list (no parent) and footer (has parent) contexts.
    /// </summary>
    private readonly Func<Control>? _entryDeclarationContentFactory;

    private readonly string _crystalName;
    private readonly string _hkl;
    private readonly string _analyzerName;
    private readonly string _label;
    private readonly string _twoThetaText;
    private readonly string _cosText;
    private readonly string _valueText;
    private readonly string _insertionText;

    public PelreniaMonochromatorCompletionData(
        MonochromatorInfo info,
        double twoTheta,
        double cosTwoTheta,
        double lambda,
        Func<Control>? entryDeclarationContentFactory = null,
        MonochromatorCompletionValueKind valueKind = MonochromatorCompletionValueKind.TwoThetaDegrees)
    {
        _info = info;
        _twoTheta = twoTheta;
        _lambda = lambda;
        _valueKind = valueKind;
        _entryDeclarationContentFactory = entryDeclarationContentFactory;
        // The list label is built from the crystal name plus the first three HKL indices, e.g.
        // crystal Si with HKL {2,2,0} gives "Si(220)".
        _crystalName = info.Crystal.ToString();
        // An HKL with fewer than three entries (or null) yields an empty string, and the label
        // falls back to the bare crystal name.
        _hkl = info.HKL is { Length: >= 3 }
            ? $"{info.HKL[0]}{info.HKL[1]}{info.HKL[2]}"
            : string.Empty;
        _analyzerName = string.IsNullOrEmpty(_hkl)
            ? _crystalName
            : $"{_crystalName}({_hkl})";
        _label = _analyzerName;
        // Invariant culture keeps the decimal point a period, so inserted numbers parse as script
        // literals regardless of the user's locale.
        var invariant = CultureInfo.InvariantCulture;
        // At most two decimals, trailing zeros dropped: 47.3000 becomes "47.3".
        _twoThetaText = twoTheta.ToString("0.##", invariant);
        // Cosine keeps up to six decimals since it carries far less magnitude than the angle in
        // degrees.
        _cosText = cosTwoTheta.ToString("0.######", invariant);
        _valueText = _valueKind == MonochromatorCompletionValueKind.CosineTwoTheta
            ? _cosText
            : _twoThetaText;
        // Only the value chosen by the value kind is inserted, tagged by a trailing comment naming
        // the analyzer, e.g. "47.3 // Si(220) analyzer".
        _insertionText = $"{_valueText} // {_analyzerName} analyzer";
    }

    public string Text => _label;

    /// <summary>List item content: analyzer name only (2θ, λ in description footer).</summary>
    public object? Content => CreateItemContent();

    /// <summary>
    /// Description footer content — used as fallback when FoundParameterDescription is null.
    /// </summary>
    public object? Description => CreateDescriptionContent();

    public IImage? Image => null;

    public double Priority => 0;

    public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
    {
        int curOffset = completionSegment.Offset;
        // A space is inserted first when the previous character is not whitespace so the value
        // does not fuse with the preceding token; at offset 0 no space is added.
        bool needsSpaceBefore = curOffset > 0 && !char.IsWhiteSpace(textArea.Document.GetCharAt(curOffset - 1));
        textArea.Document.Replace(
            completionSegment,
            needsSpaceBefore
                ? " " + _insertionText
                : _insertionText);
    }

    /// <summary>
    /// Creates TextBlock for list item content — displays analyzer name (e.g. "Si(220)").
    /// Explicitly applies Text foreground because AvaloniaEdit list items use
    /// transparent background (selection indicated by PART_SelectionPresenter).
    /// </summary>
    private TextBlock CreateItemContent()
    {
        // A new TextBlock is created on each access, so each caller gets its own control rather
        // than one shared across visual parents.
        var textBlock = new TextBlock { Text = _label, FontSize = ItemFontSize, Margin = new Thickness(0), Padding = new Thickness(0) };

        // AvaloniaEdit list items have transparent background — explicitly apply text foreground.
        // (Selected indicated by PART_SelectionPresenter highlight, not by Foreground change.)
        if (Application.Current?.TryFindResource("Brivirel.Brush.Text",
                Application.Current.ActualThemeVariant, out var brushObj) == true
            && brushObj is IBrush brush)
        {
            textBlock.Foreground = brush;
        }

        return textBlock;
    }
}
