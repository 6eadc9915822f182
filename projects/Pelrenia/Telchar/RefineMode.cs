namespace Pelrenia.Telchar
{
    /// <summary>
    /// Mode in which Telchar refines parameters
    /// </summary>
    internal enum RefineMode
    {
        /// <summary>
        /// Blocked (fixed at best fit)
        /// </summary>
        Blocked,
        /// <summary>
        /// Free to refine (or optimize)
        /// </summary>
        Free
    }
}
