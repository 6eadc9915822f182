namespace Brivirel.ViewModels.Tools.Diffractometer.Figure;

/// <summary>What one export produces, gathered in one place.</summary>
/// <param name="View">The view exported.</param>
/// <param name="WithDimensions">Whether the dimension lines and labels are included.</param>
/// <param name="Dark">Whether the ink is light rather than dark.</param>
/// <param name="Scale">The raster multiplier; meaningful for PNG only.</param>
public sealed record FigureExportRequest(
    FigureView View,
    bool WithDimensions,
    bool Dark,
    double Scale);
