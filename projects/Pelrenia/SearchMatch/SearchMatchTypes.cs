namespace Pelrenia.SearchMatch;

/// <summary>
/// One atom site as the COD export ships it: the atomic number, the three fractional
/// coordinates and the site occupation.
/// </summary>
public readonly record struct CodAtom(byte AtomicNumber, float X, float Y, float Z, float Occupation);

/// <summary>
/// One diffraction peak of a COD entry: the d-spacing and its intensity.
/// </summary>
public readonly record struct CodPeak(float D, float Intensity);
