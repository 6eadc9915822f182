using System.Collections.Generic;

namespace Pelrenia.Runs
{
    /// <summary>
    /// A source of the legacy per-run records of a work, as <see cref="RunHistoryLegacyItem"/>s.
    /// </summary>
    public interface IRunHistoryLegacySource
    {
        /// <summary>The source's name.</summary>
        string Name { get; }

        /// <summary>Every recorded run of <paramref name="work"/>.</summary>
        IReadOnlyList<RunHistoryLegacyItem> Read(string work);
    }
}
