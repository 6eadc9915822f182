namespace Pelrenia.Results;

/// <summary>Where the measurement temperature of an experimental comes from.</summary>
public enum MeasurementTemperatureSource
{
    /// <summary>No temperature is known.</summary>
    None,
    /// <summary>Declared in the model (the Temperature of the Experimental).</summary>
    Pelrenia,
    /// <summary>Entered by the user and stored with the work.</summary>
    User
}
