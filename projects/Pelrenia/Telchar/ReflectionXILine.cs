namespace Pelrenia.Telchar;

/// <summary>
/// One row of a <c>Reflection_XI_(degrees)</c> block, located as the line's span within the
/// compute file and carrying every value the driver reads from the finished calculation — in
/// the body's own convention, with the ESD slot it serves.
/// </summary>
internal readonly record struct ReflectionXILine(
    int LineStart,
    int NextLineStart,
    int LineIndex,
    double TwoTheta,
    double Intensity,
    double? IntensityEsd,
    bool IntensityRefined);
