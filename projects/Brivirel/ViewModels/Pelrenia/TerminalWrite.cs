/*
 * Describes one terminal instruction as a kind, append or reset, plus its text, with a factory
 * method for each kind.
 */
namespace Brivirel.ViewModels.Pelrenia;

public enum TerminalWriteKind
{
  Append,
  Reset
}

public readonly record struct TerminalWrite(TerminalWriteKind Kind, string Text)
{
  public static TerminalWrite Append(string text) => new(TerminalWriteKind.Append, text);

  public static TerminalWrite Reset(string text) => new(TerminalWriteKind.Reset, text);
}
