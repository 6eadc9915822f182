namespace Viewer3D.Crystal;

/// <summary>The shape an atom's displacement is drawn with.</summary>
internal enum DisplacementShapeKind { Sphere, Ellipsoid, Cube, Missing }
