namespace Pelrenia.Runs
{
    /// <summary>
    /// The stage of a run at which an internal exception was raised.
    /// </summary>
    public enum WorkRunExceptionStage
    {
        /// <summary>No internal exception was raised.</summary>
        None,

        /// <summary>The exception was raised during the calculation.</summary>
        Calculation,

        /// <summary>
        /// The exception was raised after the calculation.
        /// </summary>
        AfterCalculation,

        /// <summary>
        /// The exception was raised while building the results.
        /// </summary>
        Results,
    }
}
