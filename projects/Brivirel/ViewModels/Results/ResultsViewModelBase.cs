using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Reflection;
using BaseLibrary.DependencyInjection;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.Business.Results;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Brivirel.ViewModels.Results
{
    // --------------------------------------------
    // Base class for result view models
    // --------------------------------------------

    [DynamicallyAccessedMembers(
        DynamicallyAccessedMemberTypes.PublicProperties)]

    public partial class ResultsViewModelBase<T>
        : ViewModelPageBase where T
        : global::Pelrenia.Results.IResults
    {
        #region Fields -----------------------------------------------------

        // Public properties of the concrete view model .....................

        private PropertyInfo[] properties;

        // Neutral formatting used when no service is registered ............

        private static readonly IResultFormatting DefaultFormatting =
            new ResultFormatting();

        #endregion

        #region Properties -------------------------------------------------

        // Results object ...................................................

        [Reactive]
        protected partial T Results
        {
            get;
            private set;
        }


        // Formatting service (null => neutral defaults) ....................

        protected static IResultFormatting Formatting
        {
            // Resolved on every read, so a service registered after construction is still picked
            // up. When nothing is registered, the shared neutral instance is used.
            get =>
                Locator.ConstantContainer
                    .Resolve<IResultFormatting>()
                ?? DefaultFormatting;
        }


        #endregion

        #region Constructors, Destructors ----------------------------------

        // --------------------------------------------
        // Constructor with no parameters
        // --------------------------------------------

        internal ResultsViewModelBase()
            : this(
                default(IDialogService),
                default(ICopyTextClipboard))
        {
        }

        // --------------------------------------------
        // Constructor with dialog parameter
        // --------------------------------------------

        internal ResultsViewModelBase(
            IDialogService dialog,
            ICopyTextClipboard textClipboard)
            : base(
                dialog,
                default(IGOSNotification),
                default(BaseLibrary.IExceptionServices),
                textClipboard)
        {
            // Public properties are read once here through GetType(), so they are those of the
            // concrete derived class. NotifyProperties raises a change for each of them.
            properties = GetType().GetProperties();

            // The subscription runs ChangedResults on the thread that set Results, on every new value
            // (not at subscription: this runs inside the base constructor, before a derived page has made
            // the lists its ChangedResults clears). The empty Subscribe only keeps the pipeline
            // alive so that the Do side effect runs.
            // Results is protected, which the reflection-based WhenAnyValueUnsafe does not see (it
            // never emitted), so its change notifications are read from Changed.
            Changed.Where(e => e.PropertyName == nameof(Results)).Select(_ => Results)
                .Do(_ => ChangedResults())
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // Do nothing
                });
        }


        #endregion

        #region Analysis ---------------------------------------------------

        // The run analysis of this program (gof, esd correction, findings,
        // summary), stamped into the page from outside. This page only
        // reads it; it recomputes nothing. Null where there is no analysis.

        internal RunAnalysis? Analysis
        {
            get;
            private set;
        }

        /// <summary>
        /// This only stores the analysis. No property change is raised, so anything bound to
        /// Analysis refreshes only through a later NotifyProperties call, for example from
        /// SetResults.
        /// </summary>
        internal void SetAnalysis(RunAnalysis? analysis)
        {
            Analysis = analysis;
        }

        #endregion

        #region Public methods ---------------------------------------------

        // --------------------------------------------
        // Method SetResults
        // --------------------------------------------

        internal void SetResults(T results)
        {
            // Order matters: the hook runs while the old results are still in place, then they are
            // cleared, then the new ones are assigned, and the derived class sets its extra state
            // before every property is re-announced.
            BeforeSetResult();

            ClearResults();

            Results = results;

            AfterSetResult();

            // This runs last so that bindings read values the derived class has already updated in
            // AfterSetResult.
            NotifyProperties();
        }



        internal T GetResults()
        {
            return Results;
        }


        #endregion

        #region Protected methods ------------------------------------------

        // --------------------------------------------
        // Method set results
        // --------------------------------------------

        protected virtual void BeforeSetResult()
        {
        }

        // --------------------------------------------
        // Method after set results
        // Set additional parameters of the view model
        // --------------------------------------------

        protected virtual void AfterSetResult()
        {
        }

        // --------------------------------------------
        // Method clear results
        // Empty the view model's own collections before new results are set
        // --------------------------------------------

        protected virtual void ClearResults()
        {
        }

        #endregion

        #region Internal methods -------------------------------------------

        // --------------------------------------------
        // Method Change Theme
        // --------------------------------------------

        internal virtual void ChangeTheme(bool isDark)
        {
        }

        #endregion

        #region Private methods --------------------------------------------

        // --------------------------------------------
        // Method notify properties
        // Notify all properties of results view model
        // --------------------------------------------

        protected void NotifyProperties()
        {
            // The null-conditional comparison is false when properties is null, so in that case
            // the loop raises nothing.
            for (int i = 0;
                i < properties?.Length;
                i++)
            {
                this.RaisePropertyChanged(
                    properties[i].Name);
            }
        }

        // --------------------------------------------
        // Method changed results
        // --------------------------------------------

        protected virtual void ChangedResults()
        {
        }

        #endregion
    }
}
