namespace Pelrenia.CIF;

/// <summary>
/// A re-derivation target: a numbered setting, the primitive setting, or a free
/// basis transformation with origin shift.
/// </summary>
public sealed record SettingTarget
{
    /// <summary>A setting number.</summary>
    public int? TargetIndex { get; init; }

/// <summary>True for the primitive (P) setting.</summary>
    public bool Primitive { get; init; }

/// <summary>A free basis transformation.</summary>
    public double[,]? P { get; init; }

/// <summary>Origin shift for a free transformation.</summary>
    public double[]? Origin { get; init; }

/// <summary>Targets a numbered setting.</summary>
    public static SettingTarget ToSetting(int index) => new() { TargetIndex = index };

/// <summary>Targets the primitive setting.</summary>
    public static SettingTarget ToPrimitive() => new() { Primitive = true };

/// <summary>Targets a free basis transformation.</summary>
    public static SettingTarget Free(double[,] p, double[] origin) => new() { P = p, Origin = origin };
}
