namespace Pelrenia.Runs
{
    /// <summary>
    /// How a parameter changed between two inscriptions.
    /// </summary>
    public enum InscriptionChangeKind
    {
        /// <summary>A non-referenced parameter becomes referenced.</summary>
        Added,

        /// <summary>A referenced parameter becomes non-referenced.</summary>
        Removed,

        /// <summary>A referenced parameter points to another referenced parameter.</summary>
        Replaced,

        /// <summary>A parameter becomes free.</summary>
        Freed,

        /// <summary>A parameter becomes fixed.</summary>
        Fixed,
    }
}
