using System;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Layout;

namespace Brivirel.Views.Pelrenia;

/// <summary>
/// The description footers of the radiation and monochromator items: the line's values, then the
/// declaration of the entry being completed (a fresh control on each call, as the footer and the
/// list each need their own).
/// </summary>
internal static class PelreniaCompletionDescription
{
    internal static Control Build(string details, double fontSize, Func<Control>? declaration)
    {
        var panel = new StackPanel { Orientation = Orientation.Vertical, Spacing = 4 };
        panel.Children.Add(new TextBlock { Text = details, FontSize = fontSize, TextWrapping = Avalonia.Media.TextWrapping.Wrap });
        if (declaration?.Invoke() is { } content) panel.Children.Add(content);
        return panel;
    }
}

internal sealed partial class PelreniaRadiationCompletionData
{
    private Control CreateDescriptionContent() => PelreniaCompletionDescription.Build(
        $"{_label}: λ = {_info.Lambda.ToString("G10", CultureInfo.InvariantCulture)} Å, intensity {Brivirel.Services.PelreniaRadiationHelper.FormatIntensity(_info.Intensity)}",
        DescFontSize, _entryDeclarationContentFactory);
}

internal sealed partial class PelreniaMonochromatorCompletionData
{
    private Control CreateDescriptionContent() => PelreniaCompletionDescription.Build(
        $"{_analyzerName}: 2θ = {_twoThetaText}° (cos 2θ = {_cosText}) for λ = {_lambda.ToString("G10", CultureInfo.InvariantCulture)} Å",
        DescFontSize, _entryDeclarationContentFactory);
}
