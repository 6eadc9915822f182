/*
 * Parameters for one background-subtraction run: the method plus its tuning values. Each has a
 * default, so an unset request still carries usable numbers.
 */
namespace Brivirel.Models.DiffractogramProcessing;

public sealed class BackgroundRequest
{
    /// <summary>
    /// Rounded to six decimals, DiffractogramProcessingSettings.Lambda1's default gives this
    /// default.
    /// </summary>
    public double       Wavelength         { get; set; } = 1.540593;
    public BackgroundMethod Method         { get; set; }
    public bool         UseLorchWindow     { get; set; }
    public double       ArplsLambda        { get; set; } = 1.0e5;
    public int          SnipMaxHalfWindow  { get; set; } = 40;
    public int          PolynomialDegree   { get; set; } = 5;
    public double       RCut               { get; set; } = 1.0;
    public int          RPoints            { get; set; } = 200;
}
