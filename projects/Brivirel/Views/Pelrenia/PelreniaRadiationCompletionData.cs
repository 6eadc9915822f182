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
/// Completion data for view_radiation — shows Kalpha1(Anode) in list,
/// with (λ, intensity) details in description footer.
/// Inserts λ{±esd} intensity // label.
/// </summary>
internal sealed partial class PelreniaRadiationCompletionData : ICompletionData
{
    private const double ItemFontSize = 11;
    private const double DescFontSize = 10;

    private readonly RadiationInfo _info;
    /// <summary>
    /// Description footer content for <see cref="AvaloniaEdit.CodeCompletion.ICompletionData.Description"/>
    /// when <c>FilteredCompletionData.FoundParameterDescription</c> is null.
    /// Returns independent instances for list (no parent) and footer (has parent) contexts.
    /// </summary>
    private readonly Func<Control>? _entryDeclarationContentFactory;

    private readonly string _kName;
    private readonly string _label;
    private readonly string _insertionText;

    public PelreniaRadiationCompletionData(RadiationInfo info, Func<Control>? entryDeclarationContentFactory = null)
    {
        _info = info;
        _entryDeclarationContentFactory = entryDeclarationContentFactory;

        _kName = info.K switch
        {
            RadiationList.Klist.Kalpha1 => "Kalpha1",
            RadiationList.Klist.Kalpha2 => "Kalpha2",
            RadiationList.Klist.Kbeta => "Kbeta",
            _ => info.K.ToString()
        };
        // The label combines line name and anode, e.g. Kalpha1 with a Cu anode gives
        // "Kalpha1(Cu)"; unlisted K values use their enum name.
        _label = $"{_kName}({info.Anode})";

        // G10 with invariant culture keeps up to ten significant digits and a period decimal
        // separator for the script parser.
        var lambdaStr = info.Lambda.ToString("G10", CultureInfo.InvariantCulture);
        // RadiationList gives no uncertainty for its wavelengths, so the esd written is 0.
        var esdStr = Brivirel.Services.PelreniaRadiationHelper.FormatEsd(0.0);
        var intStr = Brivirel.Services.PelreniaRadiationHelper.FormatIntensity(info.Intensity);
        // Doubled braces emit literal braces, so the result reads like "1.5406{±esd} intensity //
        // Kalpha1(Cu)".
        _insertionText = $"{lambdaStr}{{±{esdStr}}} {intStr} // {_label}";
    }

    public string Text => _label;

    /// <summary>List item content: Kalpha1(Anode) only (λ, intensity in description footer).</summary>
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
        // Prepends a space when the preceding character is not whitespace, keeping the inserted
        // wavelength a separate token.
        bool needsSpaceBefore = curOffset > 0 && !char.IsWhiteSpace(textArea.Document.GetCharAt(curOffset - 1));
        textArea.Document.Replace(
            completionSegment,
            needsSpaceBefore
                ? " " + _insertionText
                : _insertionText);
    }

    private TextBlock CreateItemContent()
    {
        // Each access returns a fresh TextBlock, so list and other hosts never share one control
        // instance.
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
