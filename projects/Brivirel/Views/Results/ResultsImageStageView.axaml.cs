/*
 * Shows or hides the second image panel according to the view model's compare flag. Each time a
 * view model is associated, it subscribes to IsComparing and gives the panel's column one star of
 * width while comparing, or zero pixels otherwise.
 */
using System;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using Brivirel.CustomControls;
using Brivirel.Views.Results;
using ReactiveUI;

namespace Brivirel.Views.Results
{
    public partial class ResultsImageStageView : UserControlViewModelInterface<Brivirel.ViewModels.Results.ResultsImageStageViewModel>
    {
        // Grid column of the second image panel.
        private const int PanelBColumn = 2;

        // Resizes the second panel's column whenever compare mode changes.
        private IDisposable? comparingLayout;

        public ResultsImageStageView() => InitializeComponent();

        protected override void AssociatedVM()
        {
            // Drops the previous view model's subscription so that it no longer drives the layout.
            this.comparingLayout?.Dispose();

            // With no view model, the column keeps its last width.
            if (this.vm is null) return;

            // WhenAnyValue also emits the current value at once, so the layout matches the new
            // view model right away.
            this.comparingLayout = this.vm.WhenAnyValue(x => x.IsComparing).Subscribe(comparing =>
            {
                this.panels.ColumnDefinitions[PanelBColumn].Width = comparing
                    ? new GridLength(1, GridUnitType.Star)
                    : new GridLength(0, GridUnitType.Pixel);
            });
        }
    }
}
