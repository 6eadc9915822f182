using System;
using Avalonia.Controls;

namespace Brivirel.CustomControls;

/// <summary>
/// Hosts content of type <typeparamref name="T"/> in a separate window: Show opens the window (or
/// refreshes it), Clear empties it and Close shuts it. Whenever the window closes, by the user or by
/// Close, the content is unbound first, then onClosed gets it back and onRelocated runs.
/// </summary>
public sealed class DetachedWindowHost<T> where T : class
{
    private readonly Func<Window> create;
    private readonly Action<Window, T?> onOpened;
    private readonly Action<T?> onClosed;
    private readonly Action onRelocated;

    public DetachedWindowHost(Func<Window> create, Action<Window, T?> onOpened, Action<T?> onClosed,
        Action onRelocated, Func<Window?> ownerWindow)
    {
        this.create = create;
        this.onOpened = onOpened;
        this.onClosed = onClosed;
        this.onRelocated = onRelocated;
        Owner = ownerWindow;
    }

    /// <summary>The open window, null while none is shown.</summary>
    public Window? Window { get; private set; }

    /// <summary>What the window holds now; null when closed or cleared.</summary>
    public T? Content { get; private set; }

    /// <summary>Gives the main window the detached one belongs to, read each time a window opens.</summary>
    public Func<Window?> Owner { get; set; }

    public void Show(T content)
    {
        if (Window is null)
        {
            var window = create();
            window.Closed += OnWindowClosed;
            Window = window;
            Content = content;
            onOpened(window, content);
            if (Owner() is { } owner) window.Show(owner);
            else window.Show();
            return;
        }

        Content = content;
        onOpened(Window, content);
        Window.Activate();
    }

    /// <summary>Keeps the window open with nothing in it.</summary>
    public void Clear()
    {
        if (Window is null) return;
        Content = null;
        onOpened(Window, null);
    }

    public void Close() => Window?.Close();

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        var window = (Window)sender!;
        window.Closed -= OnWindowClosed;
        var content = Content;
        Content = null;
        // The content leaves the window first, so it can take its place on the page again.
        onOpened(window, null);
        Window = null;
        onClosed(content);
        onRelocated();
    }
}
