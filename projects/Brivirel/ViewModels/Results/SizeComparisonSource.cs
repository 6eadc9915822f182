using Pelrenia.Results;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// One size distribution that could be compared: a phase chart in this calculation or one saved with a model.
/// </summary>
/// <param name="Id">Stable within one run of the viewer: a chart still compares to itself once the model is saved.</param>
/// <param name="DisplayName">What the source picker shows.</param>
/// <param name="Record">The distribution; null when <paramref name="UnavailableReason"/> explains its absence.</param>
/// <param name="UnavailableReason">Why this source cannot be compared, or null when it can. A model saved before size
/// distributions were kept has none, and the picker says so rather than hiding the model.</param>
public sealed record SizeComparisonSource(
  string Id,
  string DisplayName,
  SizeDistributionRecord? Record,
  string? UnavailableReason = null)
{
  /// <summary>
  /// The identifier of the source.
  /// </summary>
  public string Id { get; } = Id;

  /// <summary>
  /// The distribution, when the source has one.
  /// </summary>
  public SizeDistributionRecord? Record { get; } = Record;

  /// <summary>
  /// Whether the source can be plotted.
  /// </summary>
  public bool IsAvailable => Record != null;
}
