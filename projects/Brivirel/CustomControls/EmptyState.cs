/*
 * A placeholder control that builds its visual tree in code, not from a style template. The
 * constructor installs a template whose factory calls Build. Build creates an icon, a text block
 * and a button and binds each one to this control's styled properties through observables, so
 * later property changes update the visuals live. The icon and the button hide themselves when
 * there is nothing to show, so they take up no room in the stack.
 */
using System.Reactive.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Metadata;

namespace Brivirel.CustomControls;

/// <summary>
/// What a page shows while it has nothing to show: an icon, a line saying why and, when
/// ButtonText is set, a button for the first step (its Command).
/// </summary>
public class EmptyState : TemplatedControl
{
    public static readonly StyledProperty<Geometry?> IconProperty =
        AvaloniaProperty.Register<EmptyState, Geometry?>(nameof(Icon));

    public static readonly StyledProperty<string?> TextProperty =
        AvaloniaProperty.Register<EmptyState, string?>(nameof(Text));

    public static readonly StyledProperty<string?> ButtonTextProperty =
        AvaloniaProperty.Register<EmptyState, string?>(nameof(ButtonText));

    public static readonly StyledProperty<ICommand?> CommandProperty =
        AvaloniaProperty.Register<EmptyState, ICommand?>(nameof(Command));

    public Geometry? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }

    /// <summary>
    /// Content lets XAML set Text from the element's inner text.
    /// </summary>
    [Content]
    public string? Text { get => GetValue(TextProperty); set => SetValue(TextProperty, value); }

    public string? ButtonText { get => GetValue(ButtonTextProperty); set => SetValue(ButtonTextProperty, value); }

    public ICommand? Command { get => GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

    public EmptyState()
    {
        // The control centres itself unless its parent or a style overrides these values.
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Center;
        // Each time the template is applied, Build creates fresh child controls bound to this
        // instance.
        Template = new FuncControlTemplate<EmptyState>((owner, _) => owner.Build());
    }

    private Control Build()
    {
        var icon = new PathIcon { Width = 40, Height = 40, Opacity = 0.6 };
        icon.Bind(PathIcon.DataProperty, this.GetObservable(IconProperty));
        // The icon is hidden while Icon is null, so the text moves to the top.
        icon.Bind(IsVisibleProperty, this.GetObservable(IconProperty).Select(g => g is not null));
        // Text longer than 360 pixels wraps onto centred lines instead of widening the control.
        var text = new TextBlock { TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, MaxWidth = 360, Opacity = 0.8 };
        text.Bind(TextBlock.TextProperty, this.GetObservable(TextProperty));
        var button = new Button { HorizontalAlignment = HorizontalAlignment.Center };
        button.Bind(ContentControl.ContentProperty, this.GetObservable(ButtonTextProperty));
        button.Bind(Button.CommandProperty, this.GetObservable(CommandProperty));
        // The button is hidden while ButtonText is null or empty, even when a Command is set.
        button.Bind(IsVisibleProperty, this.GetObservable(ButtonTextProperty).Select(t => !string.IsNullOrEmpty(t)));
        return new StackPanel
        {
            Spacing = 12,
            HorizontalAlignment = HorizontalAlignment.Center,
            Children = { icon, text, button },
        };
    }
}
