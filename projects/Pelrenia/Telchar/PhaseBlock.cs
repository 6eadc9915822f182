namespace Pelrenia.Telchar;

/// <summary>
/// A labelled phase block of the fitinscription: its line index, label and indentation.
/// </summary>
internal readonly record struct PhaseBlock(int LineIndex, string Label, int Indent);
