using System.Collections.Generic;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
/// Per-frame render data for the Crystal defects viewer.
/// </summary>
public sealed record DefectAppearance(CrystalAppearance Appearance, IReadOnlyList<Viewer3D.Crystal.ColorLegendEntry> Legend);
