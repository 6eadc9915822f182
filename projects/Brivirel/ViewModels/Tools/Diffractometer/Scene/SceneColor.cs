namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/// <summary>An sRGB colour. It is not tied to any rendering target, so the same
/// value can feed a bitmap, a UI colour or a literal in a document.</summary>
public readonly record struct SceneColor(byte R, byte G, byte B);
