namespace Pelrenia.Telchar
{
    /// <summary>
    /// Represents a different block in a sind file
    /// </summary>
    internal enum TelcharBlock
    {
        /// <summary>
        /// Any other block
        /// </summary>
        Other,
        /// <summary>
        /// Experimental Block
        /// </summary>
        Experimental, 
        /// <summary>
        /// Phase Block
        /// </summary>
        Phase,
        /// <summary>
        /// Unit cell block
        /// </summary>
        Cell, 
        /// <summary>
        /// Simulation  block
        /// </summary>
        Simulation,
        /// <summary>
        /// Site block
        /// </summary>
        Site
    }
}
