using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Brivirel.Behaviors;

/// <summary>
/// Url="..." on a button opens that address in the default browser when the button is clicked
/// (the paper references of the processing tools).
/// </summary>
public static class OpenUrlBehavior
{
    public static readonly AttachedProperty<string?> UrlProperty =
        AvaloniaProperty.RegisterAttached<Button, string?>("Url", typeof(OpenUrlBehavior));

    static OpenUrlBehavior()
    {
        UrlProperty.Changed.AddClassHandler<Button>((button, e) =>
        {
            button.Click -= OnClick;
            if (e.NewValue is string { Length: > 0 }) button.Click += OnClick;
        });
    }

    public static string? GetUrl(Button button) => button.GetValue(UrlProperty);

    public static void SetUrl(Button button, string? value) => button.SetValue(UrlProperty, value);

    private static void OnClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button button || !Uri.TryCreate(GetUrl(button), UriKind.Absolute, out var uri)) return;
        TopLevel.GetTopLevel(button)?.Launcher.LaunchUriAsync(uri);
    }
}
