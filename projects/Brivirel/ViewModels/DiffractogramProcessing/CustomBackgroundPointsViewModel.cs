using System.Collections.Generic;
using System.Reactive;
using Brivirel.ViewModels.Base;
using ReactiveUI;

namespace Brivirel.ViewModels.DiffractogramProcessing
{
    /// <summary>
    /// Live view-state for the CustomPoints setup panel. Owns no logic — it forwards
    /// point edits to the controller and runs the after-edit callback.
    /// </summary>
    public sealed class CustomBackgroundPointsViewModel : ViewModelBase
    {
        private readonly CustomBackgroundPointsController points;

        /// <summary>Callback supplied by the page, run after each successful edit.</summary>
        private readonly System.Action afterEdit;

        /// <summary>
        /// Neither argument is checked for null; a null afterEdit fails only on the first edit.
        /// </summary>
        public CustomBackgroundPointsViewModel(
            CustomBackgroundPointsController points,
            System.Action afterEdit)
        {
            this.points = points;
            this.afterEdit = afterEdit;
        }

        /// <summary>Add a point at a position in chart data-coordinates.</summary>
        public void AddAt(double x, double y)
        {
            // The point is added without a success check, so afterEdit runs on every call.
            points.Add(x, y);
            afterEdit();
        }

        /// <summary>Remove the point nearest to a position (no-op beyond tolerance).</summary>
        public void RemoveNearest(double x, double y, double xTolerance)
        {
            // A false result means nothing was removed, so afterEdit is skipped and no refresh is
            // triggered.
            if (!points.TryRemoveNearest(x, y, xTolerance))
                return;
            afterEdit();
        }

        /// <summary>Delete the given points.</summary>
        public void Delete(IReadOnlyList<BackgroundPointItemViewModel> toDelete)
        {
            // afterEdit runs only when the controller reports that something was deleted;
            // otherwise nothing is refreshed.
            if (!points.Delete(toDelete))
                return;
            afterEdit();
        }
    }
}
