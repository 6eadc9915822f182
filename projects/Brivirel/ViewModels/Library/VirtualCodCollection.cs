/*
 * Fetches COD search results page by page. The base collection is given one static placeholder
 * entry, shared by every instance, and the total count. It then asks FetchPageAsync for each
 * range.
 */
namespace Brivirel.ViewModels.Library;

public sealed class VirtualCodCollection : VirtualPagedCollection<Brivirel.Models.COD.CodEntry>
{
  private static readonly Brivirel.Models.COD.CodEntry s_placeholder = new ();

  private readonly Brivirel.Business.COD.ICodDbAccess _db;
  private readonly Brivirel.Models.COD.CodQuery _query;

  public VirtualCodCollection(
    Brivirel.Business.COD.ICodDbAccess db,
    Brivirel.Models.COD.CodQuery query,
    BaseLibrary.IUIThreadServices ui,
    long totalCount)
    : base(s_placeholder, ui, totalCount)
  {
    _db    = db    ?? throw new ArgumentNullException(nameof(db));
    _query = query ?? throw new ArgumentNullException(nameof(query));
  }

  /// <summary>
  /// Every page reruns the same stored query with the base's skip and take.
  /// </summary>
  protected override Task<Brivirel.Models.COD.CodEntry[]> FetchPageAsync(int skip, int take, CancellationToken ct)
    => _db.SearchPageAsync(_query, skip, take, ct);
}
