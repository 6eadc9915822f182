/*
 * Declares one check that turns a PlausibilityInput into a read-only list of findings.
 */
namespace Pelrenia.Analysis;

public interface IPlausibilityChecker
{
    IReadOnlyList<PlausibilityFinding> Check(PlausibilityInput input);
}
