using BaseLibrary.Numbers;

namespace Pelrenia.Results;

/// <summary>A value of the thermal analysis with its esd; Value is NaN when it could not be made.</summary>
public class ThermalQuantity
{
    public ThermalQuantity(double value, double esd)
    {
        Value = value;
        NumberESD = new NumberESD(value, esd);
    }

    public double Value { get; }
    public NumberESD NumberESD { get; }
}
