using System.Text;

namespace Pelrenia.Agent.Knowledge;

// === CENTRALISED ESTIMATES (agreed constants; revisit behind one implementation if accuracy
// ever matters -- BPE/vocab work belongs to the LLM side, and no tokenizer package is worth a
// dependency for a budgeting heuristic). ===

/// <summary>
/// Text size-to-token estimate: 3 bytes/token, chosen over 4 so the budgets below run
/// conservative for the EN/SCN mix. Deliberately aligned with the agent runtime's
/// ToolResultPolicy estimate (Pelrenia.Agent.Runtime) so both predict the size of a returned tool
/// result the same way; the two live in separate repos and cannot share code, so this
/// stays the source of truth here (revisit behind one implementation if accuracy ever
/// matters -- BPE/vocab work belongs to the LLM side).
/// </summary>
internal static class TextTokenEstimate
{
    public const double BytesPerToken = 3.0;

    /// <summary>
    /// Rounds up, so any non-empty input counts as at least one token; 7 bytes gives ceil(7 / 3) =
    /// 3.
    /// </summary>
    public static int EstimateText(ReadOnlySpan<byte> utf8)
        => (int)System.Math.Ceiling(utf8.Length / BytesPerToken);

    /// <summary>
    /// Counts UTF-8 bytes, not chars, so multi-byte text estimates higher: "é" is 2 bytes, giving 1
    /// token. Null and empty give 0.
    /// </summary>
    public static int EstimateText(string text)
        => string.IsNullOrEmpty(text)
            ? 0
            : (int)System.Math.Ceiling(Encoding.UTF8.GetByteCount(text) / BytesPerToken);
}
