using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using BaseLibrary.General;
using Brivirel.ViewModels.Tools.Crystallography;

namespace Brivirel.Views.Tools
{
    /// <summary>
    /// The cell text editor beside the structure drawing. Typing sets the tool's cell text,
    /// and changes to the tool's cell text show here.
    /// </summary>
    public partial class CrystallographyToolView : UserControl
    {
        private readonly CrystallographyCellEditor cellEditor;
        private CrystallographyToolViewModel? tool;
        private bool syncing;

        private readonly DetachableToolContent structureWindow;

        /// <summary>
        /// The left column's width, for the cell text. The column closes while the structure
        /// is focused, and the right side then fills the whole width. The packing buttons
        /// hide with it.
        /// </summary>
        public const double CellColumnWidth = 420;

        /// <summary>
        /// The bond list and the drawing pick each other against this flag, or each click
        /// would re-apply and fight the other.
        /// </summary>
        private bool applyingDrawingSelection;



        public CrystallographyToolView()
        {
            this.InitializeComponent();

            Brivirel.CustomControls.ImageExportPlacement.SetIsOffPage(this.focusHost, true);

            this.cellEditor = new CrystallographyCellEditor(
                this.editor,
                this.ActualThemeVariant == ThemeVariant.Dark);

            this.editor.TextChanged += this.OnEditorTextChanged;
            this.ActualThemeVariantChanged += (_, _) => this.cellEditor.ApplyTheme(
                this.ActualThemeVariant == ThemeVariant.Dark);
            this.bondList.SelectionChanged += this.OnBondSelectionChanged;

            this.structureWindow = new DetachableToolContent(
                this, this.structureImageHost, this.structureImage, "Crystallography",
                () => this.UpdateStructureLayout());
            this.UpdateStructureLayout();
        }



        /// <summary>
        /// The floating window the structure keeps while detached.
        /// </summary>
        internal ToolContentWindowHost? StructureWindowHost => this.structureWindow.Window;



        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            this.cellEditor.Attach();

            // Taking over the window is posted so it runs once the attach has settled.
            Avalonia.Threading.Dispatcher.UIThread.Post(
                this.structureWindow.TakeOverWindow);
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            // The editor helper is detached before the base call, while the control is still in
            // the tree.
            this.cellEditor.Detach();
            base.OnDetachedFromVisualTree(e);
        }



        /// <summary>
        /// The editor helper for the cell text.
        /// </summary>
        internal CrystallographyCellEditor CellEditor => this.cellEditor;



        /// <summary>
        /// Where the structure goes: in the focus host, full width, while the tool has the
        /// structure focused and it is neither detached nor a space-group query; otherwise in
        /// its tab. The rest of the layout is shown or hidden to match.
        /// </summary>
        private void UpdateStructureLayout()
        {
            bool spaceGroupQuery = this.tool?.IsSpaceGroupQuery ?? false;
            bool focused = !this.structureWindow.IsDetached
                && !spaceGroupQuery
                && (this.tool?.StructureFocused ?? false);
            Decorator host = focused ? this.focusHost : this.structureTabHost;
            // Only move the pane when its host changes; re-seating it on every call would detach
            // and reattach it for nothing.
            if (!ReferenceEquals(host.Child, this.structurePane))
            {
                // Whoever held it gives it up first.
                if (this.structurePane.Parent is Decorator from)
                {
                    from.Child = null;
                }

                host.Child = this.structurePane;
            }

            this.focusHost.IsVisible = focused;
            if (focused)
            {
                // Going full width resets the info pages to the first page, so leaving focus shows
                // that page rather than the one last open.
                this.infoPages.SelectedIndex = 0;
            }

            // The left side — cell text and packing — only without the full-width structure.
            this.cellColumn.IsVisible = !focused;
            // Both the cell column and the 8-wide gap column close to zero, so the right side gets
            // the full width; otherwise the cell column is CellColumnWidth (420) plus the 8 gap.
            this.tabGrid.ColumnDefinitions[0].Width = focused
                ? new GridLength(0)
                : new GridLength(CellColumnWidth);
            this.tabGrid.ColumnDefinitions[1].Width = focused
                ? new GridLength(0)
                : new GridLength(8);

            this.packingRow.IsVisible = !focused;
            this.infoPages.IsVisible = !focused;
            this.engineCaption.IsVisible = !focused && !spaceGroupQuery;
        }



        /// <summary>
        /// Hands the rows selected in the bond list to the tool, and picks them on the drawing
        /// too unless the drawing itself made the change.
        /// </summary>
        private void OnBondSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (this.tool == null)
            {
                return;
            }

            this.tool.SetBondSelection(this.bondList.SelectedItems?.OfType<BondDrawingRow>() ?? []);
            if (!this.applyingDrawingSelection)
            {
                this.tool.SelectInDrawing();
            }
        }

        /// <summary>
        /// Follows the drawing in the list: a bond clicked there becomes selected here, the
        /// others are unselected.
        /// </summary>
        private void SelectBondsFromDrawing()
        {
            if (this.tool == null)
            {
                return;
            }

            // Take the drawing's rows before the list is touched.
            HashSet<int> rows = new HashSet<int>(this.tool.RowsSelectedInDrawing);

            // While set, OnBondSelectionChanged still updates the tool's bond selection but skips
            // SelectInDrawing, so the drawing is not re-picked from a selection it just made.
            this.applyingDrawingSelection = true;
            try
            {
                // Clearing first makes the list match the drawing exactly; rows no longer picked
                // there lose their selection. If the drawing has no rows picked, the list ends
                // empty.
                this.bondList.SelectedItems?.Clear();
                foreach (BondDrawingRow row in this.tool.BondRows)
                {
                    if (rows.Contains(row.Row))
                    {
                        this.bondList.SelectedItems?.Add(row);
                    }
                }
            }
            finally
            {
                // Reset in finally so a throw during the refill cannot leave later list clicks
                // unable to reach the drawing.
                this.applyingDrawingSelection = false;
            }
        }



        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            // Unhooking from the old tool before taking the new one keeps a replaced tool from
            // still driving this view.
            if (this.tool != null)
            {
                this.tool.PropertyChanged -= this.OnToolPropertyChanged;
            }

            this.tool = this.DataContext as CrystallographyToolViewModel;

            if (this.tool != null)
            {
                this.tool.PropertyChanged += this.OnToolPropertyChanged;
            }

            // Bound even when the new DataContext is not a tool, passing null so the window helper
            // lets go of the previous tool.
            this.structureWindow.Bind(this.tool?.StructureWindow, this.tool);

            // Text is pushed before layout so the editor shows the new tool's cell text, or an
            // empty string when there is none.
            this.PushTextToEditor();
            this.UpdateStructureLayout();
        }

        private void OnToolPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CrystallographyToolViewModel.CellText))
            {
                this.PushTextToEditor();
            }
            else if (e.PropertyName == nameof(CrystallographyToolViewModel.RowsSelectedInDrawing))
            {
                this.SelectBondsFromDrawing();
            }
            else if (e.PropertyName == nameof(CrystallographyToolViewModel.StructureFocused)
                || e.PropertyName == nameof(CrystallographyToolViewModel.IsSpaceGroupQuery))
            {
                this.UpdateStructureLayout();
            }
        }

        /// <summary>
        /// Copies the tool's cell text into the editor without echoing it back to the tool.
        /// </summary>
        private void PushTextToEditor()
        {
            string text = this.tool?.CellText ?? string.Empty;
            // Skipping equal text avoids resetting the editor, which would lose caret and undo
            // state on every echo of the user's own typing.
            if (this.editor.Text == text)
            {
                return;
            }

            // syncing makes OnEditorTextChanged ignore this assignment, so the tool's text is not
            // written back to itself.
            this.syncing = true;
            try
            {
                this.editor.Text = text;
            }
            finally
            {
                this.syncing = false;
            }
        }

        private void OnEditorTextChanged(object? sender, EventArgs e)
        {
            // With no tool, typing stays in the editor only and is dropped on the next push.
            if (this.syncing || this.tool == null)
            {
                return;
            }

            this.tool.CellText = this.editor.Text;
        }
    }
}
