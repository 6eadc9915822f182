/*
 * Runs a conditioned 1D U-Net on three stacked signals (xt, ySim, angle) of length L. A
 * conditioning vector is built from a sinusoidal time embedding through a two-layer MLP, then
 * summed with three embedding rows and a small MLP of two scalars. It is fed to every residual
 * block through FiLM. The encoder pushes residual and downsampling outputs onto a stack, and the
 * decoder pops them one per residual block and concatenates them with its input. All shapes come
 * from the weight tensors named by prefix in the constructor, and the nested Ops class does the
 * arithmetic on channel-major float arrays.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ValriMex.Models
{
    /// <summary>
    /// Inferência do XrdUNet1d reproduzindo o do PyTorch sob no_grad()/eval — mesma
    /// metodologia do Dncnn1dNetwork: sem dependência de runtime externo,
    /// formulação convencional.
    ///
    /// Blocos de origem (Python): nn.Conv1d/GroupNorm/Linear/Embedding/SiLU;
    /// entrada com 3 canais (xt, ySim, ângulo); blocos residuais
    /// (GN→SiLU→conv→FiLM→GN→SiLU→conv, skip 1×1 quando troca de canal),
    /// atenção (4 heads, qkv→ctx→proj), Downsample (conv stride 2),
    /// Upsample (nearest ×2 + conv).
    /// Convoluções com paralelismo por canal de saída e Span+SIMD (Axpy)
    /// como o Dncnn1dNetwork.
    /// </summary>
    public sealed class XrdUNet1dNetwork
    {
        private readonly XrdUNet1dWeights _w;
        /// <summary>
        /// Length of the sinusoidal time embedding, taken as the input dimension of the first
        /// time-MLP layer.
        /// </summary>
        private readonly int _baseCh;

        private readonly Lin _timeLin1, _timeLin3, _scalarMlp;
        private readonly Emb _instrEmb, _radEmb, _amorphEmb;
        private readonly Conv _inConv, _outConv;
        private readonly GN _outNorm;
        private readonly Res _mid1, _mid2;
        private readonly Attn _midAttn;
        /// <summary>
        /// The list order is the run order. Entries are held as object and told apart by type in
        /// Forward.
        /// </summary>
        private readonly List<object> _downs, _ups; // Res | Attn | Down / Res | Attn | Up

        public XrdUNet1dNetwork(XrdUNet1dWeights weights)
        {
            _w = weights ?? throw new ArgumentNullException(nameof(weights));
            // Weight shapes are [out, in], so index 1 is the input width this layer expects.
            _baseCh = (int)_w.ShapeOf("_timeMlp.1.weight")[1];
            _timeLin1 = new Lin(_w, "_timeMlp.1");
            _timeLin3 = new Lin(_w, "_timeMlp.3");
            _scalarMlp = new Lin(_w, "_scalarMlp");
            _instrEmb = new Emb(_w, "_instrEmb");
            _radEmb = new Emb(_w, "_radEmb");
            _amorphEmb = new Emb(_w, "_amorphousEmb");
            _inConv = new Conv(_w, "_inConv", 1);
            _outNorm = new GN(_w, "_outNorm");
            _outConv = new Conv(_w, "_outConv", 1);
            // The encoder is built before the middle blocks and the decoder after. The decoder's
            // Up entries get a stride-1 convolution, applied after nearest upsampling.
            _downs = BuildList("_downs", down: true);
            _mid1 = new Res(_w, "_mid1");
            _midAttn = new Attn(_w, "_midAttn");
            _mid2 = new Res(_w, "_mid2");
            _ups = BuildList("_ups", down: false);
        }

        public XrdUNet1dWeights Weights => _w;

        private List<object> BuildList(string name, bool down)
        {
            List<object> list = new List<object>();
            // Probes indices 0, 1, 2, … and stops at the first one that has none of the three
            // keys, so the indices must be contiguous. A block with _conv1 is taken as residual
            // even if it also has _qkv or _op keys.
            for (int i = 0; ; i++)
            {
                string p = $"{name}.{i}";
                if (_w.Has(p + "._conv1.weight")) list.Add(new Res(_w, p));
                else if (_w.Has(p + "._qkv.weight")) list.Add(new Attn(_w, p));
                else if (_w.Has(p + "._op.weight")) list.Add(down ? (object)new Down(_w, p) : new Up(_w, p));
                else break;
            }
            return list;
        }

        /// <param name="xt">padrão perturbado, L pontos</param>
        /// <param name="ySim">padrão de referência, L pontos</param>
        /// <param name="angle">grade angular, L pontos</param>
        /// <param name="t">índice de tempo de difusão</param>
        /// <param name="instr">índice de instrumento</param>
        /// <param name="rad">índice de radiação</param>
        /// <param name="scalar0">primeiro escalar de condicionamento</param>
        /// <param name="scalar1">segundo escalar de condicionamento</param>
        /// <param name="amorphous">índice de amorfo</param>
        /// <returns>Predição do x0 com ruído removido, comprimento L.</returns>
        public float[] Forward(float[] xt, float[] ySim, float[] angle,
            int t, int instr, int rad, float scalar0, float scalar1, int amorphous)
        {
            ArgumentNullException.ThrowIfNull(xt);
            // L is taken from xt alone, and ySim and angle must hold at least L values for the
            // copies in Cat3.
            int l = xt.Length;
            float[] cond = Sinusoidal(t, _baseCh);
            // The time embedding goes Linear → SiLU → Linear. Every vector added below must have
            // the same length as this output.
            cond = _timeLin1.Forward(cond);
            SiluVec(cond);
            cond = _timeLin3.Forward(cond);
            // Each Row call returns a copy of row idx of the embedding table. An index past the
            // table's end makes Array.Copy throw.
            AddVec(cond, _instrEmb.Row(instr));
            AddVec(cond, _radEmb.Row(rad));
            AddVec(cond, _amorphEmb.Row(amorphous));
            AddVec(cond, _scalarMlp.Forward(new[] { scalar0, scalar1 }));
            // Channel order is xt, ySim, angle, and it must match the input channels of _inConv's
            // weights.
            Feat x = _inConv.Forward(Cat3(xt, ySim, angle, l));
            // The stack holds the input-convolution output plus every encoder residual and
            // downsampling output. Attention outputs are not pushed.
            Stack<Feat> hs = new Stack<Feat>();
            hs.Push(x);
            foreach (object m in _downs)
            {
                switch (m)
                {
                    case Res r: x = r.Forward(x, cond); hs.Push(x); break;
                    case Down d: x = d.Forward(x); hs.Push(x); break;
                    case Attn a: x = a.Forward(x); break;
                }
            }
            x = _mid1.Forward(x, cond);
            x = _midAttn.Forward(x);
            x = _mid2.Forward(x, cond);
            foreach (object m in _ups)
            {
                switch (m)
                {
                    // Pops are last-in first-out, so the deepest skip is joined first. The current
                    // features come first in the concatenation, which the residual block's conv1
                    // and skip weights rely on.
                    case Res r: x = r.Forward(CatFeat(x, hs.Pop()), cond); break;
                    case Attn a: x = a.Forward(x); break;
                    case Up u: x = u.Forward(x); break;
                }
            }
            Feat n = _outNorm.Forward(x);
            SiluVec(n.X);
            // The result holds OutC·L values, so it is one signal of length L only when _outConv
            // has one output channel.
            return _outConv.Forward(n).X;
        }

        // ---------- apoio ----------

        private static float[] Sinusoidal(int t, int dim)
        {
            int half = dim / 2;
            float[] emb = new float[dim];
            // Frequencies fall geometrically from 1 to 1/10000: with dim 4, half is 2, and t=1
            // gives sin(1), sin(1e−4), cos(1), cos(1e−4). Sines fill the first half and cosines
            // the second, and an odd dim leaves the last slot zero.
            double scale = -Math.Log(10000.0) / (half - 1);
            for (int i = 0; i < half; i++)
            {
                double arg = t * Math.Exp(i * scale);
                emb[i] = (float)Math.Sin(arg);
                emb[half + i] = (float)Math.Cos(arg);
            }
            return emb;
        }

        private static void SiluVec(float[] x) => Ops.SiluInPlace(x);

        private static void AddVec(float[] a, float[] b)
        {
            for (int i = 0; i < a.Length; i++) a[i] += b[i];
        }

        private static Feat Cat3(float[] a, float[] b, float[] c, int l)
        {
            // The size uses long arithmetic, so 3·L cannot overflow int.
            float[] x = new float[3 * (long)l];
            Array.Copy(a, 0, x, 0, l);
            Array.Copy(b, 0, x, l, l);
            Array.Copy(c, 0, x, 2L * l, l);
            return new Feat(x, 3, l);
        }

        /// <summary>
        /// Both maps must have the same length, since only top.L is used for the result.
        /// </summary>
        private static Feat CatFeat(Feat top, Feat bottom)
        {
            int l = top.L;
            float[] x = new float[((long)top.C + bottom.C) * l];
            Array.Copy(top.X, 0, x, 0, (long)top.C * l);
            Array.Copy(bottom.X, 0, x, (long)top.C * l, (long)bottom.C * l);
            return new Feat(x, top.C + bottom.C, l);
        }
        // ---------- feature map ----------

        private readonly struct Feat
        {
            /// <summary>
            /// Channel-major data, at index ch*L+i. The struct is readonly, but the in-place ops
            /// still change the shared array.
            /// </summary>
            public readonly float[] X;
            public readonly int C, L;
            public Feat(float[] x, int c, int l) { X = x; C = c; L = l; }
        }

        // ---------- convolução (mesma ordem do Dncnn1dNetwork: out-channel paralelo + SIMD) ----------

        private sealed class Conv
        {
            public readonly int OutC, InC, K, Stride, Pad;
            private readonly float[] _w;
            private readonly float[] _b;

            public Conv(XrdUNet1dWeights w, string p, int stride)
            {
                _w = w.W(p + ".weight");
                long[] s = w.ShapeOf(p + ".weight");
                OutC = (int)s[0];
                InC = (int)s[1];
                K = (int)s[2];
                _b = w.Has(p + ".bias") ? w.W(p + ".bias") : null;
                Stride = stride;
                // Same padding for odd K at stride 1, for example K 3 gives pad 1. Bias is
                // optional.
                Pad = K / 2;
            }

            public Feat Forward(Feat x)
            {
                if (x.C != InC)
                {
                    throw new InvalidOperationException($"Conv: inCh {x.C} != esperado {InC}.");
                }
                // Stride 1 keeps the length and uses the SIMD path. Other strides go to Conv2,
                // which always steps by 2.
                if (Stride == 1)
                {
                    return new Feat(Ops.Conv1(x.X, InC, x.L, _w, _b, OutC, K, Pad), OutC, x.L);
                }
                return Ops.Conv2(x.X, InC, x.L, _w, _b, OutC, K, Pad);
            }
        }

        private sealed class GN
        {
            private readonly float[] _g, _beta;

            /// <summary>
            /// Unlike Conv and Lin, norm parameters use the keys _weight and _bias.
            /// </summary>
            public GN(XrdUNet1dWeights w, string p) { _g = w.W(p + "._weight"); _beta = w.W(p + "._bias"); }

            public Feat Forward(Feat x)
            {
                // Fixed at 8 groups and eps 0.001, so the channel count must divide by 8.
                return new Feat(Ops.GroupNorm(x.X, x.C, x.L, 8, _g, _beta, 0.001), x.C, x.L);
            }
        }

        private sealed class Lin
        {
            private readonly float[] _w, _b;
            private readonly int _out, _in;

            public Lin(XrdUNet1dWeights w, string p)
            {
                _w = w.W(p + ".weight");
                long[] s = w.ShapeOf(p + ".weight");
                _out = (int)s[0];
                _in = (int)s[1];
                // Bias is required here, unlike Conv.
                _b = w.W(p + ".bias");
            }

            public float[] Forward(float[] x)
            {
                return Ops.Linear(x, _w, _b, _out, _in);
            }
        }

        private sealed class Emb
        {
            private readonly float[] _w;
            private readonly int _dim;

            public Emb(XrdUNet1dWeights w, string p) { _w = w.W(p + ".weight"); _dim = (int)w.ShapeOf(p + ".weight")[1]; }

            public float[] Row(int idx)
            {
                float[] r = new float[_dim];
                Array.Copy(_w, (long)idx * _dim, r, 0, _dim);
                return r;
            }
        }
        // ---------- blocos ----------

        private sealed class Res
        {
            private readonly GN _n1, _n2;
            private readonly Conv _c1, _c2;
            private readonly Lin _film;
            private readonly Conv _skip;
            private readonly int _outC;

            /// <summary>
            /// FiLM must output 2·outC values: a scale part and then a shift part. Without a 1×1
            /// skip convolution, the input is added directly, so its channel count must equal
            /// conv2's output.
            /// </summary>
            public Res(XrdUNet1dWeights w, string p)
            {
                _n1 = new GN(w, p + "._norm1");
                _c1 = new Conv(w, p + "._conv1", 1);
                _film = new Lin(w, p + "._film");
                _n2 = new GN(w, p + "._norm2");
                _c2 = new Conv(w, p + "._conv2", 1);
                _skip = w.Has(p + "._skip.weight") ? new Conv(w, p + "._skip", 1) : null;
                _outC = _c1.OutC;
            }

            public Feat Forward(Feat x, float[] c)
            {
                Feat h = _n1.Forward(x);
                // Safe to change in place, because GroupNorm returned a fresh array and x is left
                // untouched.
                Ops.SiluInPlace(h.X);
                h = _c1.Forward(h);
                Ops.FilmInPlace(h.X, _outC, h.L, _film.Forward(c));
                h = _n2.Forward(h);
                Ops.SiluInPlace(h.X);
                h = _c2.Forward(h);
                Feat skip = _skip != null ? _skip.Forward(x) : x;
                Ops.AddInPlace(h.X, skip.X);
                return h;
            }
        }

        private sealed class Attn
        {
            private readonly GN _norm;
            private readonly Conv _qkv, _proj;
            private const int Heads = 4;
            
            public Attn(XrdUNet1dWeights w, string p)
            {
                _norm = new GN(w, p + "._norm");
                _qkv = new Conv(w, p + "._qkv", 1);
                _proj = new Conv(w, p + "._proj", 1);
            }

            public Feat Forward(Feat x)
            {
                // The head width d is C/4, so C must divide by 4. The scale 1/√d is the usual
                // scaled dot-product factor.
                int c = x.C, l = x.L, d = c / Heads;
                double scale = 1.0 / Math.Sqrt(d);
                // qkv: (3*C, l) — blocos [0,C)=Q, [C,2C)=K, [2C,3C)=V; dentro de cada bloco, d canais por head.
                float[] qkv = _qkv.Forward(_norm.Forward(x)).X;
                float[] ctx = new float[(long)c * l];
                // Runs in parallel over query positions. Each worker rents a score row of at least
                // L floats from ArrayPool, reuses it for every position it handles, and returns it
                // at the end. Each position writes only column pos of ctx, so iterations never
                // write the same element.
                Parallel.For(0, l, () => ArrayPool<float>.Shared.Rent(l),
                    (pos, _, row) =>
                    {
                        for (int h = 0; h < Heads; h++)
                        {
                            int qBase = h * d, kBase = c + h * d, vBase = 2 * c + h * d;
                            // scores[lk] = dot(q[:, pos], k[:, lk]) * scale

                            double max = double.NegativeInfinity;
                            for (int lk = 0; lk < l; lk++)
                            {
                                double dot = 0.0;
                                for (int i = 0; i < d; i++)
                                {
                                    dot += qkv[(long)(qBase + i) * l + pos] * qkv[(long)(kBase + i) * l + lk];
                                }
                                dot *= scale;
                                row[lk] = (float)dot;
                                if (dot > max)
                                {
                                    max = dot;
                                }
                            }
                            // Subtracting the maximum makes the largest exponent exp(0)=1, so the
                            // exponentials cannot overflow. Normalization is deferred to one
                            // multiply by invSum per output value.
                            double sum = 0.0;
                            for (int lk = 0; lk < l; lk++)
                            {
                                double e = Math.Exp(row[lk] - max);
                                row[lk] = (float)e;
                                sum += e;
                            }
                            double invSum = 1.0 / sum;
                            // ctx[i, pos] = Σ_lk softmax[lk] · v[i, lk]
                            for (int i = 0; i < d; i++)
                            {
                                long vBaseI = (long)(vBase + i) * l;
                                double sumW = 0.0;
                                for (int lk = 0; lk < l; lk++)
                                {
                                    sumW += row[lk] * qkv[vBaseI + lk];
                                }
                                // Head h writes to context channels h·d … h·d+d−1, the same slots
                                // its queries came from.
                                ctx[(long)(qBase + i) * l + pos] = (float)(sumW * invSum);
                            }
                        }
                        return row;
                    },
                    row => ArrayPool<float>.Shared.Return(row));
                Feat y = _proj.Forward(new Feat(ctx, c, l));
                // Residual connection: the attention output is added to the unnormalized input.
                Ops.AddInPlace(y.X, x.X);
                return y;
            }
        }

        private sealed class Down
        {
            private readonly Conv _op;
            public Down(XrdUNet1dWeights w, string p) { _op = new Conv(w, p + "._op", 2); }
            public Feat Forward(Feat x) => _op.Forward(x);
        }

        private sealed class Up
        {
            private readonly Conv _op;
            public Up(XrdUNet1dWeights w, string p) { _op = new Conv(w, p + "._op", 1); }

            public Feat Forward(Feat x)
            {
                float[] up = Ops.UpsampleNearest(x.X, x.C, x.L);
                // The length is doubled before the stride-1 convolution, so the convolution sees
                // 2L positions.
                return _op.Forward(new Feat(up, x.C, x.L * 2));
            }
        }
        // ---------- ops ----------
        //   - Conv1d (stride 1): paralelo por canal de saída, acumulação com SIMD (Axpy).
        //   - Conv1d stride 2: paralelo por canal de saída, soma escalar por posição de saída.
        //   - GroupNorm: média e variância por grupo em double, em duas passadas.
        //   - Linear: produto W · x acumulado em double.
        //   - nearest-×2: cada amostra copiada duas vezes.
        private static class Ops
        {
            public static float[] Conv1(float[] input, int inC, int l, float[] w, float[] bias, int outC, int k, int pad)
            {
                float[] output = new float[(long)outC * (long)l];
                Parallel.For(0, outC, o =>
                {
                    Span<float> acc = output.AsSpan(o * l, l);
                    acc.Fill(bias != null ? bias[o] : 0.0f);
                    int wBase = o * inC * k;
                    for (int c = 0; c < inC; c++)
                    {
                        ReadOnlySpan<float> inCh = input.AsSpan(c * l, l);
                        int wChan = wBase + c * k;
                        for (int r = 0; r < k; r++)
                        {
                            float wt = w[wChan + r];
                            int off = r - pad;
                            int start = off < 0 ? -off : 0;
                            int end = off > 0 ? l - off : l;
                            int count = end - start;
                            if (count > 0)
                            {
                                Axpy(acc.Slice(start, count), inCh.Slice(start + off, count), wt);
                            }
                        }
                    }
                });
                return output;
            }
            public static Feat Conv2(float[] input, int inC, int l, float[] w, float[] bias, int outC, int k, int pad)
            {
                // Standard strided output length: with L=100, K=3 and pad 1, (100+2−3)/2+1 = 50.
                // With L=101 it is 51.
                int lout = (l + 2 * pad - k) / 2 + 1;
                float[] output = new float[(long)outC * lout];
                Parallel.For(0, outC, o =>
                {
                    int wBase = o * inC * k;
                    for (int p = 0; p < lout; p++)
                    {
                        float acc = bias != null ? bias[o] : 0.0f;
                        // Input positions outside 0…l−1 are skipped, which equals zero padding.
                        int start = p * 2 - pad;
                        for (int c = 0; c < inC; c++)
                        {
                            int wChan = wBase + c * k, inBase = c * l;
                            for (int r = 0; r < k; r++)
                            {
                                int idx = start + r;
                                if (idx >= 0 && idx < l) acc += w[wChan + r] * input[inBase + idx];
                            }
                        }
                        output[o * lout + p] = acc;
                    }
                });
                return new Feat(output, outC, lout);
            }

            public static float[] GroupNorm(float[] x, int c, int l, int groups, float[] gamma, float[] beta, double eps)
            {
                // Channels are split into consecutive groups of c/groups. Each group computes its
                // own mean and its biased variance (divided by the element count) in double, in
                // two passes. It then applies per-channel gamma and beta, and groups write
                // disjoint channels in parallel.
                int perGroup = c / groups;
                float[] outp = new float[(long)c * l];
                Parallel.For(0, groups, g =>
                {
                    int chStart = g * perGroup;
                    long groupNumel = (long)perGroup * l;
                    double sum = 0.0;
                    for (int ch = chStart; ch < chStart + perGroup; ch++)
                    {
                        int baseIdx = ch * l;
                        for (int i = 0; i < l; i++)
                        {
                            sum += x[baseIdx + i];
                        }
                    }
                    double mean = sum / groupNumel;
                    double sq = 0.0;
                    for (int ch = chStart; ch < chStart + perGroup; ch++)
                    {
                        int baseIdx = ch * l;
                        for (int i = 0; i < l; i++)
                        {
                            double d = x[baseIdx + i] - mean;
                            sq += d * d;
                        }
                    }
                    double invStd = 1.0 / Math.Sqrt(sq / groupNumel + eps);
                    for (int ch = chStart; ch < chStart + perGroup; ch++)
                    {
                        double gg = gamma[ch], bb = beta[ch];
                        int baseIdx = ch * l;
                        for (int i = 0; i < l; i++)
                        {
                            outp[baseIdx + i] = (float)((x[baseIdx + i] - mean) * invStd * gg + bb);
                        }
                    }
                });
                return outp;
            }

            public static float[] Linear(float[] x, float[] w, float[] b, int outDim, int inDim)
            {
                float[] y = new float[outDim];
                Parallel.For(0, outDim, o =>
                {
                    // Accumulates in double, starting from the bias, so b must have outDim
                    // entries.
                    double acc = b[o];
                    int wBase = o * inDim;
                    for (int i = 0; i < inDim; i++)
                    {
                        acc += w[wBase + i] * x[i];
                    }
                    y[o] = (float)acc;
                });
                return y;
            }

            public static void SiluInPlace(float[] x)
            {
                for (int i = 0; i < x.Length; i++)
                {
                    float v = x[i];
                    // Computes SiLU as v·sigmoid(v), written as v/(1+e^−v).
                    x[i] = v / (1.0f + MathF.Exp(-v));
                }
            }

            public static void FilmInPlace(float[] h, int c, int l, float[] film)
            {
                for (int ch = 0; ch < c; ch++)
                {
                    // Scale is offset by 1, so a zero FiLM output leaves h unchanged. With c=2 and
                    // film=[0.5, 0, 1, −1], channel 0 becomes h·1.5+1 and channel 1 becomes h−1.
                    float scale = film[ch] + 1.0f, shift = film[c + ch];
                    int baseIdx = ch * l;
                    for (int i = 0; i < l; i++)
                    {
                        h[baseIdx + i] = h[baseIdx + i] * scale + shift;
                    }
                }
            }

            public static void AddInPlace(float[] a, float[] b)
            {
                for (int i = 0; i < a.Length; i++) a[i] += b[i];
            }

            public static float[] UpsampleNearest(float[] x, int c, int l)
            {
                float[] outp = new float[(long)c * 2 * l];
                for (int ch = 0; ch < c; ch++)
                {
                    // Each sample is written twice, so [a, b] becomes [a, a, b, b].
                    int inB = ch * l, outB = ch * 2 * l;
                    for (int i = 0; i < l; i++)
                    {
                        float v = x[inB + i];
                        outp[outB + 2 * i] = v;
                        outp[outB + 2 * i + 1] = v;
                    }
                }
                return outp;
            }

            private static void Axpy(Span<float> acc, ReadOnlySpan<float> x, float a)
            {
                // As in Dncnn1dNetwork: the cast takes only whole SIMD vectors, and the scalar
                // loop adds the remaining tail elements.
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
        }
    }
}
