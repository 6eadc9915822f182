using System.Numerics;

namespace Viewer3D;

/// <summary>A ray with an arbitrary linear parametrisation point(t) = Origin + t * Direction.</summary>
public readonly record struct Ray(Vector3 Origin, Vector3 Direction)
{
    public Vector3 At(float t) => Origin + t * Direction;

    /// <summary>
    /// The hit point of the ray with the plane.
    /// False when the plane is behind the origin or the ray is nearly parallel to it.
    /// </summary>
    public bool TryIntersectPlane(Vector3 point, Vector3 normal, out Vector3 hit)
    {
        hit = default;
        float normalLength2 = normal.LengthSquared();
        // A zero normal defines no plane.
        if (normalLength2 < 1e-30f) return false;
        float denominator = Vector3.Dot(Direction, normal);
        // The bound is relative to both vector lengths, so it limits the angle: below about 0.001
        // in cosine the hit is rejected as too far or unstable.
        if (MathF.Abs(denominator) < 1e-3f * MathF.Sqrt(normalLength2) * Direction.Length())
            return false;
        float t = Vector3.Dot(point - Origin, normal) / denominator;
        // Hits behind the origin are rejected; t equal to zero counts.
        if (t < 0) return false;
        hit = At(t);
        return true;
    }
}

/// <summary>An 8-bit-per-channel colour with alpha.</summary>
public readonly record struct Rgba(byte R, byte G, byte B, byte A = 255)
{
    public static Rgba White => new(255, 255, 255, 255);
    public static Rgba Black => new(0, 0, 0, 255);
    public static Rgba Gray => new(160, 160, 160, 255);

    /// <summary>0xAARRGGBB.</summary>
    public static Rgba FromArgb(uint argb) =>
        new((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, (byte)(argb >> 24));

    public uint ToArgb() => ((uint)A << 24) | ((uint)R << 16) | ((uint)G << 8) | B;

    /// <summary>Scales the colour channels by the factor, keeping alpha.</summary>
    public Rgba Shade(float factor)
    {
        factor = Math.Clamp(factor, 0, 1);
        // Adding 0.5 before the cast rounds to nearest; the clamped factor keeps results within 0
        // to 255.
        return new((byte)(R * factor + 0.5f), (byte)(G * factor + 0.5f), (byte)(B * factor + 0.5f), A);
    }

    public static Rgba Lerp(Rgba a, Rgba b, float t)
    {
        // Clamping t keeps each channel between the two inputs, so the byte cast cannot wrap.
        t = Math.Clamp(t, 0, 1);
        return new(
            (byte)(a.R + (b.R - a.R) * t + 0.5f),
            (byte)(a.G + (b.G - a.G) * t + 0.5f),
            (byte)(a.B + (b.B - a.B) * t + 0.5f),
            (byte)(a.A + (b.A - a.A) * t + 0.5f));
    }
}
