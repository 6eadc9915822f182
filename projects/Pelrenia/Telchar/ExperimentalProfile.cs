namespace Pelrenia.Telchar;

/// <summary>A profile keyword of a given kind, and the line it was found on.</summary>
internal readonly record struct ExperimentalProfile(ExperimentalProfileKind Kind, int LineIndex, string Keyword)
{
}
