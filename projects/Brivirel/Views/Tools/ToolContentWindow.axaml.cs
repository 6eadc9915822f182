/*
 * Provides a window for tool content shown outside the main layout, and a host that links such a
 * window to a DetachToWindowViewModel. Attach keeps one host per view model in a weak table and
 * refreshes its owner callback on each call. The host hands showing and closing to a
 * DetachedWindowHost and closes the window once IsDetached becomes false. With placement tracking
 * on, the window restores the stored size, position and maximized state, then writes its placement
 * back as these change.
 */
using System;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Base;
using ReactiveUI;

namespace Brivirel.Views.Tools;

public partial class ToolContentWindow : Window
{
    public ToolContentWindow()
    {
        InitializeComponent();

        ImageExportPlacement.SetIsOffPage(this, true);
        // Lets content placed in this window be matched to views through ViewLocator.
        DataTemplates.Add(new ViewLocator());
    }
}

public sealed class ToolContentWindowHost
{
    private readonly DetachedWindowHost<Control> host;

    private ToolContentWindowHost(
        DetachToWindowViewModel state,
        object dataContext,
        string title,
        Func<Window?> owner)
    {
        host = new DetachedWindowHost<Control>(
            () => CreateWindow(state, title),
            (window, content) =>
            {
                window.Content = content;
                // The data context is cleared along with the content, so an empty window keeps no
                // reference to it.
                window.DataContext = content is null ? null : dataContext;
            },
            _ => state.BringBack(),
            () => { },
            owner);

        state.WhenAnyValue(x => x.IsDetached)
            .Where(detached => !detached)
            .Subscribe(_ => host.Close());
    }

    private static ToolContentWindow CreateWindow(DetachToWindowViewModel state, string title)
    {
        var window = new ToolContentWindow { Title = title };

        // Without tracking, the window keeps its default size and location, and nothing is saved.
        if (!state.TrackPlacement)
            return window;

        // These hold the last normal-state bounds. They change only while the window is in normal
        // state, so a maximized window still saves the size it returns to.
        var normalWidth = window.Width;
        var normalHeight = window.Height;
        int? normalX = null;
        int? normalY = null;

        void SaveNormalBounds()
        {
            if (window.WindowState == WindowState.Normal)
            {
                // Values such as NaN or sizes below the minimum are skipped, so they never replace
                // the last good value.
                if (double.IsFinite(window.Width) && window.Width >= window.MinWidth)
                    normalWidth = window.Width;

                if (double.IsFinite(window.Height) && window.Height >= window.MinHeight)
                    normalHeight = window.Height;

                normalX = window.Position.X;
                normalY = window.Position.Y;
            }

            state.Placement = new DetachedWindowPlacement(
                normalWidth,
                normalHeight,
                normalX,
                normalY,
                window.WindowState == WindowState.Maximized ? "Maximized" : "Normal");
        }

        if (state.Placement is { } placement)
        {
            if (double.IsFinite(placement.Width) && placement.Width >= window.MinWidth)
                window.Width = normalWidth = placement.Width;

            if (double.IsFinite(placement.Height) && placement.Height >= window.MinHeight)
                window.Height = normalHeight = placement.Height;

            // The position is applied only when both coordinates are stored. Manual startup
            // location keeps the startup placement from overriding it.
            if (placement.X is { } storedX && placement.Y is { } storedY)
            {
                normalX = storedX;
                normalY = storedY;
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Position = new PixelPoint(storedX, storedY);
            }

            // This matches the "Maximized" string written by SaveNormalBounds.
            if (placement.State == nameof(WindowState.Maximized))
                window.WindowState = WindowState.Maximized;
        }

        window.PositionChanged += (_, _) => SaveNormalBounds();
        window.PropertyChanged += (_, e) =>
        {
            if (e.Property == Layoutable.WidthProperty ||
                e.Property == Layoutable.HeightProperty ||
                e.Property == Window.WindowStateProperty)
            {
                SaveNormalBounds();
            }
        };
        // Saving on Closing records the final placement.
        window.Closing += (_, _) => SaveNormalBounds();

        return window;
    }
    public Control? Content => host.Content;
    public Window? Window => host.Window;

    public void Show(Control content) => host.Show(content);
    public void Close() => host.Close();

    /// <summary>Same host for the same view model. Owner may become available later.</summary>
    public static ToolContentWindowHost Attach(DetachToWindowViewModel state, object dataContext,
        string title, Func<Window?> owner)
    {
        ArgumentNullException.ThrowIfNull(state);
        ArgumentNullException.ThrowIfNull(dataContext);
        ArgumentNullException.ThrowIfNull(title);
        ArgumentNullException.ThrowIfNull(owner);

        // A host is created only on the first call for a state. Later calls reuse it, keep its
        // first dataContext and title, and replace only its owner.
        var attached = hosts.GetValue(state, s => new ToolContentWindowHost(s, dataContext, title, owner));
        attached.host.Owner = owner;
        return attached;
    }

    private static readonly ConditionalWeakTable<DetachToWindowViewModel, ToolContentWindowHost> hosts = [];
}
