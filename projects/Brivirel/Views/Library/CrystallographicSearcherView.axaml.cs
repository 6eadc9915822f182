using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using SolteLin;
using Brivirel.ViewModels.Library;
using System;
using System.Linq;

namespace Brivirel.Views.Library
{
    public partial class CrystallographicSearcherView : UserControl
    {
        /// <summary>
        /// Registry key of the window width below which the View folds into its compact
        /// layout. A composite theme constant — see Shaping docs §4.7 (a) and §8 (D-UX1);
        /// default <c>560</c>, override at app level in WP2. The key names the intent
        /// (breakpoint), not the quantity, which is what would kill it as a token.
        /// </summary>
        public const string CompactWidthKey = "Brivirel.Layout.SearcherCompactWidth";

        /// <summary>
        /// Compactness threshold if <see cref="CompactWidthKey"/> is absent from the
        /// resource tree — rule 5 (no magic number): this literal lives on the View, the
        /// one consumer, and nowhere else.
        /// </summary>
        private const double FallbackCompactWidth = 560;

        public CrystallographicSearcherView()
        {
            InitializeComponent();
            AddHandler(KeyDownEvent, OnKeyDown, RoutingStrategies.Bubble);
            SizeChanged += (_, e) => ApplyLayout(e.NewSize.Width);
        }

        /// <summary>Current responsive layout; <c>false</c> = wide, <c>true</c> = compact.</summary>
        public bool IsCompact { get; private set; }

        /// <summary>
        /// Looked up on every call against the current theme variant, so a resource only takes
        /// effect if it is a double; anything else falls back.
        /// </summary>
        internal double CompactWidth =>
            this.TryFindResource(CompactWidthKey, ActualThemeVariant, out object? resource)
            && resource is double width
                ? width
                : FallbackCompactWidth;

        /// <summary>
        /// Re-parents the single <c>FilterTabs</c> instance (shaping docs §5, §7 risk
        /// row 13) — one place for the state change, not one per surface.
        /// A width change that does not cross the threshold is ignored.
        /// </summary>
        internal void ApplyLayout(double width)
        {
            // Zero or negative width (before the first measure) counts as wide; a width equal to
            // the threshold is wide too, e.g. 560 with the fallback.
            bool compact = width > 0 && width < CompactWidth;
            // Only a crossing of the threshold re-parents FilterTabs; repeated size events inside
            // one layout do nothing.
            if (compact == IsCompact)
            {
                return;
            }

            IsCompact = compact;
            PseudoClasses.Set(":compact", compact);

            // A control can have only one parent: move FilterTabs deliberately rather than
            // relying on the implicit loss during visibility changes.
            if (compact)
            {
                // Detach before attaching: FilterTabs can have only one parent, so setting the new
                // host first would fail while the old host still holds it.
                WideHost.Content = null;
                CompactHost.Content = FilterTabs;
            }
            else
            {
                CompactHost.Content = null;
                WideHost.Content = FilterTabs;
            }

            WideHost.IsVisible = !compact;
            CompactHost.IsVisible = compact;
        }

        private void OnKeyDown(object? sender, KeyEventArgs e)
        {
            // Enter = Search, a View-local request handled by the ViewModel.
            if (e.Key == Key.Enter && this.DataContext is CrystallographicSearcherViewModel vm)
            {
                vm.RequestSearch();
                // Marking the event handled stops Enter from bubbling further once a search was
                // requested.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Pattern C: the per-tab <c>...Enabled</c> bools decide field availability. The
        /// fields live in <c>TabControl</c> items, so they are found via the logical tree.
        /// </summary>
        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);
            // Availability is applied only when the DataContext changes, not when the view model's
            // flags change later.
            ApplyFieldAvailability();
        }

        private void ApplyFieldAvailability()
        {
            if (this.DataContext is not CrystallographicSearcherViewModel vm)
            {
                return;
            }

            // Logical rather than visual tree, because fields on tabs that are not selected have
            // no visual tree yet.
            foreach (var logical in this.GetLogicalDescendants())
            {
                if (logical is Control control)
                {
                    string? key = SearcherField.GetKey(control);
                    // Only controls tagged with a SearcherField key are touched; untagged fields
                    // keep their own IsEnabled bindings.
                    if (string.IsNullOrEmpty(key) == false)
                    {
                        control.IsEnabled = vm.IsFilterEnabled(key);
                    }
                }
            }
        }
    }
}
