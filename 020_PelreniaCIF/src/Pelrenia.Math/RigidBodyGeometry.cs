namespace Pelrenia.Math;

/// <summary>The inner geometry of a rigid body: the distances (Å) from its origin to each member and between members.</summary>
public sealed record RigidBodyGeometry(double[] OriginDistances, double[,] Distances);
