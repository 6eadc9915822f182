/*
 * Finds what lies under a point in a schematic scene, in world millimetres. Hit scans the
 * primitives and prefers the closest stroke, meaning a line, outline, circle, arc or polyline
 * within tolerance. It falls back to a filled polygon or raster only when no stroke qualifies.
 * HitHandle runs a separate nearest-centre search over the drag handles. The distance helpers are
 * shared by both.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;
internal static class SchematicHitTestMath
{
public static ScenePrimitive? Hit(
DiffractometerScene scene,
ScenePoint point,
double toleranceMm)
{
ArgumentNullException.ThrowIfNull(scene);
if (!double.IsFinite(point.X) || !double.IsFinite(point.Y))
{
return null;
}
// A missing, non-finite or non-positive tolerance becomes 0, so only exact hits count.
var tolerance = double.IsFinite(toleranceMm) && toleranceMm > 0
? toleranceMm
: 0.0;
ScenePrimitive? stroke = null;
var strokeDistance = double.PositiveInfinity;
// The comparison uses <=, so on a tie the primitive that comes later in the list replaces the
// earlier one.
void Closer(ScenePrimitive candidate, double distance)
{
if (distance <= tolerance && distance <= strokeDistance)
{
stroke = candidate;
strokeDistance = distance;
}
}
// The fill is not ranked by distance: the last containing primitive in the list wins.
ScenePrimitive? fill = null;
foreach (var primitive in scene.Primitives)
{
switch (primitive)
{
case ScenePolygon polygon:
{
var outlineDistance = DistanceToOutline(polygon.Points, point);
// Beam, overflow and illuminated polygons (the translucent areas) never claim the click as a stroke;
// a near miss or an inside point only makes them the
// fill fallback, so geometry beneath still wins.
if (polygon.Role is not (SceneRole.Beam or SceneRole.Overflow or SceneRole.Illuminated) &&
outlineDistance <= tolerance)
{
Closer(polygon, outlineDistance);
}
else if (outlineDistance <= tolerance || Contains(polygon.Points, point))
{
fill = polygon;
}
continue;
}
case SceneLine line:
Closer(line, DistanceToSegment(point, line.From, line.To));
continue;
case SceneDimension dimension:
Closer(dimension, DistanceToSegment(point, dimension.From, dimension.To));
continue;
case SceneCircle circle:
// Distance to a ring is the gap between the radius and the distance from the centre. For example,
// with centre (0,0) and radius 5, the point (3,4) scores 0.
Closer(circle, Math.Abs(Distance(point, circle.Center) - circle.RadiusMm));
continue;
case SceneArc arc:
Closer(arc, DistanceToArc(
point, arc.Center, arc.RadiusMm, arc.StartDeg, arc.SweepDeg));
continue;
case ScenePolyline polyline:
Closer(polyline, DistanceToPolyline(polyline.Points, point));
continue;
case SceneRaster raster:
if (raster.Contains(point))
{
fill = raster;
}

continue;
}
}

// Any stroke beats any fill, however close the fill's outline is.
return stroke ?? fill;
}
public static SceneHandle? HitHandle(
DiffractometerScene scene,
ScenePoint point,
double toleranceMm)
{
ArgumentNullException.ThrowIfNull(scene);
var tolerance = double.IsFinite(toleranceMm) && toleranceMm > 0
? toleranceMm
: 0.0;
SceneHandle? hit = null;
var hitDistance = double.PositiveInfinity;
foreach (var handle in scene.Handles)
{
var distance = Distance(point, handle.Center);
// The handle's own radius widens its target. The strict < means the earlier handle keeps a tie,
// unlike in Hit.
if (distance <= handle.RadiusMm + tolerance &&
distance < hitDistance)
{
hit = handle;
hitDistance = distance;
}
}

return hit;
}
internal static double Distance(ScenePoint a, ScenePoint b)
=> Math.Sqrt((((a.X - b.X) * (a.X - b.X)) + ((a.Y - b.Y) * (a.Y - b.Y))));
internal static double DistanceToSegment(
ScenePoint point,
ScenePoint from,
ScenePoint to)
{
var dx = to.X - from.X;
var dy = to.Y - from.Y;
var lengthSquared = (dx * dx) + (dy * dy);
// A zero-length segment is treated as a single point.
if (lengthSquared <= 0)
{
return Distance(point, from);
}

// t is the projection of the point onto the segment, clamped to the segment's ends. For the
// segment (0,0)-(10,0) and the point (15,3), t is 1.5, clamped to 1, giving a distance of about
// 5.83 to (10,0).
var t = Math.Clamp(
((point.X - from.X) * dx + (point.Y - from.Y) * dy) / lengthSquared,
0.0,
1.0);
return Distance(point, new ScenePoint(from.X + (t * dx), from.Y + (t * dy)));
}
internal static double DistanceToArc(
ScenePoint point,
ScenePoint center,
double radiusMm,
double startDeg,
double sweepDeg)
{
// A sweep of a full turn or more is the whole circle.
if (Math.Abs(sweepDeg) >= 360.0)
{
return Math.Abs(Distance(point, center) - radiusMm);
}

var pointAngle = Math.Atan2(
point.Y - center.Y,
point.X - center.X) * 180.0 / Math.PI;
// The angle is measured from the start in the direction of the sweep and normalised to 0–360. For
// start 350 and sweep 20, a point at 5° gives a delta of 15, which is inside the arc.
var delta = sweepDeg >= 0 ? Normalize(pointAngle - startDeg) : Normalize(startDeg - pointAngle);
if (delta <= Math.Abs(sweepDeg))
{
return Math.Abs(Distance(point, center) - radiusMm);
}

// Outside the sweep, the nearest endpoint is used.
return Math.Min(
Distance(point, OnCircle(center, radiusMm, startDeg)),
Distance(point, OnCircle(center, radiusMm, startDeg + sweepDeg)));
}
internal static bool Contains(
IReadOnlyList<ScenePoint> polygon,
ScenePoint point)
{
ArgumentNullException.ThrowIfNull(polygon);
if (polygon.Count < 3)
{
return false;
}

var inside = false;
for (var i = 0; i < polygon.Count; i++)
{
// j wraps to the last vertex, which closes the polygon.
var j = (i + polygon.Count - 1) % polygon.Count;
var current = polygon[i];
var previous = polygon[j];
// This is an even-odd ray cast towards +X. The first test guarantees the two Y values differ
// before the division.
if ((current.Y > point.Y) != (previous.Y > point.Y) &&
point.X < (previous.X - current.X) * (point.Y - current.Y) /
(previous.Y - current.Y) +
current.X)
{
inside = !inside;
}
}

return inside;
}
private static double DistanceToOutline(
IReadOnlyList<ScenePoint> polygon,
ScenePoint point)
{
var minimum = double.PositiveInfinity;
for (var i = 0; i < polygon.Count; i++)
{
var j = (i + polygon.Count - 1) % polygon.Count;
// The loop includes the closing edge. An empty polygon stays at infinity and is never hit.
minimum = Math.Min(minimum, DistanceToSegment(point, polygon[j], polygon[i]));
}

return minimum;
}
internal static double DistanceToPolyline(
IReadOnlyList<ScenePoint> points,
ScenePoint point)
{
ArgumentNullException.ThrowIfNull(points);
if (points.Count == 0)
{
// Infinity means an empty polyline can never fall within tolerance.
return double.PositiveInfinity;
}

if (points.Count == 1)
{
return Distance(point, points[0]);
}

var minimum = double.PositiveInfinity;
for (var i = 1; i < points.Count; i++)
{
minimum = Math.Min(
minimum,
DistanceToSegment(point, points[i - 1], points[i]));
}

return minimum;
}
private static ScenePoint OnCircle(
ScenePoint center,
double radiusMm,
double angleDeg)
{
// Angles run counter-clockwise from +X in world space, where Y points up.
var (sine, cosine) = Math.SinCos(angleDeg * Math.PI / 180.0);
return new ScenePoint(
center.X + radiusMm * cosine,
center.Y + radiusMm * sine);
}
private static double Normalize(double angleDeg)
{
// % keeps the sign of its input, so -30 becomes 330.
var value = angleDeg % 360.0;
return value < 0 ? value + 360.0 : value;
}
}
