using Pelrenia.Analysis;

namespace Pelrenia.Runs;

/// <summary>
/// 런 요약(<see cref="RunHistorySummary"/>)에서 모델 비교 입력(<see cref="ModelSummary"/>)으로의 변환. 값을 옮길 뿐
/// 해석하지 않습니다. Rwp가 없는 기록은 후보가 될 수 없어 없음을 돌려줍니다. τs(<c>SerialRho</c>)가 없으면 NaN으로 담습니다.
/// </summary>
public static class RunHistoryModelSummary
{
    /// <summary>
    /// 기록 한 건을 모델 요약으로. 요약이 없거나, 데이터 지문이 비었거나, Rwp가 없거나 유한하지 않으면 후보 자격이 없어
    /// 없음을 돌려줍니다.
    /// </summary>
    public static ModelSummary? From(RunHistoryEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        RunHistorySummary? summary = entry.Summary;
        // Returns null rather than a candidate with NaN Rwp, since a missing or infinite Rwp
        // cannot be ranked; only SerialRho may be NaN in the result.
        if (summary is null || string.IsNullOrEmpty(summary.DataFingerprint)
            || entry.Rwp is not { } rwp || !double.IsFinite(rwp))
        {
            return null;
        }

        return new ModelSummary(
            rwp,
            summary.RefinedParameters,
            summary.Points,
            summary.DataFingerprint,
            summary.Reflections,
            summary.SerialRho ?? double.NaN);
    }
}
