/*
 * A dimension primitive spanning From to To with a text label, where TextAnchor is optional and
 * defaults to null.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

public sealed record SceneDimension(string Key, OptionGroup Group, SceneRole Role, string Tooltip,
                                    ScenePoint From, ScenePoint To, string Text,
                                    SceneTextAnchor? TextAnchor = null)
    : ScenePrimitive(Key, Group, Role, Tooltip);
