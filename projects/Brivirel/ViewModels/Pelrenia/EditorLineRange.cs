namespace Brivirel.ViewModels.Pelrenia;

/// <summary>
///   1-based, inclusive line extents for one marked run.
/// </summary>
public sealed record EditorLineRange( int First, int Last );
