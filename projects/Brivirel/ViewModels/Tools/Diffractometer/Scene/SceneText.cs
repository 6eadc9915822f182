/*
 * A text label placed at a position and centred unless another TextPlacement is given, while
 * SceneTextAnchor pairs a point with a placement.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

public readonly record struct SceneTextAnchor(ScenePoint At, TextPlacement Placement);

public sealed record SceneText(string Key, OptionGroup Group, SceneRole Role, string Tooltip,
                               ScenePoint Position, string Text,
                               TextPlacement Placement = TextPlacement.Centered)
    : ScenePrimitive(Key, Group, Role, Tooltip);
