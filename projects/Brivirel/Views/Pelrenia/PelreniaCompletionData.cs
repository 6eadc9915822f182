/*
 * Wraps one ClassInfo as an AvaloniaEdit completion item: Text holds the class's ObjectClass, and
 * Complete writes it over the given segment in one Replace call. Content, Description and
 * DeclarationContent are computed properties, so each read builds fresh controls through
 * PelreniaCompletionPresenter. The description and declaration variants put their text block
 * inside the shared accent-framed Border from CreateCompletionBorder. Brushes are looked up by
 * resource key once, when a control is built, against the application's current theme variant.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Styling;
using Pelrenia.Basic;
using System;
using AvaloniaEdit.CodeCompletion;
using AvaloniaEdit.Document;
using AvaloniaEdit.Editing;

namespace Brivirel.Views.Pelrenia;

/// <summary>
/// Один пункт выпадающего списка автодополнения Pelrenia. Вставляет имя
/// класса целиком одним вызовом
/// <see cref="TextDocument.Replace(ISegment,string)"/>.
/// </summary>
internal sealed class PelreniaCompletionData : ICompletionData
{
    private static readonly CornerRadius completionCornerRadius = new(4);
    private static readonly Thickness completionDescriptionPadding = new(4, 2, 4, 2);

    private const double CompletionItemFontSize = 11;
    private const double CompletionDescriptionFontSize = 11;

    public PelreniaCompletionData(ClassInfo classInfo)
    {
        ClassInfo = classInfo;
        // Text is both the string Complete inserts and the string the popup filters and ranks
        // through GetMatchQuality.
        Text = classInfo.ObjectClass;
    }

    public ClassInfo ClassInfo { get; }

    public string Text { get; }

    /// <summary>
    /// Контент строки в списке.
    /// </summary>
    public object? Content => CreateContent(ClassInfo);

    /// <summary>
    /// Описание всплывает в отдельном боксе справа от списка
    /// (см. <see cref="PelreniaCompletionPopup"/>).
    /// </summary>
    public object? Description => CreateDescription(ClassInfo);

    /// <summary>
    /// Объявления выбранного класса в рамке описания.
    /// </summary>
    public Control DeclarationContent => CreateDeclarationContent(ClassInfo);

    /// <summary>
    /// No icon is supplied for any item.
    /// </summary>
    public IImage? Image => null;

    /// <summary>
    /// Property entries get priority 0 and every other class gets 1.
    /// </summary>
    public double Priority =>
        ClassInfo.IsProperty ? 0d : 1d;

    public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
    {
        // The whole segment, for example the typed prefix between the popup's clamped start and
        // end offsets, is replaced by the full class name, so the prefix is not left in front of
        // it.
        textArea.Document.Replace(completionSegment, Text);
    }

    /// <summary>
    /// Backs Content, so every read of that property calls this again and returns a new TextBlock.
    /// The foreground is set only if the text brush resource resolves.
    /// </summary>
    private static TextBlock CreateContent(ClassInfo classInfo)
    {
        var content = PelreniaCompletionPresenter.CreateContentTextBlock(classInfo, CompletionItemFontSize);
        ApplyBrushResource(content, TextBlock.ForegroundProperty, "Brivirel.Brush.Text");

        return content;
    }

    /// <summary>
    /// Контент описания обёрнут в рамку с акцентным фоном, чтобы описание
    /// выглядело как отдельный блок, а не голый текст.
    /// </summary>
    private static Border CreateDescription(ClassInfo classInfo)
    {
        var description = PelreniaCompletionPresenter.CreateDescriptionTextBlock(classInfo, CompletionDescriptionFontSize);
        ApplyBrushResource(description, TextBlock.ForegroundProperty, "Brivirel.Brush.Text");

        // The same padding and the same two resource keys are repeated in all three framing
        // builders, so they must be edited together to keep the frames matching.
        var border = CreateCompletionBorder(
                completionDescriptionPadding,
                backgroundResourceKey: "Brivirel.Brush.AccentContainer",
                borderResourceKey: "Brivirel.Brush.AccentPalette.Base");
        border.Child = description;

        return border;
    }

    /// <summary>
    /// Объявления выбранного класса, обёрнутые в ту же тонкую рамку, что и
    /// описание.
    /// </summary>
    private static Border CreateDeclarationContent(ClassInfo classInfo)
    {
        var declaration = PelreniaCompletionPresenter.CreateDeclarationsTextBlock(classInfo, CompletionDescriptionFontSize);
        ApplyBrushResource(declaration, TextBlock.ForegroundProperty, "Brivirel.Brush.Text");

        var border = CreateCompletionBorder(
                completionDescriptionPadding,
                backgroundResourceKey: "Brivirel.Brush.AccentContainer",
                borderResourceKey: "Brivirel.Brush.AccentPalette.Base");
        border.Child = declaration;

        return border;
    }

    /// <summary>
    /// Строит контрол сигнатуры одного метода в той же рамке, что и описание.
    /// </summary>
    public static Border CreateDeclarationContent(DeclarationInfo declaration)
    {
        // Unlike the private ClassInfo overload, this one is public and takes a single
        // DeclarationInfo, so callers can frame one signature without a completion item. Overload
        // resolution picks it by argument type.
        var declarationTextBlock = PelreniaCompletionPresenter.CreateDeclarationTextBlock(declaration, CompletionDescriptionFontSize);
        ApplyBrushResource(declarationTextBlock, TextBlock.ForegroundProperty, "Brivirel.Brush.Text");

        var border = CreateCompletionBorder(
                completionDescriptionPadding,
                backgroundResourceKey: "Brivirel.Brush.AccentContainer",
                borderResourceKey: "Brivirel.Brush.AccentPalette.Base");
        border.Child = declarationTextBlock;

        return border;
    }

    private static Border CreateCompletionBorder(
        Thickness padding,
        string backgroundResourceKey,
        string borderResourceKey)
    {
        // The thickness is always 1, but the border brush stays unset if its resource is missing,
        // and the frame then has no visible edge.
        var border = new Border
        {
            Padding = padding,
            CornerRadius = completionCornerRadius,
            BorderThickness = new Thickness(1),
        };

        ApplyBrushResource(border, Border.BackgroundProperty, backgroundResourceKey);
        ApplyBrushResource(border, Border.BorderBrushProperty, borderResourceKey);

        return border;
    }

    private static void ApplyBrushResource(AvaloniaObject control, AvaloniaProperty property, string resourceKey)
    {
        // The key is looked up against the application's current ActualThemeVariant. With no
        // application, a missing key or a non-brush value, the property is left untouched. The
        // brush is stored as a local value rather than as a dynamic resource reference, so an
        // existing control keeps the old brush after a theme switch; only controls built
        // afterwards pick up the new one.
        if (Application.Current?.TryFindResource(resourceKey, Application.Current.ActualThemeVariant, out var brushObject) == true
            && brushObject is IBrush brush)
        {
            control.SetValue(property, brush, BindingPriority.LocalValue);
        }
    }
}
