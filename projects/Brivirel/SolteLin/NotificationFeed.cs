using System;
using System.Reactive.Subjects;
using System.Threading;

namespace SolteLin;

/// <summary>A notification as the feed passes it on: its severity and message.</summary>
public sealed record NotificationEntry(byte Severity, string Message);

/// <summary>
/// Hands every notification on to the notifier it wraps and also publishes it on Entries, so a
/// status bar can show the last warning or error.
/// </summary>
public sealed class NotificationFeed(IGOSNotification notifier) : IGOSNotification
{
    private readonly Subject<NotificationEntry> entries = new();

    public IObservable<NotificationEntry> Entries => entries;

    public bool UIContextIsNull => notifier.UIContextIsNull;

    public void SetUIContext(SynchronizationContext uiContext) => notifier.SetUIContext(uiContext);

    public void AddNotification(byte severity, string message, bool showBallon)
    {
        notifier.AddNotification(severity, message, showBallon);
        entries.OnNext(new NotificationEntry(severity, message));
    }

    public void AddNotification(byte severity, string message, bool showBallon, string actionText, Action action)
    {
        notifier.AddNotification(severity, message, showBallon, actionText, action);
        entries.OnNext(new NotificationEntry(severity, message));
    }

    public void AddNotification(byte severity, string message, bool showBallon, string actionText, Action action, string secondActionText, Action secondAction)
    {
        notifier.AddNotification(severity, message, showBallon, actionText, action, secondActionText, secondAction);
        entries.OnNext(new NotificationEntry(severity, message));
    }
}
