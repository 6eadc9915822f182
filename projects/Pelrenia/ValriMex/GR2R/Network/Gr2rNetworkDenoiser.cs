using ValriMex.Models;

namespace ValriMex.GR2R.Network;

/// <summary>
/// A GR2R (generalized recorrupted-to-recorrupted) denoiser over a DnCNN 1D network: the pattern
/// (counts) is recorrupted with Poisson-scaled Gaussian noise of strength Alpha, divided by its mean count,
/// passed through the network, and the outputs of the Monte Carlo samples are averaged and scaled back.
/// </summary>
public sealed class Gr2rNetworkDenoiser
{
    private readonly Dncnn1dNetwork network;

    public Gr2rNetworkDenoiser(Dncnn1dWeights weights) => network = new Dncnn1dNetwork(weights);

    public Dncnn1dWeights Weights => network.Weights;

    /// <summary>The denoised pattern: the mean over <paramref name="samples"/> recorrupted inputs (one plain pass when samples ≤ 1).</summary>
    public double[] Denoise(double[] counts, int samples, int seed = 13)
    {
        int n = counts.Length;
        var mean = new double[n];
        var input = new float[n];
        var rng = new Random(seed);
        double alpha = Weights.Alpha, scale = Scale(counts);
        int k = System.Math.Max(samples, 1);
        for (int s = 0; s < k; s++)
        {
            for (int i = 0; i < n; i++)
                input[i] = (float)((k == 1 ? counts[i] : counts[i] + System.Math.Sqrt(alpha * System.Math.Max(counts[i], 1)) * Gaussian(rng)) / scale);
            float[] output = network.Forward(input);
            for (int i = 0; i < n; i++)
                mean[i] += output[i] * scale / k;
        }
        return mean;
    }

    /// <summary>The intensity unit the network works in: the pattern's mean count (at least 1).</summary>
    internal static double Scale(double[] counts) => counts.Length == 0 ? 1 : System.Math.Max(counts.Average(), 1);

    internal static double Gaussian(Random rng) =>
        System.Math.Sqrt(-2 * System.Math.Log(1 - rng.NextDouble())) * System.Math.Cos(2 * System.Math.PI * rng.NextDouble());

    /// <summary>The pretrained model shipped in the assembly (resource ending in gr2r-weights.json), or null when none ships.</summary>
    public static Gr2rNetworkDenoiser? LoadEmbedded()
    {
        var assembly = typeof(Gr2rNetworkDenoiser).Assembly;
        string? name = assembly.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith("gr2r-weights.json", StringComparison.OrdinalIgnoreCase));
        if (name is null)
            return null;
        using Stream stream = assembly.GetManifestResourceStream(name)!;
        Dncnn1dWeights? weights = System.Text.Json.JsonSerializer.Deserialize(stream, Gr2rJsonContext.Default.Dncnn1dWeights);
        return weights is null ? null : new Gr2rNetworkDenoiser(weights);
    }
}
