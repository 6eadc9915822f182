namespace Pelrenia.Runs
{
    /// <summary>
    /// The kinds of lines of the run history.
    /// </summary>
    internal static class RunHistoryLineKinds
    {
        /// <summary>
        /// These strings tag stored history lines, so changing one breaks reading lines already
        /// written.
        /// </summary>
        public const string Run = "run";

        public const string Summary = "summary";

        public const string Pin = "pin";

        public const string Attempt = "attempt";

        public const string Comparison = "comparison";

        public const string Branch = "branch";
    }
}
