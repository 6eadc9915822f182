namespace Pelrenia.Telchar
{
    /// <summary>
    /// Whether a truncation may move, and which way.
    ///
    /// <list type="bullet">
    /// <item><description><b>Loosen</b>: less is truncated — a lower cutoff or a wider wall.</description></item>
    /// <item><description><b>Tighten</b>: more may be truncated — the discarded part is not
    /// distinguishable from the noise.</description></item>
    /// <item><description><b>None</b>: the value stays as it is.</description></item>
    /// </list>
    /// </summary>
    internal enum TruncationDirection
    {
        /// <summary>
        /// As the first member, None is the enum's default, so default(KnobDecision) means no move
        /// with target 0.
        /// </summary>
        None,
        Loosen,
        Tighten
    }
}
