namespace Brivirel.Models.Basic;

/// <summary>
/// One phase to insert: its name and its text.
/// </summary>
public sealed record PhaseFragment(string Name, string Text);
