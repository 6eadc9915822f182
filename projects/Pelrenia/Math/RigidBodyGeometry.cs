namespace Pelrenia.Math;

/// <summary>The inner geometry of a rigid body: the distances (Å) from its origin to each member and between members.</summary>
public sealed record RigidBodyGeometry(double[] OriginDistances, double[,] Distances)
{
    /// <summary>The angles (degrees) member i - origin - member j, from the three distances by the law of cosines.</summary>
    public double[,] Angles
    {
        get
        {
            int n = OriginDistances.Length;
            var angles = new double[n, n];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    double a = OriginDistances[i], b = OriginDistances[j], c = Distances[i, j];
                    double cos = System.Math.Clamp((a * a + b * b - c * c) / (2 * a * b), -1, 1);
                    angles[i, j] = System.Math.Acos(cos) * 180 / System.Math.PI;
                }
            return angles;
        }
    }
}
