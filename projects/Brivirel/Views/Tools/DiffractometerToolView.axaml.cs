/*
 * Code-behind for a diffractometer tool view that follows its current tool view model. It watches
 * the model for changes to the focused area and binds two detachable content regions, the
 * schematic and the charts, to the model's window state. Attaching to and detaching from the
 * visual tree toggle an attached flag and call Subscribe. Attaching also queues both regions to
 * take over their windows.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Tools.Diffractometer;
using Brivirel.ViewModels.Tools.Diffractometer.Figure;

namespace Brivirel.Views.Tools
{
    public partial class DiffractometerToolView : UserControl
    {
        private readonly Func<FigureExportRequest, Task<byte[]>> figureRenderer;
        private IDisposable groupRequests;
        private DiffractometerFigureViewModel figure;
        private bool isAttached;
        private readonly DetachableToolContent schematicWindow;
        private readonly DetachableToolContent chartsWindow;
        private (Decorator, Control)? focused;
        private DiffractometerToolViewModel viewsOwner;

        public DiffractometerToolView()
        {
            // The render method is captured once as a delegate, so every use shares the same
            // instance.
            figureRenderer = RenderFigureOnUIThread;
            InitializeComponent();
            // Marks the focus host as off-page for image export placement.
            ImageExportPlacement.SetIsOffPage(focusHost, true);
            schematicWindow = new DetachableToolContent(
                this, schematicHost, schematicContent, "Diffractometer: schematic");
            chartsWindow = new DetachableToolContent(
                this, chartsHost, chartsContent, "Diffractometer: charts");
        }

        internal ToolContentWindowHost SchematicWindowHost => schematicWindow.Window;
        internal ToolContentWindowHost ChartsWindowHost => chartsWindow.Window;

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);
            Subscribe();

            // Unhooks the previous model before the field is replaced, so an old model can no
            // longer trigger ApplyFocus.
            if (viewsOwner != null)
            {
                viewsOwner.PropertyChanged -= OnToolPropertyChanged;
            }

            viewsOwner = DataContext as DiffractometerToolViewModel;

            if (viewsOwner != null)
            {
                viewsOwner.PropertyChanged += OnToolPropertyChanged;
            }

            // Both regions receive null for their window and owner when the DataContext is not a
            // DiffractometerToolViewModel.
            schematicWindow.Bind(viewsOwner?.SchematicWindow, viewsOwner);
            chartsWindow.Bind(viewsOwner?.ChartsWindow, viewsOwner);
            ApplyFocus();
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            isAttached = true;
            Subscribe();
            // Post queues the takeover to run later on the UI thread rather than inside the attach
            // call.
            Dispatcher.UIThread.Post(() =>
            {
                schematicWindow.TakeOverWindow();
                chartsWindow.TakeOverWindow();
            });
        }

        private void OnToolPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DiffractometerToolViewModel.FocusedArea))
            {
                ApplyFocus();
            }
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            // The flag is cleared before Subscribe runs and before the base detach handler runs.
            isAttached = false;
            Subscribe();
            base.OnDetachedFromVisualTree(e);
        }

        /// <summary>
        /// True whenever a group-request subscription object is held.
        /// </summary>
        internal bool IsListening => groupRequests != null;

        /// <summary>
        /// Maps each of the seven option groups to its expander. Any other value yields null.
        /// </summary>
        internal Expander ExpanderOf(OptionGroup group) => group switch
        {
            OptionGroup.Geometry => geometryExpander,
            OptionGroup.Source => sourceExpander,
            OptionGroup.IncidentOptics => incidentOpticsExpander,
            OptionGroup.Sample => sampleExpander,
            OptionGroup.DiffractedOptics => diffractedOpticsExpander,
            OptionGroup.Detector => detectorExpander,
            OptionGroup.ScanRange => scanExpander,
            _ => null
        };
    }
}
