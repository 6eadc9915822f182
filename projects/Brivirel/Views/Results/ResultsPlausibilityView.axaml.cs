/*
 * Shows the view model's plausibility findings in a flat TreeDataGrid with six columns: severity,
 * subject, message, value, threshold and hint. When the view model is associated, the grid source
 * is built from vm.Findings, given multi-row selection, and assigned to the listFindings control.
 */
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Markup.Xaml;
using Brivirel.CustomControls;
using Brivirel.Services;
using Brivirel.ViewModels.Results;

namespace Brivirel.Views.Results;

public partial class ResultsPlausibilityView
	: UserControlViewModelInterface<ResultsPlausibilityViewModel>
{
	/// <summary>
	/// Null until a view model is present; once built, it is kept for the lifetime of the view.
	/// </summary>
	private FlatTreeDataGridSource<PlausibilityItem>? _findingsSource;

	public ResultsPlausibilityView()
	{
		InitializeComponent();
	}

	// Wire the TreeDataGrid in AssociatedVM, once DataContext is settled.

	protected override void AssociatedVM()
	{
		InitialOperations();
		// Assigned after InitialOperations so the grid gets the built source; if no view model has
		// been present yet, null is assigned.
		listFindings.Source = _findingsSource;
	}

	private void InitialOperations()
	{
		if (vm is null)
			return;

		_findingsSource ??= new FlatTreeDataGridSource<PlausibilityItem>(vm.Findings)
		{
			Columns =
			{
				SeverityColumn.Create<PlausibilityItem>(
					TreeDataGridColumnHeaders.Plausibility.Severity,
					x => x.Level),
				new TextColumn<PlausibilityItem, string?>(
					TreeDataGridColumnHeaders.Plausibility.Subject,
					x => x.Subject),
				new TextColumn<PlausibilityItem, string>(
					TreeDataGridColumnHeaders.Plausibility.Message,
					x => x.Message),
				new TextColumn<PlausibilityItem, string>(
					TreeDataGridColumnHeaders.Plausibility.Value,
					x => x.ValueText),
				new TextColumn<PlausibilityItem, string?>(
					TreeDataGridColumnHeaders.Plausibility.Threshold,
					x => x.ThresholdText),
				new TextColumn<PlausibilityItem, string?>(
					TreeDataGridColumnHeaders.Plausibility.Hint,
					x => x.Hint)
			}
		};
		// Turning off single-select lets users select several findings at once.
		_findingsSource.RowSelection!.SingleSelect = false;
	}
}
