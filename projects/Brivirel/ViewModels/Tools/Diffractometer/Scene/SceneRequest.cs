using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/**
* <summary>
* One diffractometer scene: the instrument setup plus the solved sample state, and the
* rendering options. Everything the paper and SVG renderers need is derived inside
* <see cref="VisualScene" />.
* </summary>
*/
public sealed record SceneRequest(DiffractometerSetup Setup, DiffractometerPointResult Point, SceneOptions Options);
