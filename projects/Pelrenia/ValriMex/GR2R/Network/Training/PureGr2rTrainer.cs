/*
 * Trains a DnCNN 1D denoiser from noisy patterns alone. Each pattern is cut into windows of counts
 * that keep the pattern's mean-count scale. The windows are shuffled and split into training and
 * held-out sets. Every epoch, each training patch is recorrupted into a fresh input/target pair
 * and Trainable takes one Adam step on it, changing the weight arrays in place. The held-out loss,
 * computed with fixed noise, drives early stopping and the choice of the returned weights. Scale
 * and Gaussian are shared with Gr2rNetworkDenoiser, so the trained weights expect the same input
 * units it feeds them.
 */
using ValriMex.Models;

namespace ValriMex.GR2R.Network.Training;

/// <summary>Options of a GR2R training run (DnCNN 1D, no batch normalisation).</summary>
public sealed class PureGr2rTrainingOptions
{
    /// <summary>
    /// Depth counts every convolution. The first Depth−1 layers end in ReLU and the last does not,
    /// so 5 means four ReLU layers and one output layer.
    /// </summary>
    public int Depth { get; init; } = 5;
    /// <summary>
    /// Channels of every layer except the single-channel input and output.
    /// </summary>
    public int Width { get; init; } = 20;
    /// <summary>
    /// Taps per convolution. Padding of (Kernel−1)/2 keeps the length unchanged, and an odd kernel
    /// centres it.
    /// </summary>
    public int Kernel { get; init; } = 7;
    /// <summary>
    /// Softplus on the last layer keeps outputs positive. It also turns off the residual output in
    /// Initialise.
    /// </summary>
    public bool SoftplusOutput { get; init; }
    /// <summary>Poisson negative log-likelihood loss instead of squared error.</summary>
    public bool UseNll { get; init; }
    /// <summary>Recorruption strength α.</summary>
    public double Alpha { get; init; } = 0.15;
    public int Epochs { get; init; } = 120;
    /// <summary>
    /// Patches are Window points long and start every Stride points. The defaults overlap by half.
    /// </summary>
    public int Window { get; init; } = 256;
    public int Stride { get; init; } = 128;
    public double LearningRate { get; init; } = 1e-3;
    /// <summary>
    /// Null seeds the Random from the system, so runs differ from one another.
    /// </summary>
    public int? Seed { get; init; }
    /// <summary>Fraction of the patches held out to stop early (0: none).</summary>
    public double ValidationFraction { get; init; }
    /// <summary>Epochs without a better held-out loss before stopping (0: never stop early).</summary>
    public int Patience { get; init; }
}

/// <summary>
/// Trains a DnCNN 1D on the user's own noisy patterns alone by recorrupted-to-recorrupted pairs:
/// input y + √(α·y)·z, target y − √(y/α)·z (z standard normal, y the counts), whose expected loss
/// equals the loss against the clean pattern. Adam, one patch per step; the held-out best weights are kept.
/// </summary>
public static class PureGr2rTrainer
{
    public static Dncnn1dWeights Train(IReadOnlyList<IReadOnlyList<double>> patterns, PureGr2rTrainingOptions options,
        Action<int, double>? onEpoch = null, CancellationToken cancellationToken = default)
    {
        var rng = options.Seed is int seed ? new Random(seed) : new Random();
        // Clamping to at least 1 keeps the slicing loop moving forward.
        int window = System.Math.Max(options.Window, 1), stride = System.Math.Max(options.Stride, 1);
        // Each patch keeps its pattern's scale (Gr2rNetworkDenoiser.Scale): the network sees counts divided by it.
        var patches = new List<(double[] Y, double Scale)>();
        foreach (var pattern in patterns)
        {
            if (pattern is null || pattern.Count == 0) continue;
            double[] y = pattern.ToArray();
            double scale = Gr2rNetworkDenoiser.Scale(y);
            // For example, 1000 points with window 256 and stride 128 give patches starting at 0,
            // 128, …, 640: six patches, the last ending at point 895.
            if (y.Length <= window) { patches.Add((y, scale)); continue; }
            for (int start = 0; start + window <= y.Length; start += stride)
                patches.Add((y[start..(start + window)], scale));
        }
        // Shuffling before the split makes the held-out patches a random sample.
        patches = patches.OrderBy(_ => rng.Next()).ToList();
        // Truncation means 40 patches at 0.1 hold out 4, while fewer than 10 patches hold out
        // none.
        int nVal = (int)(patches.Count * options.ValidationFraction);
        var validation = patches.Take(nVal).ToList();
        var training = patches.Skip(nVal).ToList();

        var weights = Initialise(options, rng);
        var net = new Trainable(weights, options);
        // Trainable updates weights in place, so the best state has to be a deep copy.
        Dncnn1dWeights best = Copy(weights);
        double bestLoss = double.PositiveInfinity;
        int sinceBest = 0;
        for (int epoch = 0; epoch < options.Epochs; epoch++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            double sum = 0;
            // Each epoch draws new noise for each patch. The visiting order is reshuffled too.
            foreach (var patch in training.OrderBy(_ => rng.Next()))
                sum += net.Step(Recorrupt(patch, options.Alpha, rng), options.LearningRate);
            double loss = training.Count > 0 ? sum / training.Count : 0;
            onEpoch?.Invoke(epoch, loss);
            // Without held-out patches or patience, all Epochs run and the final weights are
            // returned.
            if (validation.Count == 0 || options.Patience <= 0)
                continue;
            // A fixed seed gives the held-out patches the same noise every epoch, so their losses
            // can be compared across epochs.
            var valRng = new Random(7);
            double val = validation.Average(p => net.Loss(Recorrupt(p, options.Alpha, valRng)));
            // With Patience 3, three epochs in a row without a lower held-out loss end training.
            if (val < bestLoss) { bestLoss = val; best = Copy(weights); sinceBest = 0; }
            else if (++sinceBest >= options.Patience) break;
        }
        return validation.Count > 0 && options.Patience > 0 && bestLoss < double.PositiveInfinity ? best : weights;
    }

    /// <summary>
    /// Both members share one draw z. For y = 100 and α = 0.15: σ = 10, the input noise has std ≈
    /// 3.87 and the target noise std ≈ 25.8, and both are then divided by the patch scale. Counts
    /// below 1 use σ = 1.
    /// </summary>
    private static (float[] Input, float[] Target) Recorrupt((double[] Y, double Scale) patch, double alpha, Random rng)
    {
        var (y, scale) = patch;
        var input = new float[y.Length];
        var target = new float[y.Length];
        for (int i = 0; i < y.Length; i++)
        {
            double z = Gr2rNetworkDenoiser.Gaussian(rng), sigma = System.Math.Sqrt(System.Math.Max(y[i], 1));
            input[i] = (float)((y[i] + System.Math.Sqrt(alpha) * sigma * z) / scale);
            target[i] = (float)((y[i] - sigma / System.Math.Sqrt(alpha) * z) / scale);
        }
        return (input, target);
    }

    /// <summary>
    /// Weights are drawn from a He-style normal with std √(2/(cin·Kernel)). With width 20 and
    /// kernel 7 that is ≈ 0.12, and ≈ 0.53 for the single-channel first layer. The last layer is
    /// scaled by 0.1, so the residual output starts close to the input. Biases start at zero.
    /// </summary>
    private static Dncnn1dWeights Initialise(PureGr2rTrainingOptions o, Random rng)
    {
        var w = new Dncnn1dWeights
        {
            Depth = o.Depth, Width = o.Width, Kernel = o.Kernel, UseBatchNorm = false, Residual = !o.SoftplusOutput,
            SoftplusOutput = o.SoftplusOutput, Alpha = o.Alpha, CreatedUtc = DateTime.UtcNow.ToString("O"),
            NoiseModel = o.UseNll ? "Poisson NLL" : "MSE", Notes = "GR2R trained on the user's patterns",
        };
        for (int layer = 0; layer < o.Depth; layer++)
        {
            int cin = layer == 0 ? 1 : o.Width, cout = layer == o.Depth - 1 ? 1 : o.Width;
            double std = System.Math.Sqrt(2.0 / (cin * o.Kernel)) * (layer == o.Depth - 1 ? 0.1 : 1);
            // Weights are laid out flat as [output channel][input channel][tap], the indexing
            // Convolve and Backward use.
            var conv = new ConvLayerWeights { InChannels = cin, OutChannels = cout, Kernel = o.Kernel, Bias = new float[cout], Weight = new float[cout * cin * o.Kernel] };
            for (int i = 0; i < conv.Weight.Length; i++) conv.Weight[i] = (float)(std * Gr2rNetworkDenoiser.Gaussian(rng));
            w.Convs.Add(conv);
        }
        return w;
    }

    private static Dncnn1dWeights Copy(Dncnn1dWeights w)
    {
        // Arrays are cloned, so later Adam steps on the source leave this copy unchanged.
        var c = new Dncnn1dWeights { Depth = w.Depth, Width = w.Width, Kernel = w.Kernel, UseBatchNorm = false, Residual = w.Residual,
            SoftplusOutput = w.SoftplusOutput, Alpha = w.Alpha, CreatedUtc = w.CreatedUtc, NoiseModel = w.NoiseModel, Notes = w.Notes };
        foreach (var conv in w.Convs)
            c.Convs.Add(new ConvLayerWeights { InChannels = conv.InChannels, OutChannels = conv.OutChannels, Kernel = conv.Kernel,
                Bias = (float[])conv.Bias.Clone(), Weight = (float[])conv.Weight.Clone() });
        return c;
    }

    /// <summary>The network with its Adam moments: forward, loss, backward and update in place.</summary>
    private sealed class Trainable(Dncnn1dWeights w, PureGr2rTrainingOptions o)
    {
        /// <summary>
        /// These are Adam's first and second moments, one array per layer with the shape of its
        /// weights or biases.
        /// </summary>
        private readonly float[][] mW = w.Convs.Select(c => new float[c.Weight.Length]).ToArray(), vW = w.Convs.Select(c => new float[c.Weight.Length]).ToArray();
        private readonly float[][] mB = w.Convs.Select(c => new float[c.Bias.Length]).ToArray(), vB = w.Convs.Select(c => new float[c.Bias.Length]).ToArray();
        /// <summary>
        /// A step counter shared by all layers for bias correction. Step increments it before any
        /// update, so it is at least 1.
        /// </summary>
        private int t;

        /// <summary>
        /// The loss of a pair without any gradient or update, used for the held-out set.
        /// </summary>
        public double Loss((float[] Input, float[] Target) pair) => Forward(pair.Input, out _, out var output).Measure.Loss(pair.Target, output);

        public double Step((float[] Input, float[] Target) pair, double learningRate)
        {
            var pre = Forward(pair.Input, out var activations, out var output);
            int l = pair.Input.Length;
            double loss = pre.Measure.Loss(pair.Target, output);
            // gradient of the loss with respect to the last layer's pre-activation
            var g = new float[l];
            for (int i = 0; i < l; i++)
            {
                double h = pre.Last[i];
                // This is the derivative of the per-point loss with respect to the output: 1 −
                // target/output for the Poisson NLL (output floored at 1e-6), 2(output − target)
                // for squared error.
                double dOut = o.UseNll ? 1 - pair.Target[i] / System.Math.Max(output[i], 1e-6) : 2 * (output[i] - pair.Target[i]);
                // The derivative is chained through the output transform: softplus′(h) is the
                // logistic sigmoid, and residual output = input − last flips the sign. It is
                // divided by l because the loss is a mean over points.
                g[i] = (float)(w.SoftplusOutput ? dOut / (1 + System.Math.Exp(-h)) : w.Residual ? -dOut : dOut) / l;
            }
            t++;
            for (int layer = w.Depth - 1; layer >= 0; layer--)
            {
                var conv = w.Convs[layer];
                // Backward reads this layer's weights before Adam changes them, so the gradient
                // passed down uses the weights of the forward pass.
                var gIn = Backward(activations[layer], g, conv, l, out var gW, out var gB);
                if (layer > 0)
                    for (int i = 0; i < gIn.Length; i++) if (activations[layer][i] <= 0) gIn[i] = 0;
                Adam(conv.Weight, gW, mW[layer], vW[layer], learningRate);
                Adam(conv.Bias, gB, mB[layer], vB[layer], learningRate);
                g = gIn;
            }
            return loss;
        }

        private (float[] Last, PureLoss Measure) Forward(float[] input, out List<float[]> activations, out float[] output)
        {
            int l = input.Length;
            // activations[k] is the input to convolution k: the pattern for k = 0, then each ReLU
            // output.
            activations = [input];
            float[] a = input;
            for (int layer = 0; layer < w.Depth - 1; layer++)
            {
                a = Convolve(a, w.Convs[layer], l);
                for (int i = 0; i < a.Length; i++) if (a[i] < 0) a[i] = 0;
                activations.Add(a);
            }
            float[] last = Convolve(a, w.Convs[^1], l);
            output = new float[l];
            for (int i = 0; i < l; i++)
                output[i] = w.SoftplusOutput ? (last[i] > 20 ? last[i] : MathF.Log(1 + MathF.Exp(last[i]))) : w.Residual ? input[i] - last[i] : last[i];
            return (last, new PureLoss(o.UseNll));
        }

        private static float[] Convolve(float[] input, ConvLayerWeights conv, int l)
        {
            int pad = (conv.Kernel - 1) / 2;
            var output = new float[conv.OutChannels * l];
            for (int oc = 0; oc < conv.OutChannels; oc++)
                for (int c = 0; c < conv.InChannels; c++)
                    for (int r = 0; r < conv.Kernel; r++)
                    {
                        float wt = conv.Weight[(oc * conv.InChannels + c) * conv.Kernel + r];
                        // The shift off = r − pad, and start and end keep i + off inside [0, l),
                        // so samples past either edge count as zero. For kernel 7, r = 0 gives off
                        // = −3 and i running from 3 to l−1.
                        int off = r - pad, start = System.Math.Max(0, -off), end = System.Math.Min(l, l - off);
                        for (int i = start; i < end; i++) output[oc * l + i] += wt * input[c * l + i + off];
                    }
            for (int oc = 0; oc < conv.OutChannels; oc++)
                for (int i = 0; i < l; i++) output[oc * l + i] += conv.Bias[oc];
            return output;
        }

        private static float[] Backward(float[] input, float[] g, ConvLayerWeights conv, int l, out float[] gW, out float[] gB)
        {
            int pad = (conv.Kernel - 1) / 2;
            gW = new float[conv.Weight.Length];
            gB = new float[conv.OutChannels];
            var gIn = new float[conv.InChannels * l];
            for (int oc = 0; oc < conv.OutChannels; oc++)
            {
                for (int i = 0; i < l; i++) gB[oc] += g[oc * l + i];
                for (int c = 0; c < conv.InChannels; c++)
                    for (int r = 0; r < conv.Kernel; r++)
                    {
                        int index = (oc * conv.InChannels + c) * conv.Kernel + r;
                        float wt = conv.Weight[index], sum = 0;
                        int off = r - pad, start = System.Math.Max(0, -off), end = System.Math.Min(l, l - off);
                        for (int i = start; i < end; i++)
                        {
                            sum += g[oc * l + i] * input[c * l + i + off];
                            // The input gradient scatters each output gradient back through the
                            // same tap: the transpose of the convolution above.
                            gIn[c * l + i + off] += g[oc * l + i] * wt;
                        }
                        gW[index] = sum;
                    }
            }
            return gIn;
        }

        private void Adam(float[] p, float[] g, float[] m, float[] v, double lr)
        {
            const double b1 = 0.9, b2 = 0.999, eps = 1e-8;
            // Bias correction for the moments' zero start. At t = 1, c1 = 0.1 and c2 = 0.001.
            double c1 = 1 - System.Math.Pow(b1, t), c2 = 1 - System.Math.Pow(b2, t);
            for (int i = 0; i < p.Length; i++)
            {
                m[i] = (float)(b1 * m[i] + (1 - b1) * g[i]);
                v[i] = (float)(b2 * v[i] + (1 - b2) * g[i] * g[i]);
                p[i] -= (float)(lr * (m[i] / c1) / (System.Math.Sqrt(v[i] / c2) + eps));
            }
        }
    }

    private readonly record struct PureLoss(bool Nll)
    {
        /// <summary>
        /// The mean over points of either the squared error or the Poisson negative log-likelihood,
        /// the latter without its target-only term.
        /// </summary>
        public double Loss(float[] target, float[] output)
        {
            double sum = 0;
            for (int i = 0; i < output.Length; i++)
                sum += Nll ? output[i] - target[i] * System.Math.Log(System.Math.Max(output[i], 1e-6)) : (output[i] - target[i]) * (output[i] - target[i]);
            return sum / output.Length;
        }
    }
}
