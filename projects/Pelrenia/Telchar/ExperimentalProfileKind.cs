namespace Pelrenia.Telchar
{
    /// <summary>
    /// The kind of experimental profile
    /// </summary>
    internal enum ExperimentalProfileKind
    {
        /// <summary>
        /// As the first member, None is the default value of this enum.
        /// </summary>
        None,
        Splittable,
        Voigt
    }
}
