namespace Viewer3D;

/// <summary>Kind of a segment of the axes frame.</summary>
public enum AxesFrameSegmentKind
{
  /// <summary>
  /// The numeric values are spelled out, which keeps them stable if they are stored or passed on as
  /// numbers.
  /// </summary>
  Edge = 0,
  Grid = 1,
  Tick = 2,
}
