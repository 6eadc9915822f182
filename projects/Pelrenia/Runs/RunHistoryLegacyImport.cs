
namespace Pelrenia.Runs;

/// <summary>레거시 기록시트에서 읽은 실행 기록 한 건입니다.</summary>
public sealed record RunHistoryLegacyItem(
    DateTime StartedUtc,
    string Origin,
    char Mode,
    string InputText,
    string OutputText,
    string EndState,
    double? Chi2 = null,
    double? Rwp = null,
    string? Pin = null,
    string? LegacyName = null,
    string? SourceRunId = null);

/// <summary>레거시 임포트 한 건의 결과입니다.</summary>
public sealed record RunHistoryLegacyImportResult(
    bool Ok,
    bool AlreadyImported,
    int Added,
    int Skipped,
    string? Error)
{
    public static RunHistoryLegacyImportResult Already() => new(true, true, 0, 0, null);
    public static RunHistoryLegacyImportResult Failure(string error) => new(false, false, 0, 0, error);
}

/// <summary>
/// 레거시 기록 이어오기 — 기존 레거시 기록시트를 새 원장으로 가져옵니다. 원장 머리의 <c>legacySources</c>(임포트한
/// 레거시 이름 목록)가 같은 레거시 출처를 두 번 임포트하지 않게 합니다.
/// </summary>
public sealed class RunHistoryLegacyImport
{
    private readonly IRunHistoryStore store;
    private readonly IReadOnlyList<IRunHistoryLegacySource> sources;

    public RunHistoryLegacyImport(IRunHistoryStore store, IEnumerable<IRunHistoryLegacySource> sources)
    {
        this.store = store ?? throw new ArgumentNullException(nameof(store));
        // A null source list is treated as empty, so ImportAll then returns an empty result list.
        this.sources = [.. sources ?? Array.Empty<IRunHistoryLegacySource>()];
    }

    /// <summary>모든 출처를 읽어 원장 하나에 추가합니다. 반환: 출처별 결과.</summary>
    public IReadOnlyList<RunHistoryLegacyImportResult> ImportAll(string work)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(work);

        var results = new List<RunHistoryLegacyImportResult>(sources.Count);
        // Head is read once before the loop, so a source name listed twice in sources is checked
        // against the same head each time; later duplicates are not seen as already imported by
        // this check.
        RunHistoryHead? head = store.Head(work);
        foreach (var source in sources)
        {
            // 이미 임포트한 출처는 다시 임포트하지 않음.
            if (head?.LegacySources?.Contains(source.Name, StringComparer.Ordinal) == true)
            {
                results.Add(RunHistoryLegacyImportResult.Already());
                continue;
            }

            IReadOnlyList<RunHistoryLegacyItem> items;
            try
            {
                items = source.Read(work);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                results.Add(RunHistoryLegacyImportResult.Failure(exception.Message));
                continue;
            }
            // 그 밖의 결과는 원장 쪽이 돌려줍니다.
            results.Add(store.ImportLegacy(work, source.Name, items));
        }

        return results;
    }
}
