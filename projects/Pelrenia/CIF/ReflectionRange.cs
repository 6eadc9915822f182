namespace Pelrenia.CIF;

/// <summary>
/// The bound on which reflections a listing or a visualisation includes.
/// Either the smallest interplanar spacing or the largest diffraction angle.
/// <para>
/// The two are the same bound expressed differently, converted through
/// Bragg's law.
/// </para>
/// </summary>
public sealed record ReflectionRange() {
    /// <summary>
    /// The smallest interplanar spacing which shall be included, in
    /// Ångström. The larger the number, the more reflections are excluded.
    /// </summary>
    public double? DMin { get; init; }

    /// <summary>
    /// The largest diffraction angle which shall be included, in degrees.
    /// Ignored if <see cref="DMin"/> is given.
    /// </summary>
    public double? TwoThetaMax { get; init; }

    /// <summary>
    /// The wavelength, in Ångström, converting the one bound into the other;
    /// the default is Cu K<i>α</i>₁.
    /// </summary>
    public double Lambda { get; init; } = 1.5405929;

    /// <summary>
    /// <see cref="DMin"/>, or <see cref="TwoThetaMax"/> converted into one
    /// through Bragg's law; <see cref="double.NaN"/> if neither usable bound was given.
    /// </summary>
    public double EffectiveDMin => DMin
        ?? (TwoThetaMax is > 0 and < 180
            ? Lambda / (2.0 * System.Math.Sin(TwoThetaMax.Value * System.Math.PI / 360.0))
            : double.NaN);
}
