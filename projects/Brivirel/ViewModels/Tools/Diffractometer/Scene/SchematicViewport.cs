/*
 * Maps world millimetres (Y up) to screen pixels (Y down) using one scale and a screen origin.
 * Fit, ZoomAt and Pan return new viewports rather than changing this one.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;
public readonly record struct SchematicViewport(
double Scale,
double OriginX,
double OriginY)
{
public const double MinScale = 0.001;
public const double MaxScale = 10000.0;
public static SchematicViewport Identity { get; } = new(1.0, 0.0, 0.0);
public static SchematicViewport Fit(
SceneBounds bounds,
double viewWidth,
double viewHeight,
double margin = 0.0)
{
var innerWidth = viewWidth - 2.0 * margin;
var innerHeight = viewHeight - 2.0 * margin;
var center = bounds.Center;
var centerIsFinite = double.IsFinite(center.X) &&
double.IsFinite(center.Y);
// A non-finite view size falls back to Identity.
if (!double.IsFinite(viewWidth) || !double.IsFinite(viewHeight))
{
return Identity;
}

var fittable = IsPositive(bounds.Width) &&
IsPositive(bounds.Height) &&
IsPositive(innerWidth) &&
IsPositive(innerHeight) &&
centerIsFinite;
// If the bounds or the view area is empty or non-finite, the scale falls back to 1.
var scale = fittable
? Math.Clamp(
Math.Min(innerWidth / bounds.Width, innerHeight / bounds.Height),
MinScale,
MaxScale)
: 1.0;
// Places the centre of the bounds at the centre of the view, with Y flipped. For a 200×100 view,
// centre (10,5) and scale 2, the origin is (80,60), and WorldToScreen maps (10,5) to (100,50).
return centerIsFinite
? new SchematicViewport(
scale,
viewWidth / 2.0 - scale * center.X,
viewHeight / 2.0 + scale * center.Y)
: new SchematicViewport(scale, viewWidth / 2.0, viewHeight / 2.0);
}
public ScreenPoint WorldToScreen(ScenePoint point)
=> new(OriginX + Scale * point.X, OriginY - Scale * point.Y);
public ScenePoint ScreenToWorld(ScreenPoint point)
=> new(
(point.X - OriginX) / Scale,
(OriginY - point.Y) / Scale);
public double ToWorldLength(double pixels) => pixels / Scale;
public SchematicViewport ZoomAt(ScreenPoint anchor, double factor)
{
if (!IsPositive(factor))
{
return this;
}

// The ratio uses the clamped scale, so the world point under the anchor stays under it even at the
// limits.
var scale = Math.Clamp(Scale * factor, MinScale, MaxScale);
var ratio = scale / Scale;
return new SchematicViewport(
scale,
anchor.X - (anchor.X - OriginX) * ratio,
anchor.Y - (anchor.Y - OriginY) * ratio);
}
/// <summary>
/// Non-finite offsets leave the viewport unchanged.
/// </summary>
public SchematicViewport Pan(double dx, double dy)
=> !double.IsFinite(dx) || !double.IsFinite(dy)
? this
: this with {
OriginX = OriginX + dx,
OriginY = OriginY + dy
};
private static bool IsPositive(double value)
=> double.IsFinite(value) && value > 0;
}
