/*
 * Names three kinds of region, each pinned to an explicit value from zero to two.
 */
namespace Pelrenia.Analysis;

public enum GainRegionKind
{
    Core = 0,
    Between = 1,
    Rest = 2,
}
