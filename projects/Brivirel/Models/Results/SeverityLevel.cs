namespace Brivirel.Models.Results
{
    /// <summary>How grave a notice is.</summary>
    public enum SeverityLevel
    {
        /// <summary>
        /// None is the default value, so an unset severity reads as no notice.
        /// </summary>
        None,
        Error,
        Caution,
        Success,
        Info
    }
}
