/*
 * Holds a diffractogram chart's display choices as reactive boolean properties, along with a
 * series collection and a reset-colours command that are passed in from outside rather than built
 * here. After construction, a caller supplies the series with SetSeries and the command with
 * SetResetDefaultColorsCommand. CloneThis and CopyTo move only the ten booleans between instances,
 * so a snapshot can be taken and later written back.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.LiveCharts;
using ReactiveUI.SourceGenerators;
using ReactiveUI;
using SkiaSharp;


namespace Brivirel.ViewModels.Diffractogram
{
    public partial class DiffractogramSettingsViewModel : ViewModelBase
    {
        #region Public . Props

        /// <summary>
        /// Source-generated reactive properties: each setter raises a change notification, which
        /// CopyTo relies on when it writes into a live instance.
        /// </summary>
        [Reactive] public partial bool IsAutoYZoom { get; set; }
        [Reactive] public partial bool IsAnimated { get; set; }
        [Reactive] public partial bool ShowScrollChart { get; set; }
        [Reactive] public partial bool ShowCoordinates { get; set; }

        [Reactive] public partial bool ShowPhases { get; set; }
        [Reactive] public partial bool PhasesAsArea { get; set; }

        [Reactive] public partial bool ShowBackgrounds { get; set; }
        [Reactive] public partial bool ShowReflections { get; set; }
        [Reactive] public partial bool ShowWhite { get; set; }
        [Reactive] public partial bool SubtractBackground { get; set; }

        #endregion

        #region Public . Commands

        /// <summary>
        /// This is a plain auto-property, so assigning it in SetSeries raises no change
        /// notification, and it stays null until SetSeries is called.
        /// </summary>
        public ObservableCollection<SeriesInfoModel> Series { get; private set; }

        public ReactiveCommand<Unit, Unit> ResetDefaultColorsCommand { get; private set; }

        #endregion


        // ======== ======== ======== ======== ======== ======== ======== ======== ======== ========
        //							. ctor
        // ======== ======== ======== ======== ======== ======== ======== ======== ======== ========

        public DiffractogramSettingsViewModel() : base()
        {

        }
        public void SetSeries(ObservableCollection<SeriesInfoModel> series)
        {
            // Only a different reference replaces the stored collection, so passing the same
            // instance again leaves it untouched.
            if (Series is null || Series != series)
            {
                Series = series;
            }
        }
        public void SetResetDefaultColorsCommand(Action action)
        {
            // Each call builds a new command around action and replaces any earlier one; before
            // the first call the property is null.
            ResetDefaultColorsCommand = ReactiveCommand.Create(action);
        }

        /// <summary>
        /// A copy of the display choices (not the series nor the command), for Cancel to restore.
        /// </summary>
        public DiffractogramSettingsViewModel CloneThis()
        {
            // The new instance gets neither Series nor the command, because the constructor sets
            // neither.
            var clone = new DiffractogramSettingsViewModel();
            CopyTo(clone);
            return clone;
        }

        /// <summary>
        /// Writes the display choices into target; its subscriptions see each change.
        /// </summary>
        public void CopyTo(DiffractogramSettingsViewModel target)
        {
            // Assigned one at a time in this order, so the target's subscribers see ten separate
            // notifications rather than one combined change.
            target.IsAutoYZoom = IsAutoYZoom;
            target.IsAnimated = IsAnimated;
            target.ShowScrollChart = ShowScrollChart;
            target.ShowCoordinates = ShowCoordinates;
            target.ShowPhases = ShowPhases;
            target.PhasesAsArea = PhasesAsArea;
            target.ShowBackgrounds = ShowBackgrounds;
            target.ShowReflections = ShowReflections;
            target.ShowWhite = ShowWhite;
            target.SubtractBackground = SubtractBackground;
        }

    }
}
