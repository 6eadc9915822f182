/*
 * Compares a simple and a complex model summary; alpha defaults to 0.05 and observations to
 * Points.
 */
namespace Pelrenia.Analysis;

public interface IModelComparer
{
    ModelComparison Compare(
        ModelSummary simple,
        ModelSummary complex,
        double alpha = 0.05,
        ObservationCount observations = ObservationCount.Points);
}
