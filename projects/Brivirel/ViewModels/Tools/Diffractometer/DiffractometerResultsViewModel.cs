/*
 * Keeps the displayed result rows in step with each new list of results. Update compares the
 * incoming rows, position by position, with the previous list. When every quantity matches, it
 * only pushes new values into the existing row view models. Otherwise it rebuilds the row view
 * models and their groups, and assigning Groups tells bound views the grouping changed.
 */
using System.Collections.ObjectModel;
using Brivirel.ViewModels.Base;
using ReactiveUI.SourceGenerators;

namespace Brivirel.ViewModels.Tools.Diffractometer;

/// <summary>Result rows grouped for display; values update in place, groups are rebuilt when the quantities change.</summary>
public sealed partial class DiffractometerResultsViewModel : ViewModelBase
{
  private IReadOnlyList<ResultRow> rows = [];

  /// <summary>
  /// Parallel to rows by index, which lets the in-place path address a row view model by the same
  /// index as its source row.
  /// </summary>
  private ResultRowViewModel[] liveRows = [];

  [Reactive(SetModifier = AccessModifier.Private)]
  private IReadOnlyList<ResultGroupViewModel> groups = [];

  internal IReadOnlyList<ResultRow> Rows => rows;

  internal void Update(IReadOnlyList<ResultRow> newRows)
  {
    ArgumentNullException.ThrowIfNull(newRows);

    // An empty first list also matches the initial empty rows, so nothing is built and Groups
    // stays empty.
    if (HasTheQuantitiesOf(newRows))
    {
      for (int index = 0; index < newRows.Count; index++)
        liveRows[index].Value = newRows[index].Value;
    }
    else
    {
      liveRows = [.. newRows.Select(static row => new ResultRowViewModel(row))];
      List<ResultGroupViewModel> rebuiltGroups = [];
      // GroupBy keeps groups in order of first appearance and rows in input order, so groups A, B,
      // A give A with rows one and three, then B with row two.
      rebuiltGroups.AddRange(liveRows
        .GroupBy(static row => row.Group)
        .Select(static group =>
        {
          string title = group.Key;
          List<ResultRowViewModel> groupRows = [];
          groupRows.AddRange(group);
          return new ResultGroupViewModel(title, new ReadOnlyCollection<ResultRowViewModel>(groupRows));
        }));

      Groups = new ReadOnlyCollection<ResultGroupViewModel>(rebuiltGroups);
    }

    // Stored on both paths so the next Update compares against the latest quantities.
    rows = newRows;
  }

  private bool HasTheQuantitiesOf(IReadOnlyList<ResultRow> newRows)
  {
    if (newRows.Count != rows.Count)
      return false;

    for (int index = 0; index < newRows.Count; index++)
    {
      if (!newRows[index].IsSameQuantityAs(rows[index]))
        return false;
    }

    return true;
  }
}

/// <summary>A titled group of result rows.</summary>
public sealed class ResultGroupViewModel
{
  public ResultGroupViewModel(string title, IReadOnlyList<ResultRowViewModel> rows)
  {
    Title = title;
    Rows = rows;
  }

  public string Title { get; }

  public IReadOnlyList<ResultRowViewModel> Rows { get; }
}

/// <summary>One reactive result row; only its value changes.</summary>
public sealed partial class ResultRowViewModel : ViewModelBase
{
  internal ResultRowViewModel(ResultRow row)
  {
    ArgumentNullException.ThrowIfNull(row);

    Group = row.Group;
    Name = row.Name;
    Unit = row.Unit;
    Remark = row.Remark;
    Value = row.Value;
  }

  public string Group { get; }

  public string Name { get; }

  public string Unit { get; }

  public string Remark { get; }

  [Reactive(SetModifier = AccessModifier.Internal)]
  private string value = string.Empty;
}
