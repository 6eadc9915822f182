namespace Pelrenia.Runs
{
    /// <summary>
    /// Decides what to do with a run's results.
    /// </summary>
    public interface IWorkRunPersistence
    {
        /// <summary>
        /// Returns both decisions with their reasons; a null reason means the matching item is
        /// recorded.
        /// </summary>
        WorkRunPersistenceDecision Decide(WorkRunFacts facts);
    }
}
