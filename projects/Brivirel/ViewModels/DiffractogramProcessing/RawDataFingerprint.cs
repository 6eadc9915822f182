using System.Buffers.Binary;
using System.Security.Cryptography;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>Identifies which processing run produced a result.</summary>
/// <remarks>
/// The counts and the curve lengths alone cannot say which data file the run
/// started from: two files of the same length and resolution produce identical
/// shapes. A fingerprint of the raw data written to the result does.
/// </remarks>
internal static class RawDataFingerprint
{
    /// <summary>
    /// Layout is the x length as a little-endian Int32, then every x and every y as little-endian
    /// doubles, so 100 points hash 4 + 1600 bytes. The fixed byte order keeps the hex digest the
    /// same on every machine.
    /// </summary>
    internal static string Of(double[] x, double[] y)
    {
        int n = x.Length;
        byte[] bytes = new byte[4 + (x.Length + y.Length) * 8];
        BinaryPrimitives.WriteInt32LittleEndian(bytes, n);

        int offset = 4;
        foreach (double v in x)
        {
            BinaryPrimitives.WriteDoubleLittleEndian(bytes.AsSpan(offset), Normalize(v));
            offset += 8;
        }

        foreach (double v in y)
        {
            BinaryPrimitives.WriteDoubleLittleEndian(bytes.AsSpan(offset), Normalize(v));
            offset += 8;
        }

        return Convert.ToHexString(SHA256.HashData(bytes));
    }

    internal static bool Matches(DiffractogramFileResult r, double[] x, double[] y)
    {
        if (r.RawDataHash is not null)
        {
            // The length already rules out two grids with the same fingerprint,
            // should two fingerprints ever coincide.
            return r.RawPointCount == x.Length && string.Equals(r.RawDataHash, Of(x, y), StringComparison.Ordinal);
        }

        // A result saved before the fingerprint existed carries only the curves,
        // which are derived from the raw data they were computed from. A curve of
        // a different length belongs to a different grid, whatever file is
        // selected now, and must not be drawn against it.
        int n = x.Length;
        // Each missing curve passes, so a result with no curves matches any grid.
        return Fits(r.DenoisedY, n) && Fits(r.BackgroundY, n) && Fits(r.CorrectedY, n) && Fits(r.KAlpha1Y, n) && Fits(r.KAlpha2Y, n);
    }

    private static bool Fits(double[]? curve, int length)
        => curve is null || curve.Length == length;

    /// <summary>
    /// Folds -0.0 into +0.0 so two readings of the same value always hash alike.
    /// </summary>
    private static double Normalize(double v)
        => v == 0.0 ? 0.0 : v;
}
