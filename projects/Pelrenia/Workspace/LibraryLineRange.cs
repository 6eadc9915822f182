namespace Pelrenia.Workspace;

/// <summary>The first and last line of a file that one interaction wrote.</summary>
public sealed record LibraryLineRange(int First, int Last);
