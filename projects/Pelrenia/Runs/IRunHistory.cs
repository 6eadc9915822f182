using Pelrenia.Analysis;

namespace Pelrenia.Runs;

/// <summary>
/// 정련 실행 기록 지점 — 파이프라인이 <see cref="IRunHistoryStore"/>에 닿는 곳. 정련 모드 실행만 Begin으로 기록을
/// 시작하고, Complete로 끝 상태를 남깁니다.
/// </summary>
public interface IRunHistoryRecorder
{
    /// <summary>
    /// 정련 실행 하나의 시작. 정련 모드가 아니면 null.
    /// </summary>
    RunHistoryPending? Begin(string work, string origin, char mode, string inputText);

    /// <summary>
    /// 정련 실행 하나의 끝 — 끝 상태와 점수, 저장된 본문, 요약을 원장에 기록합니다.
    /// </summary>
    /// <param name="pending">Begin의 결과. null이면 아무 일도 하지 않음(null 반환).</param>
    /// <param name="facts">실행 사실.</param>
    /// <param name="decision">저장 판정.</param>
    /// <param name="savedText">저장된 정련 화일 본문(SaveInscription이 아니면 무시).</param>
    /// <param name="summary">분해 요약(없으면 null).</param>
    /// <param name="info">실행 정황 — 엔진 버전·경고·원본 실행 ID·소요 시간(없으면 null).</param>
    RunHistoryWriteResult? Complete(
        RunHistoryPending? pending,
        WorkRunFacts facts,
        WorkRunPersistenceDecision decision,
        string savedText,
        RunHistorySummary? summary = null,
        RunHistoryRunInfo? info = null);

    /// <summary>
    /// 기록된 실행에 요약을 나중에 덧붙입니다. 기본 구현은 아무 일도 하지 않고 null을 돌려줍니다.
    /// </summary>
    RunHistoryWriteResult? AttachSummary(string work, int number, RunHistorySummary summary) => null;

    /// <summary>하부 원장(기본 구현은 null).</summary>
    IRunHistoryStore? Store => null;
}

/// <summary>
/// <see cref="IRunHistoryRecorder"/>의 원장 구현 — <see cref="IRunHistoryStore"/>에 기록하고, 부모 실행의 출력과
/// 입력의 차이 요약을 함께 남깁니다.
/// </summary>
public sealed class RunHistoryRecorder : IRunHistoryRecorder
{
    private readonly IRunHistoryStore store;
    private readonly IInscriptionDiff diff;

    public RunHistoryRecorder(IRunHistoryStore? store = null, IInscriptionDiff? diff = null)
    {
        // Without arguments the recorder builds its own store and diff, so tests or callers pass
        // their own to share a ledger.
        this.store = store ?? new RunHistoryStore();
        this.diff = diff ?? new InscriptionDiff();
    }

    public IRunHistoryStore Store => store;

    public RunHistoryPending? Begin(string work, string origin, char mode, string inputText)
    {
        // Non-refinement modes are not recorded at all; Complete then receives null and does
        // nothing.
        if (!WorkRunModes.IsRefinement(mode))
        {
            return null;
        }

        return store.Begin(work, origin, mode, inputText);
    }

    public RunHistoryWriteResult? Complete(
        RunHistoryPending? pending,
        WorkRunFacts facts,
        WorkRunPersistenceDecision decision,
        string savedText,
        RunHistorySummary? summary = null,
        RunHistoryRunInfo? info = null)
    {
        // A null pending means Begin skipped a non-refinement run, so completion is a no-op;
        // argument checks come after so such calls never throw.
        if (pending is null)
        {
            return null;
        }

        ArgumentNullException.ThrowIfNull(facts);
        ArgumentNullException.ThrowIfNull(decision);

        // Output text is kept only when the decision saved the inscription, so a run that saved
        // nothing records no output.
        string? outputText = decision.SaveInscription ? savedText : null;
        // When the best cycle was not recomputed, Chi2 and Rwp are stored as null instead of
        // values that may belong to a different cycle.
        bool bestCycle = !facts.BestCycleNotRecomputed;

        return store.Complete(pending, new RunHistoryCompletion(
            EndState: RunEndStates.From(facts),
            Chi2: bestCycle ? facts.Chi2 : null,
            Rwp: bestCycle ? facts.Rwp : null,
            OutputText: outputText,
            Summary: summary,
            // info가 없으면 EngineVersion·Warnings·SourceRunId·DurationMs는 null.
            EngineVersion: info?.EngineVersion,
            Warnings: info?.Warnings,
            EditSummary: EditSummary(pending),
            SourceRunId: info?.SourceRunId,
            DurationMs: info?.DurationMs));
    }

    public RunHistoryWriteResult? AttachSummary(string work, int number, RunHistorySummary summary)
    {
        ArgumentNullException.ThrowIfNull(summary);
        return store.AttachSummary(work, number, summary);
    }

    private string? EditSummary(RunHistoryPending pending)
    {
        // A run with no parent, or whose parent has no stored output text, gets no edits summary.
        if (pending.ParentNumber is not int parent)
        {
            return null;
        }

        string? parentOutput = store.Get(pending.Work, parent)?.OutputHash;
        string? before = parentOutput is null ? null : store.ReadText(pending.Work, parentOutput);
        if (before is null)
        {
            return null;
        }

        try
        {
            // The diff compares the parent's saved output with this run's input, so the summary
            // shows edits made between runs, not what the engine changed.
            return diff.Compare(before, pending.InputText).Summary;
        }
        catch (Exception)
        {
            // 부모와의 차이는 보고용일 뿐 — 계산에 실패하면 생략하고 실행은 계속합니다.
            return null;
        }
    }
}
