using System.Collections.Generic;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
/// The Crystal defects viewer's full frame set: the structure frames, their render appearances, and the shared arrow colour legend.
/// </summary>
public sealed record DefectFrames(IReadOnlyList<DefectStructure> Scenes, IReadOnlyList<DefectAppearance> Appearances, IReadOnlyList<ColorLegendEntry> ArrowLegend);
