/*
 * Declares an empty abstract detector record with one sealed point-detector subtype.
 */
namespace Pelrenia.Diffractometer;

public abstract record DetectorBase
{
}

public sealed record PointDetector : DetectorBase;
