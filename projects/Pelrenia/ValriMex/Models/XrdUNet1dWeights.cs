/*
 * Holds a 1-D UNet's configuration and its named float tensors, and writes or reads them as one
 * binary stream. Save writes a magic number, the format version, the configuration fields in a
 * fixed order, and then a tensor count followed by each tensor's name, shape and raw float bytes.
 * Load reads back in exactly that order, so any new field must sit at the same position in both
 * methods. Load accepts formats 1 and 2 and rejects files whose scales are not positive. W and
 * ShapeOf throw when the name is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriMex.Models;

/// <summary>
/// Pesos de um UNet 1-D serializados em formato próprio <c>.xrdnet</c>: cabeçalho com a
/// configuração + tabela de tensores nomeados (forma + float32). Auto-contido, sem dependência
/// de formatos externos.
/// </summary>
public sealed class XrdUNet1dWeights
{
    public bool Has(string name) => Tensors.ContainsKey(name);

    /// <summary>
    /// Returns the stored array itself rather than a copy, so caller writes change the held
    /// weights.
    /// </summary>
    public float[] W(string name)
    {
        if (!Tensors.TryGetValue(name, out var t))
            throw new KeyNotFoundException($"Tensor ausente nos pesos: '{name}'.");
        return t.Data;
    }

    public long[] ShapeOf(string name)
    {
        if (!Tensors.TryGetValue(name, out var t))
            throw new KeyNotFoundException($"Tensor ausente nos pesos: '{name}'.");
        return t.Shape;
    }

    public void Save(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        // Resolving the full path first means a bare file name yields the current directory rather
        // than an empty one; a null result (a root path) skips directory creation.
        string? dir = Path.GetDirectoryName(Path.GetFullPath(path));
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

        using var fs = File.Create(path);
        using var w = new BinaryWriter(fs);
        w.Write(Magic);
        w.Write(Format);
        w.Write(InChannels); w.Write(BaseChannels);
        WriteIntArray(w, Mults);
        w.Write(NRes);
        WriteIntArray(w, AttnLevels);
        w.Write(CondDim); w.Write(NInstruments); w.Write(NRadiations); w.Write(NAmorphous);
        w.Write(T); w.Write(Parameterization); w.Write(Length);
        w.Write(XMin); w.Write(XMax); w.Write(YSimScale); w.Write(R0Scale);
        // Null strings are written as empty, so a loaded file never has a null CreatedUtc.
        w.Write(CreatedUtc ?? "");
        w.Write(Provenance ?? "");

        w.Write(Tensors.Count);
        foreach (var (name, t) in Tensors)
        {
            w.Write(name);
            w.Write(t.Shape.Length);
            foreach (long d in t.Shape) w.Write(d);
            // The element count is stored separately from the shape, and Load sizes the data from
            // this count, not from the product of the dimensions.
            w.Write(t.Data.Length);
            // For example, a 64×3×3 kernel has 576 floats and becomes 2,304 bytes.
            var bytes = new byte[t.Data.Length * sizeof(float)];
            Buffer.BlockCopy(t.Data, 0, bytes, 0, bytes.Length);
            w.Write(bytes);
        }
    }

    public static XrdUNet1dWeights Load(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        using var fs = File.OpenRead(path);
        using var r = new BinaryReader(fs);
        if (r.ReadUInt32() != Magic) throw new InvalidDataException($"'{path}' não é um arquivo .xrdnet válido.");
        int fmt = r.ReadInt32();
        // Only versions 1 through Format load; for example, 0 or 3 throws.
        if (fmt is < 1 or > Format) throw new InvalidDataException($"Formato .xrdnet {fmt} não suportado (esperado <= {Format}).");

        var m = new XrdUNet1dWeights
        {
            InChannels = r.ReadInt32(), BaseChannels = r.ReadInt32(), Mults = ReadIntArray(r),
            NRes = r.ReadInt32(), AttnLevels = ReadIntArray(r),
            CondDim = r.ReadInt32(), NInstruments = r.ReadInt32(), NRadiations = r.ReadInt32(), NAmorphous = r.ReadInt32(),
            T = r.ReadInt32(), Parameterization = r.ReadInt32(), Length = r.ReadInt32(),
            XMin = r.ReadDouble(), XMax = r.ReadDouble(), YSimScale = r.ReadDouble(), R0Scale = r.ReadDouble(),
            CreatedUtc = r.ReadString(),
        };
        // Format 1 headers end after CreatedUtc, so for those files Provenance stays null.
        if (fmt >= 2) m.Provenance = r.ReadString();
        // The checks are negated comparisons so that NaN scales also fail, along with zero and
        // negative ones.
        if (!(m.YSimScale > 0) || !(m.R0Scale > 0))
            throw new InvalidDataException(
                $"'{path}': escalas inválidas (YSimScale={m.YSimScale}, R0Scale={m.R0Scale}). Re-exporte o modelo.");

        int count = r.ReadInt32();
        // Indexer assignment means a duplicate name in the file keeps only its last tensor.
        m.Tensors = new Dictionary<string, NamedTensor>(count);
        for (int i = 0; i < count; i++)
        {
            string name = r.ReadString();
            int rank = r.ReadInt32();
            var shape = new long[rank];
            for (int k = 0; k < rank; k++) shape[k] = r.ReadInt64();
            int n = r.ReadInt32();
            var bytes = r.ReadBytes(n * sizeof(float));
            var data = new float[n];
            Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
            m.Tensors[name] = new NamedTensor { Shape = shape, Data = data };
        }
        return m;
    }

    /// <summary>
    /// Writes an int length prefix, then the elements; ReadIntArray expects this layout.
    /// </summary>
    private static void WriteIntArray(BinaryWriter w, int[] a)
    {
        w.Write(a.Length);
        foreach (int x in a) w.Write(x);
    }

    private static int[] ReadIntArray(BinaryReader r)
    {
        int n = r.ReadInt32();
        var a = new int[n];
        for (int i = 0; i < n; i++) a[i] = r.ReadInt32();
        return a;
    }

    /// <summary>
    /// Checked against the first uint of a file; Format is both the version Save writes and the
    /// highest one Load accepts.
    /// </summary>
    private const uint Magic = 0x4E445258;
    private const int Format = 2;

    // Configuração.
    public int InChannels { get; set; } = 3;
    public int BaseChannels { get; set; } = 64;
    public int[] Mults { get; set; } = [1, 2, 4, 8];
    public int NRes { get; set; } = 2;
    public int[] AttnLevels { get; set; } = [2, 3];
    public int CondDim { get; set; } = 256;
    public int NInstruments { get; set; } = 8;
    public int NRadiations { get; set; } = 4;
    public int NAmorphous { get; set; } = 2;
    public int T { get; set; } = 1000;
    public int Parameterization { get; set; } = 1;
    public int Length { get; set; } = 4096;

    // Normalização congelada no treino.
    public double XMin { get; set; } = 10.0;
    public double XMax { get; set; } = 80.0;
    public double YSimScale { get; set; } = 1.0;
    public double R0Scale { get; set; } = 1.0;

    public string? CreatedUtc { get; set; }

    /// <summary>Proveniência do snapshot (gravada desde o formato 2).</summary>
    public string? Provenance { get; set; }

    /// <summary>
    /// Defaults to empty, so Save on a fresh instance writes a tensor count of zero.
    /// </summary>
    public Dictionary<string, NamedTensor> Tensors { get; set; } = [];
}
