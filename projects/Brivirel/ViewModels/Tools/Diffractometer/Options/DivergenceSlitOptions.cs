using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Divergence slit parameters: on/off, the exclusive fixed-vs-automatic choice with only the active
/// kind's own parameters (the Pelrenia branch pattern), and the slit's distance from the
/// diffraction axis. Automatic is Pelrenia-exact: one slit driven to
/// hold the illuminated length on the ω-tracked sample (ADR-009).
/// </summary>
public sealed record DivergenceSlitOptions
{
    // Library defaults as a knowledgebase — Pelrenia holds the records.
    private static readonly global::Pelrenia.Diffractometer.FixedDivergenceSlit Fixed = new();
    /// <summary>
    /// One shared default instance per kind supplies initial values, so every new record starts
    /// from the library's numbers.
    /// </summary>
    private static readonly global::Pelrenia.Diffractometer.AutomaticDivergenceSlit Automatic = new();

    /// <summary>
    /// Switching Kind keeps the other kind's values in the record; only the active kind's members
    /// are read.
    /// </summary>
    public bool IsOn { get; init; }

    /// <summary>R9 exclusive choice: <see cref="Pelrenia.Diffractometer.DivergenceSlitKind.Fixed"/> or
    /// <see cref="Pelrenia.Diffractometer.DivergenceSlitKind.Automatic"/> — the active kind's members only
    /// are read at build; the inactive kind's hidden values are inert.</summary>
    public DivergenceSlitKind Kind { get; init; } = DivergenceSlitKind.Fixed;
    /// <summary>Apertura angular simétrica total do divergence slit fixo (fixed; inactive when Automatic is picked).</summary>
    public double ApertureDeg { get; init; } = Fixed.ApertureDeg;
    /// <summary>Comprimento de raio incidente sempre iluminado (automatic; inactive when Fixed is picked).</summary>
    public double IlluminatedLengthMm { get; init; } = Automatic.IlluminatedLengthMm;
    /// <summary>Cap de segurança automatic aplicado antes da leitura (automatic; inactive when Fixed is picked).</summary>
    public double MaxApertureDeg { get; init; } = Automatic.MaxApertureDeg;
    /// <summary>Fixed aperture the slit holds whenever the programmed 2θ is at or below the reference angle
    /// (automatic; inactive when Fixed is picked).</summary>
    public double ReferenceFixedApertureDeg { get; init; } = Automatic.ReferenceFixedApertureDeg;
    /// <summary>Distância do divergence slit ao eixo de difração.</summary>
    public double DistanceToAxisMm { get; init; } = Fixed.DistanceToAxisMm;
}
