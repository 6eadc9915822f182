using BaseLibrary.Numbers;

namespace Pelrenia.Results;

/// <summary>The results of one experimental (a measured pattern) and of the phases refined against it.</summary>
public class ResultsExperimental : ResultsData
{
    /// <summary>The row of the experimental in the fit chart's arrays (its first entry), or null when it has none.</summary>
    public int[] index { get; set; }
    public List<ResultsPhase> Phases { get; set; } = [];
    public List<ResultsObjectsGeneral> Radiations { get; set; } = [];
    public List<ResultsObjectsGeneral> Profiles { get; set; } = [];
    public List<ResultsObjectsGeneral> ASFUser { get; set; } = [];

    public NumberESD CrystallineArea { get; set; }
    public NumberESD BackgroundArea { get; set; }
    public NumberESD NonCrystallineAmount { get; set; }
    public NumberESD TheoreticalDensity { get; set; }
    public NumberESD TheoreticalMassAttenuation { get; set; }
    public string InternalStandardNote { get; set; }

    /// <summary>Durbin-Watson statistic of the weighted residuals (NaN when not computed).</summary>
    public double DurbinWatson { get; set; } = double.NaN;
    /// <summary>Lag-1 serial correlation of the residuals.</summary>
    public double SerialRho { get; set; } = double.NaN;
    /// <summary>The factor the esd are multiplied by for serial correlation.</summary>
    public double SerialFactor { get; set; } = double.NaN;
    public int SerialPoints { get; set; }

    public double? MeasurementTemperatureK { get; set; }
    public double MeasurementTemperatureEsd { get; set; } = double.NaN;
    public MeasurementTemperatureSource MeasurementTemperatureSource { get; set; }

    /// <summary>Systematic error of the mean U, in Å².</summary>
    public double? USystematic { get; set; }
    public double USystematicEsd { get; set; } = double.NaN;
}
