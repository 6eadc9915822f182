namespace Brivirel.ViewModels.Pelrenia;

/// <summary>
///   Where the caret is, as a student reads it in the title row: one-based line and column.
/// </summary>
public readonly record struct LineColumn( int Line, int Column );
