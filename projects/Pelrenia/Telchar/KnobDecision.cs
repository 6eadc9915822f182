using System;

namespace Pelrenia.Telchar
{
    /// <summary>
    /// Whether an experimental-profile truncation knob should move, and to what value.
    /// </summary>
    internal readonly record struct KnobDecision(TruncationDirection Action, double Target);
}
