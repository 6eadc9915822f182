/*
 * Holds default GR2R training options and a wrapper that pairs a trained network denoiser with its
 * epoch count. The denoiser is reachable only inside this assembly, and the constructor rejects a
 * null one.
 */
using System;
using ValriMex.GR2R.Network;

namespace Brivirel.Models.DiffractogramProcessing;

/// <summary>
/// UI-facing GR2R training options.
/// </summary>
public sealed class Gr2rTrainParameters
{
    public int Epochs { get; init; } = 120;
    public double Alpha { get; init; } = 0.15;
    public bool UseNll { get; init; } = true;
    public int Depth { get; init; } = 5;
    public int Width { get; init; } = 20;
    public int Kernel { get; init; } = 7;
    public int Window { get; init; } = 256;
    public int Stride { get; init; } = 128;
    public double LearningRate { get; init; } = 1e-3;
    /// <summary>
    /// This is nullable but defaults to 13, so a caller must set null explicitly to leave the seed
    /// unset.
    /// </summary>
    public int? Seed { get; init; } = 13;

}

/// <summary>
/// Safe wrapper around the denoiser trained during the denoising pipeline stage.
/// </summary>
public sealed class Gr2rTrainedModel
{
    internal Gr2rTrainedModel(Gr2rNetworkDenoiser denoiser, int epochs)
    {
        Denoiser = denoiser ?? throw new ArgumentNullException(nameof(denoiser));
        Epochs = epochs;
    }

    internal Gr2rNetworkDenoiser Denoiser { get; }
    public int Epochs { get; }
}
