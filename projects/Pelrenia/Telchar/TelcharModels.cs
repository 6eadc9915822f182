using Pelrenia.Results;

namespace Pelrenia.Telchar
{
    /// <summary>
    /// Immutable per-profile record of an experimental profile block: the peak-shape keyword, the lines it
    /// sits on, and a classification of its experimental nature.
    /// </summary>
    internal readonly record struct PhaseProfile(
        int PhaseLineIndex,
        int ProfileLineIndex,
        ExperimentalProfileKind Kind,
        string Keyword,
        bool InSimulation,
        int RootLineIndex = -1);

    /// <summary>
    /// Immutable summary of peak asymmetry: how many of the total peaks were asymmetric, their
    /// handedness, and low-angle, high-angle and overall mean strengths.
    /// </summary>
    internal readonly record struct AsymmetryAnalysis(
        bool Detected,
        int AsymmetricPeakCount,
        int TotalPeaks,
        int Handedness,
        double LowAngleMeanStrength,
        double HighAngleMeanStrength,
        double MeanStrength);
}
