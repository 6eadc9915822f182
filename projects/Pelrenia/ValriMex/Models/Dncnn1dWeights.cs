using System;
using System.Collections.Generic;
using System.IO;

namespace ValriMex.Models
{
    /// <summary>
    /// Conv1d com bias opcional, pesos em [out][in][kernel].
    /// </summary>
    public sealed class ConvLayerWeights
    {
        /// <summary>
        /// These dimensions describe how Weight is read; Validate checks only that Weight's length
        /// equals their product.
        /// </summary>
        public int InChannels { set; get; }
        public int OutChannels { set; get; }
        public int Kernel { set; get; }

        /// <summary>Bias 1D, null se não tiver.</summary>
        public float[] Bias { set; get; }

        public float[] Weight { set; get; } = Array.Empty<float>();
    }

    /// <summary>
    /// BatchNorm1d em eval mode: running mean/var fixos
    ///   y = (x - mean)/sqrt(var+eps)*gamma+beta
    /// </summary>
    public sealed class BatchNormWeights
    {
        public int Channels { set; get; }
        public float[] Gamma { set; get; } = Array.Empty<float>();
        public float[] Beta { set; get; } = Array.Empty<float>();
        public float[] Mean { set; get; } = Array.Empty<float>();
        public float[] Var { set; get; } = Array.Empty<float>();
    }

    /// <summary>
    /// Pesos do DnCNN 1D.
    /// Parâmetros
    /// (modelo tem kernel/depth):  Exemplos: kernel=3, depth=20 ou 30
    /// </summary>
    public sealed class Dncnn1dWeights
    {
        /// <summary>
        /// Depth counts every conv layer, including the first and last; Validate requires at least
        /// 3.
        /// </summary>
        public int Depth { set; get; }
        public int Kernel { set; get; } = 3;
        public int Width { set; get; }
        /// <summary>
        /// Residual applies only when SoftplusOutput is false.
        /// </summary>
        public bool Residual { set; get; } = true;
        /// <summary>
        /// When set, BatchNorms must hold exactly Depth-2 entries or Validate throws.
        /// </summary>
        public bool UseBatchNorm { set; get; } = true;
        public double Eps { set; get; } = 1e-5;
        public bool SoftplusOutput { set; get; } = false;
        /// <summary>
        /// Alpha is not read by the inference code.
        /// </summary>
        public double Alpha { set; get; } = 0.15;

        /// <summary>depth convoluções, na ordem do modelo.</summary>
        public List<ConvLayerWeights> Convs { set; get; } = new List<ConvLayerWeights>();

        /// <summary>depth-2 BatchNorms, uma por convolução intermediária (nenhuma na primeira nem na última).</summary>
        public List<BatchNormWeights> BatchNorms { set; get; } = new List<BatchNormWeights>();
        public string CreatedUtc { set; get; } // timestamp de quando os pesos foram exportados
        public string NoiseModel { set; get; } // descrição do modelo de ruído
        public string Notes { set; get; } // observações livres

        /// <summary>
        /// Validate checks counts and weight lengths only. It does not check that adjacent layers'
        /// channel counts agree, that the first InChannels is 1, or that the last OutChannels is 1.
        /// </summary>
        public void Validate()
        {
            if (Depth < 3)
            {
                throw new InvalidDataException($"Depth inválido ({Depth}); deve ser >= 3.");
            }
            if (Width < 1)
            {
                throw new InvalidDataException($"Width inválido ({Width}).");
            }
            if (Convs.Count != Depth)
            {
                throw new InvalidDataException($"Esperado {Depth} convoluções, encontrado {Convs.Count}.");
            }
            int expectedBn = UseBatchNorm ? Depth - 2 : 0;
            if (BatchNorms.Count != expectedBn)
            {
                throw new InvalidDataException($"Esperado {expectedBn} BatchNorms (UseBatchNorm={UseBatchNorm}), encontrado {BatchNorms.Count}.");
            }
            for (int c = 0; c < Convs.Count; c++)
            {
                ConvLayerWeights conv = Convs[c];
                // The product is computed in long so large layers cannot overflow int before the
                // comparison.
                long expectedWeights = (long)conv.OutChannels * conv.InChannels * conv.Kernel;
                if (conv.Weight.Length != expectedWeights)
                {
                    throw new InvalidDataException($"Conv[{c}] com {conv.Weight.Length} pesos; esperado {expectedWeights} ({conv.OutChannels}x{conv.InChannels}x{conv.Kernel}).");
                }
            }
        }
    }


}
