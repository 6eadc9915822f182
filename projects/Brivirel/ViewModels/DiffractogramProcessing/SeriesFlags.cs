namespace Brivirel.ViewModels.DiffractogramProcessing;

// Display flags for the plotted series; value equality makes them usable in cache keys.
internal readonly record struct SeriesFlags(
    bool Denoised,
    bool Background,
    bool KStripped,
    bool Peaks,
    bool ProfileFit);
