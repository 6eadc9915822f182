/*
 * Three observation-count choices with explicit values; Points, value zero, is the default that
 * IModelComparer uses.
 */
namespace Pelrenia.Analysis;

public enum ObservationCount
{
    Points = 0,
    Effective = 1,
    Reflections = 2,
}
