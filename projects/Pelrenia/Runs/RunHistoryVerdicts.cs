namespace Pelrenia.Runs
{
    /// <summary>
    /// The verdicts of an attempt on the run history.
    /// </summary>
    public static class RunHistoryVerdicts
    {
        /// <summary>The attempt's result was accepted.</summary>
        public const string Accepted = "accepted";

        /// <summary>The attempt's result was rejected.</summary>
        public const string Rejected = "rejected";

        /// <summary>
        /// The attempt's result was inconclusive.
        /// </summary>
        public const string Inconclusive = "inconclusive";
    }
}
