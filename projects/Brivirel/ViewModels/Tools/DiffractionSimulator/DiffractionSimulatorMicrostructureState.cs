/*
 * Holds optional microstructure settings as one value record, each switched by a nullable Use flag
 * paired with nullable parameters, so an unset value is distinct from false or zero.
 */
namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>Pure settings for the microstructure model. Every field is optional.</summary>
public sealed record DiffractionSimulatorMicrostructureState
{
    public bool? UseCrystalliteSize { get; init; }
    public double? CrystalliteSize { get; init; }
    public double? SizeEta { get; init; }
    public bool? UseMicrostrain { get; init; }
    public double? Microstrain { get; init; }
    public double? StrainEta { get; init; }
    public bool? UsePreferredOrientation { get; init; }
    public int[]? OrientationUvw { get; init; }
    public double? OrientationRatio { get; init; }
    public bool? UseFaults { get; init; }
    public double? FaultAlpha { get; init; }
    public double? FaultBeta { get; init; }
}
