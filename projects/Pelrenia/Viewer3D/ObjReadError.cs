namespace Viewer3D;

/// <summary>Why a WaveFront file was rejected.</summary>
public enum ObjReadError
{
  /// <summary>A coordinate, a face or a vertex index could not be parsed.</summary>
  Malformed,
  /// <summary>A face refers to a vertex that does not exist.</summary>
  IndexOutOfRange,
  /// <summary>More triangles than the documented maximum.</summary>
  TooManyTriangles,
  /// <summary>More vertices than the documented maximum.</summary>
  TooManyVertices,
  /// <summary>Larger than the documented file size.</summary>
  FileTooLarge,
  /// <summary>No usable vertex at all.</summary>
  Empty,
  /// <summary>A sequence has fewer frames than the documented minimum.</summary>
  TooFewFrames,
}
