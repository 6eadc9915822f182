using System.Collections.Generic;

namespace Pelrenia.Reporting
{
    /// <summary>
    /// The experimental pattern a result was fitted against.
    ///
    /// <para>
    /// It gives the measurement's label, radiations and profiles. It also gives the
    /// number of points and the two-theta axis: its minimum, maximum and step.
    /// </para>
    /// </summary>
    public sealed record ExperimentalDescription(
        string Label,
        IReadOnlyList<string> Radiations,
        IReadOnlyList<string> Profiles,
        int Points,
        double TwoThetaMin,
        double TwoThetaMax,
        double Step);
}
