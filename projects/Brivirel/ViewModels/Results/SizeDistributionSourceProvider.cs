using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brivirel.Models.Results;
using Pelrenia.Results;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Reads the size distributions a comparison can take from: this calculation and the models saved with it.
/// </summary>
/// <param name="results">Yields the live results tree; null when nothing has been calculated yet.</param>
/// <param name="store">The saved models of a work.</param>
/// <param name="workFolder">The folder of the open work; null before one is opened.</param>
/// <param name="worksRoot">The Works root saved models live under; empty before it is chosen.</param>
public sealed class SizeDistributionSourceProvider(
  Func<ResultsMain?> results,
  IRefinementSnapshotStore? store,
  Func<string?> workFolder,
  Func<string?> worksRoot)
{
  /// <summary>
  /// Id prefixes keep phase and saved-model ids apart, so no id from one can equal an id from the
  /// other.
  /// </summary>
  const string PhaseKey = "phase:";
  const string SnapshotKey = "snapshot:";

  readonly Func<ResultsMain?> results = results ?? throw new ArgumentNullException(nameof(results));
  readonly Func<string?> workFolder = workFolder ?? throw new ArgumentNullException(nameof(workFolder));
  readonly Func<string?> worksRoot = worksRoot ?? throw new ArgumentNullException(nameof(worksRoot));

  /// <summary>
  /// Every size distribution that could be compared: the phases of every completed run, then the distributions of
  /// every model saved under the Works root. Only phase charts that carry a <see cref="SizeDistributionChartInfo"/>
  /// yield a source; a model saved before size distributions were kept yields one unavailable source rather than none.
  /// </summary>
  /// <param name="phase">The phase showing the forwarded page; its own chart is left out so the initial source is
  /// never the chart itself.</param>
  /// <param name="chartIndex">The forwarded chart's index; with <paramref name="phase"/> it identifies the chart to
  /// leave out.</param>
  public IReadOnlyList<SizeComparisonSource> For(ResultsPhase phase, int chartIndex)
  {
    List<SizeComparisonSource> result = [];

    // Phases from every experimental are numbered as one list, so p counts across experimentals
    // and stays stable while results are unchanged.
    var phases = RunPhases(results());

    for (int p = 0; p < phases.Count; p++)
    {
      var candidate = phases[p];
      var charts = candidate.DataChart ?? [];

      for (int c = 0; c < charts.Count; c++)
      {
        // Compared by reference: the chart on the page being shown is left out, but an equal copy
        // is kept.
        if (ReferenceEquals(candidate, phase) && c == chartIndex)
        {
          continue;
        }

        var chart = charts[c];
        var info = chart?.SizeDistribution;

        if (info is null)
        {
          continue;
        }

        // The id holds positions rather than labels, so two charts with the same label still get
        // separate ids.
        result.Add(new SizeComparisonSource(
          Id: $"{PhaseKey}{p}/{c}",
          DisplayName: $"{Name(candidate.Label)}: {chart!.Label}",
          Record: SizeDistributionRecord.FromInfo(chart.Label, info)));
      }
    }

    // An empty root makes Snapshots read the work folder instead of the whole Works root.
    var root = worksRoot() ?? string.Empty;

    foreach (var snapshot in Snapshots(root))
    {
      // The path relative to the root, with '/' separators, keeps the id the same however the root
      // is written.
      var relative = RelativePath(root, snapshot.FilePath);
      var any = false;

      for (int p = 0; p < snapshot.Phases.Count; p++)
      {
        var saved = snapshot.Phases[p];

        for (int d = 0; d < saved.SizeDistributions.Count; d++)
        {
          any = true;
          result.Add(new SizeComparisonSource(
            Id: $"{SnapshotKey}{relative}|{p}/{d}",
            DisplayName: $"{snapshot.DisplayName}: {Name(saved.Label)}: {saved.SizeDistributions[d].Label}",
            Record: saved.SizeDistributions[d]));
        }
      }

      // A model with no distributions still gets one entry with no record, so the picker can say
      // why.
      if (!any)
      {
        // The trailing '|' with no index keeps this id apart from the per-distribution ids of the
        // same file.
        result.Add(new SizeComparisonSource(
          Id: $"{SnapshotKey}{relative}|",
          DisplayName: snapshot.DisplayName,
          Record: null,
          UnavailableReason: "This model was saved before size distributions were kept, so it has none to compare. "
            + "Save the model again after a run to compare it."));
      }
    }

    return result;
  }

  IEnumerable<RefinementModelSnapshot> Snapshots(string root)
  {
    if (store is null)
    {
      return [];
    }

    var folder = workFolder() ?? string.Empty;

    var snapshots = string.IsNullOrWhiteSpace(root)
      ? string.IsNullOrWhiteSpace(folder) ? [] : store.Load(folder)
      : store.LoadAllUnder(root);

    // A work saved before the Works root existed wrote into its own folder; a model does not move with that.
    return snapshots.Count == 0 && !string.IsNullOrWhiteSpace(root) && !string.IsNullOrWhiteSpace(folder)
      ? store.Load(folder)
      : snapshots;
  }

  static List<ResultsPhase> RunPhases(ResultsMain? main) => [.. (main?.Experimentals ?? [])
    .Where(e => e is not null)
    .SelectMany(e => e.Phases ?? [])
    .Where(p => p is not null)];

  static string Name(string? label) => string.IsNullOrWhiteSpace(label) ? "Phase" : label;

  static string RelativePath(string root, string filePath) => string.IsNullOrWhiteSpace(filePath)
    ? string.Empty
    : (string.IsNullOrWhiteSpace(root) ? filePath : Path.GetRelativePath(root, filePath)).Replace('\\', '/');
}
