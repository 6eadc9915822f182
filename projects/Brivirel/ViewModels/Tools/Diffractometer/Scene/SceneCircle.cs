/*
 * A circle primitive given by a centre and a radius in millimetres, drawn solid unless IsDashed is
 * set.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

public sealed record SceneCircle(string Key, OptionGroup Group, SceneRole Role, string Tooltip,
                                 ScenePoint Center, double RadiusMm, bool IsDashed = false)
    : ScenePrimitive(Key, Group, Role, Tooltip);
