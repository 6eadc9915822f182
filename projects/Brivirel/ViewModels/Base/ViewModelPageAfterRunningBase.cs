using BaseLibrary;
using Brivirel.Models.Basic;
using ElmeVex;
using EvroMex;
using SolteLin;
using System.Reactive.Linq;

namespace Brivirel.ViewModels.Base
{
    /// <summary>
    /// Base for pages that show what a Pelrenia run leaves (the Fit chart, the results): after a run
    /// ends, and when the page appears with a run or a work change still unshown, DoAfterRunningOrAppeared
    /// reads it.
    /// </summary>
    public partial class ViewModelPageAfterRunningBase : ViewModelPageBase
    {
        /// <summary>
        /// Set when a run ended or the work changed while the page was not shown.
        /// </summary>
        protected bool needDoAfterRunning = true;

        /// <summary>
        /// Whether the page is on screen (between ViewAppeared and ViewDisappeared).
        /// </summary>
        protected bool isShown;

        /// <summary>
        /// Whether the last run left a result.
        /// </summary>
        [Reactive]
        public partial bool HasResult { get; protected set; }

        [Reactive]
        public partial bool IsDoingAfterRunning { get; protected set; }

        public ViewModelPageAfterRunningBase(IDialogService dialog = default, IGOSNotification notification = default,
            IExceptionServices exceptionServices = null, ICopyTextClipboard textClipboard = null) :
            base(dialog, notification, exceptionServices, textClipboard)
        {
        }

        /// <summary>
        /// Reads what the last run left; the pages override it.
        /// </summary>
        protected virtual Task DoAfterRunningOrAppeared() => Task.CompletedTask;

        /// <summary>
        /// A work change marks the page for reading again, whatever the subclass does on the change.
        /// </summary>
        protected override IObservable<string> WorkActiveTrigger(IAppState appState)
        {
            HasResult = appState.HasPelreniaResult;
            return base.WorkActiveTrigger(appState).Do(_ =>
            {
                HasResult = appState.HasPelreniaResult;
                needDoAfterRunning = true;
            });
        }

        protected override async Task PelreniaRunningChanged()
        {
            if (AppState.IsPelreniaRunning)
                return;

            HasResult = AppState.HasPelreniaResult;
            needDoAfterRunning = true;

            if (isShown)
                await RunAfterRunningOrAppeared();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            isShown = true;

            if (needDoAfterRunning)
                _ = RunAfterRunningOrAppeared();
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            isShown = false;
        }

        private async Task RunAfterRunningOrAppeared()
        {
            needDoAfterRunning = false;

            try
            {
                await DoAfterRunningOrAppeared();
            }
            catch (Exception ex)
            {
                HandleSubscriptionException(ex);
            }
        }
    }
}
