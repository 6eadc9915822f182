namespace Pelrenia.Results;

/// <summary>Puts the measurement temperatures stored with a work on the experimentals of a results pass.</summary>
public interface IMeasurementTemperatureApplier
{
    /// <param name="temperatures">Kelvin by experimental label.</param>
    void Apply(ResultsMain results, IReadOnlyDictionary<string, double> temperatures);
}

/// <summary>
/// A temperature declared in the model wins; otherwise the stored value for the experimental's
/// label is set (source User), and an experimental with no stored value keeps none. The thermal analysis of
/// each of its phases that has bonds is made again at that temperature (without one where it has none).
/// </summary>
public sealed class MeasurementTemperatureApplier : IMeasurementTemperatureApplier
{
    public void Apply(ResultsMain results, IReadOnlyDictionary<string, double> temperatures)
    {
        foreach (ResultsExperimental experimental in results?.Experimentals ?? [])
        {
            if (experimental is null || experimental.MeasurementTemperatureSource == MeasurementTemperatureSource.Pelrenia)
                continue;
            if (temperatures is not null && temperatures.TryGetValue(experimental.Label ?? string.Empty, out double kelvin)
                && double.IsFinite(kelvin) && kelvin > 0)
            {
                experimental.MeasurementTemperatureK = kelvin;
                experimental.MeasurementTemperatureEsd = double.NaN;
                experimental.MeasurementTemperatureSource = MeasurementTemperatureSource.User;
            }
            else
            {
                experimental.MeasurementTemperatureK = null;
                experimental.MeasurementTemperatureEsd = double.NaN;
                experimental.MeasurementTemperatureSource = MeasurementTemperatureSource.None;
            }
            foreach (ResultsPhase phase in experimental.Phases ?? [])
                if (phase?.Cell?.ThermalInput is { Bonds.Count: > 0 } input)
                    phase.Cell.Thermal = new ThermalBondAnalyzer().Analyze(input, new ThermalAnalysisOptions(experimental.MeasurementTemperatureK ?? double.NaN,
                        MeasurementTemperatureSourceText.ToText(experimental.MeasurementTemperatureSource)));
        }
    }
}
