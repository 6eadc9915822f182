using System;
using System.Collections.Generic;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Brivirel.Business.COD;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SolteLin;

namespace Brivirel.ViewModels.Main
{
    // The thin status bar at the window bottom: shows the COD connection status,
    // the installed-AI-agent tip, and the last warning or error notification.
    // It renders the cod service's StateChanged events, the connectivity
    // service's ConnectivityChanged events, the agent launcher's IsInstalled,
    // and the notification entries it is given.
    public sealed partial class StatusBarViewModel : ViewModelBase, IDisposable
    {
        private readonly IDisposable subscriptions;

        public ReactiveCommand<Unit, Unit> OpenCodCommand { get; }

        [Reactive]
        public partial string? CodText { get; private set; }

        [Reactive]
        public partial bool IsCodAttention { get; private set; }

        [Reactive]
        public partial string? AgentText { get; private set; }

        [Reactive]
        public partial string? LastWarning { get; private set; }

        [Reactive]
        public partial bool IsLastWarningError { get; private set; }

        public StatusBarViewModel(
            ICodDatabaseService cod,
            IConnectivityService? connectivity,
            IAgentSetupLauncher? agent,
            IObservable<NotificationEntry>? notifications,
            Action openCod,
            IScheduler? scheduler = null)
        {
            ArgumentNullException.ThrowIfNull(openCod);

            // A test can pass its own scheduler, and otherwise updates land on the UI thread.
            IScheduler schedulerNN = scheduler ?? RxSchedulers.MainThreadScheduler.AsScheduler();

            OpenCodCommand = ReactiveCommand.Create(openCod);

            // Read once at creation: the text appears only when the agent is installed.
            AgentText = agent?.IsInstalled == true ? "AI agent ready" : null;

            List<IDisposable> subscription = [];

            // A null cod leaves the COD text null and IsCodAttention false for the life of the
            // view model.
            if (cod is not null)
            {
                // StartWith renders the current state once at creation; state
                // and connectivity changes render it again.
                IObservable<Unit> codStateChanged = Observable.FromEventPattern(
                        handler => cod.StateChanged += handler,
                        handler => cod.StateChanged -= handler)
                    .Select(_ => Unit.Default);

                if (connectivity is not null)
                {
                    codStateChanged = codStateChanged.Merge(
                        Observable.FromEventPattern(
                                handler => connectivity.ConnectivityChanged += handler,
                                handler => connectivity.ConnectivityChanged -= handler)
                            .Select(_ => Unit.Default));
                }

                subscription.Add(codStateChanged
                    .StartWith(Unit.Default)
                    .Select(_ =>
                        {
                            // Without a connectivity service the machine is treated as online.
                            bool connected = connectivity?.IsConnected ?? true;

                            // An unconfigured COD shows no text and no attention flag, whatever
                            // its state.
                            return cod.IsConfigured
                                ? (Text: CodStatusText.For(cod.State, connected),
                                   NeedsAttention: CodStatusText.NeedsAttention(cod.State, connected))
                                : (Text: (string?)null, NeedsAttention: false);
                        })
                    .ObserveOn(schedulerNN)
                    .Subscribe(status =>
                    {
                        // The attention flag is set before the text, so a binding reacting to the
                        // text sees the matching flag.
                        IsCodAttention = status.NeedsAttention;
                        CodText = status.Text;
                    }));
            }

            if (notifications is not null)
            {
                // Severity 2 is a warning, 3 an error.
                subscription.Add(notifications
                    .Where(entry => entry.Severity is 2 or 3)
                    .ObserveOn(schedulerNN)
                    .Subscribe(entry =>
                        {
                            IsLastWarningError = entry.Severity == 3;
                            LastWarning = (IsLastWarningError ? "Error: " : "Warning: ") + entry.Message;
                        }));
            }

            // Dispose unsubscribes from the cod, connectivity and notification sources together.
            subscriptions = new CompositeDisposable(subscription);
        }

        public void Dispose()
        {
            subscriptions.Dispose();
        }
    }
}
