namespace Pelrenia.Telchar;

/// <summary>A perturbable number in the file body: its inclusive character range and the '!'/'@' marker that
/// introduced it. Explicit value limits are indexed by the same raw character offset.</summary>
internal readonly record struct NumberToken(int Offset, int End, char Marker);
