/*
 * Declares the scalar-to-color contract used to color mesh vertices, plus small enums that select
 * viewer drawing, lighting, projection, playback and slicing options.
 */
namespace Viewer3D;

/// <summary>Maps a scalar value to a color.</summary>
public interface IColorMap
{
  /// <summary>
  /// SurfaceBuilder calls this once per vertex, passing that vertex's float scalar widened to
  /// double.
  /// </summary>
  Rgba Map(double value);
}

public enum DrawKind : byte
{
  Triangle = 0,
  Circle = 1,
  Segment = 2,
  Ellipse = 3,
}

public enum MeshLighting
{
  Headlight = 0,
  KeyLight = 1,
}

public enum ProjectionKind
{
  Orthographic = 0,
  Perspective = 1,
}

public enum SequenceRepeat
{
  Once = 0,
  Loop = 1,
  PingPong = 2,
}

public enum SliceMode
{
  Hide = 0,
  Fade = 1,
}
