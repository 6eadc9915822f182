/*
 * Holds one manual section as three strings: its number, title and text.
 */
namespace Pelrenia.Agent.Knowledge;

public sealed record ManualSection(string Number, string Title, string Text);
