namespace Pelrenia.Runs
{
    /// <summary>
    /// The origins a run record may carry.
    /// </summary>
    public static class RunHistoryOrigins
    {
        /// <summary>A run started from the interface.</summary>
        public const string Gui = "gui";

        /// <summary>A run started by an agent.</summary>
        public const string Agent = "agent";

        /// <summary>
        /// An inscription brought from outside.
        /// </summary>
        public const string External = "external";
    }
}
