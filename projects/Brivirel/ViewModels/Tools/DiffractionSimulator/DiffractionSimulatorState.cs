/*
 * Holds the saved settings of the diffraction simulator window as an immutable record. All of its
 * properties are nullable and can be set only at initialization, so a property left null records
 * that no value was stored.
 */
using static Pelrenia.Basic.RadiationList;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator
{
    /// <summary>Persisted state of the Tools/Diffractometer/Diffraction Simulator window.</summary>
    public sealed record DiffractionSimulatorState
    {
        /// <summary>The current version of the settings.</summary>
        public const int CurrentVersion = 2;

        /// <summary>
        /// Nullable, so a state saved without a version can be told apart from one carrying
        /// CurrentVersion.
        /// </summary>
        public int? Version { get; init; }

        public DiffractionSimulatorModelState? StartModel { get; init; }

        /// <summary>
        /// Has the same type as StartModel, so the record can hold two separate model states side
        /// by side.
        /// </summary>
        public DiffractionSimulatorModelState? Model { get; init; }

        public string? SourceName { get; init; }

        public AnodeTube? Anode { get; init; }

        public double? Lambda1 { get; init; }

        public bool? KAlpha2 { get; init; }

        public double? TwoThetaMin { get; init; }

        public double? TwoThetaMax { get; init; }

        public bool? ShowDifference { get; init; }

        public DiffractionSimulatorMicrostructureState? Microstructure { get; init; }

        public bool? UseCountingNoise { get; init; }

        public double? MaximumCounts { get; init; }

        public int? NoiseSeed { get; init; }

        public double? ReferenceTemperature { get; init; }

        public double? Temperature { get; init; }

        public double? Expansion { get; init; }

        /// <summary>The Debye temperature, in kelvin.</summary>
        public double? DebyeTemperature { get; init; }
    }
}
