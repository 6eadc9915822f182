/*
 * Runs a 1D denoising CNN on one signal: a convolution from one channel to Width channels, Depth−2
 * Width-channel convolutions each followed by optional batch normalization and ReLU, then a final
 * convolution. Feature maps are flat arrays laid out channel by channel, at index c*length+t. The
 * constructor validates the weights and fixes the padding once, and Forward picks softplus, raw or
 * residual output.
 */
using System;
using System.Buffers;
using System.Runtime.InteropServices;
using System.Numerics;
using System.Threading.Tasks;
namespace ValriMex.Models
{
    /// <summary>
    /// Inferência do DnCNN 1D reproduzindo o do Python sob
    /// torch.no_grad()/eval. Formulação convencional, sem custom autograd.
    /// Exemplo de origem (Python):
    ///   out = (I1 + I2) - model(I1 + I2)          # Residual = True
    ///   out = model(I1 + I2)                      # Residual = False
    /// Conv 'same' (padding = (kernel-1)/2), ReLU, bias opcional, sem pooling.
    /// NÃO transformar explicitamente os pesos nem reordenar o kernel.
    /// </summary>
    public sealed class Dncnn1dNetwork
    {
        private readonly Dncnn1dWeights _w;
        private readonly int _pad;

        public Dncnn1dNetwork(Dncnn1dWeights weights)
        {
            ArgumentNullException.ThrowIfNull(weights);
            weights.Validate();
            _w = weights;
            // For an odd kernel this keeps the length unchanged: Kernel 3 gives pad 1, Kernel 5
            // gives pad 2. Every layer uses this network-level value, not its own
            // ConvLayerWeights.Kernel.
            _pad = (weights.Kernel - 1) / 2;
        }

        public Dncnn1dWeights Weights => _w;

        /// <summary>
        /// Inferência em single vector (batch 1, canal 1). Entrada = I1+I2,
        /// formato esperado pelo modelo. Saída:
        ///   - SoftplusOutput=true → softplus(modelo(input))
        ///   - Residual=true  → input − modelo(input) (remove ruído, preserva estrutura)
        ///   - Residual=false → modelo(input)
        /// </summary>
        public float[] Forward(float[] input)
        {
            ArgumentNullException.ThrowIfNull(input);
            int l = input.Length;
            int cmax = _w.Width;
            // Empty input returns before any layer runs, so no convolution ever sees length zero.
            if (l == 0)
            {
                return Array.Empty<float>();
            }

            float[] x = Convolve(input, 1, l, _w.Convs[0]);
            Relu(x);

            // Validate already requires Depth−2 sets when UseBatchNorm is true, so in practice
            // this follows the flag.
            bool useBn = _w.UseBatchNorm && _w.BatchNorms.Count == _w.Depth - 2;
            for (int k = 0; k < _w.Depth - 2; k++)
            {
                // Intermediate layers read Width input channels from x, so the previous
                // convolution must have produced Width channels.
                x = Convolve(x, cmax, l, _w.Convs[k + 1]);
                if (useBn)
                {
                    BatchNormInPlace(x, cmax, l, _w.BatchNorms[k], _w.Eps);
                }
                Relu(x);
            }

            float[] last = Convolve(x, cmax, l, _w.Convs[^1]);
            // Softplus takes precedence, so Residual is ignored when it is set. Only the first l
            // values of last, which is output channel 0, are read here and in the residual branch.
            if (_w.SoftplusOutput)
            {
                float[] outp = new float[l];
                for (int t = 0; t < l; t++)
                {
                    outp[t] = Softplus(last[t]);
                }
                return outp;
            }
            if (!_w.Residual)
            {
                return last;
            }
            float[] res = new float[l];
            for (int t = 0; t < l; t++)
            {
                res[t] = input[t] - last[t];
            }
            return res;
        }

        /// <summary>Softplus numericamente estável, igual a torch.nn.Softplus(beta=1).
        /// Usa Log(1+exp(x)) para x ≤ 20, senão trivialmente x.</summary>
        private static float Softplus(float x)
        {
            // Above 20, log(1+exp(x)) equals x within float precision, and skipping the
            // exponential avoids overflowing to infinity.
            return x > 20f ? x : MathF.Log(1f + MathF.Exp(x));
        }

        // ---------- camadas ----------

        private float[] Convolve(float[] input, int inChannels, int length, ConvLayerWeights conv)
        {
            int outChannels = conv.OutChannels;
            int k = conv.Kernel;
            float[] w = conv.Weight; // [out][in][k]
            float[] bias = conv.Bias;
            float[] output = new float[(long)outChannels * length];
            int pad = _pad;

            // Each output channel gets its own parallel iteration and writes only its own slice of
            // output, so no locking is needed.
            Parallel.For(0, outChannels, o =>
            {
                Span<float> acc = output.AsSpan(o * length, length);
                acc.Fill(bias != null ? bias[o] : 0f);

                int wBase = o * inChannels * k;
                for (int c = 0; c < inChannels; c++)
                {
                    ReadOnlySpan<float> inC = input.AsSpan(c * length, length);
                    int wChan = wBase + c * k;
                    // Each tap adds a shifted, weighted copy of the input channel. With pad 1, tap
                    // 0 (off −1) adds input[0..l−2] into acc[1..], and tap 2 (off 1) adds
                    // input[1..] into acc[0..l−2]. Skipped out-of-range reads act as zero padding,
                    // and the kernel is applied unflipped, as in PyTorch.
                    for (int r = 0; r < k; r++)
                    {
                        float wt = w[wChan + r];
                        int off = r - pad;
                        int start = off < 0 ? -off : 0;
                        int end = off > 0 ? length - off : length;
                        int count = end - start;
                        if (count > 0)
                        {
                            Axpy(acc.Slice(start, count), inC.Slice(start + off, count), wt);
                        }
                    }
                }
            });

            return output;
        }

        private static void Axpy(Span<float> acc, ReadOnlySpan<float> x, float a)
        {
            // The cast keeps only whole SIMD vectors, and the scalar loop finishes the rest: with
            // Vector<float>.Count 8 and 20 elements, 2 vectors cover 16 and the tail adds 4.
            Span<Vector<float>> va = MemoryMarshal.Cast<float, Vector<float>>(acc);
            ReadOnlySpan<Vector<float>> vx = MemoryMarshal.Cast<float, Vector<float>>(x);
            for (int i = 0; i < va.Length; i++)
            {
                va[i] += a * vx[i];
            }
            int done = va.Length * Vector<float>.Count;
            for (int i = done; i < acc.Length; i++)
            {
                acc[i] += a * x[i];
            }
        }

        private static void BatchNormInPlace(float[] x, int channels, int length, BatchNormWeights bn, double eps)
        {
            for (int c = 0; c < channels; c++)
            {
                float gamma = bn.Gamma[c];
                float beta = bn.Beta[c];
                float mean = bn.Mean[c];
                // Computed in double from the stored running variance plus Eps, then cast once per
                // channel.
                float invStd = (float)(1.0 / Math.Sqrt(bn.Var[c] + eps));
                int baseIndex = c * length;
                for (int l = 0; l < length; l++)
                {
                    x[baseIndex + l] = (x[baseIndex + l] - mean) * invStd * gamma + beta;
                }
            }
        }

        private static void Relu(float[] x)
        {
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] < 0f)
                {
                    x[i] = 0f;
                }
            }
        }
    }
}
