/*
 * Carries a section's number and title with its Level and ApproxTokens, but not its text.
 */
namespace Pelrenia.Agent.Knowledge;

public sealed record ManualSectionHeading(string Number, string Title, int Level, int ApproxTokens);
