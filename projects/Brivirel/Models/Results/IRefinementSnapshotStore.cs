using System.Collections.Generic;

namespace Brivirel.Models.Results
{
    /// <summary>
    /// Storage of refinement model snapshots per work folder.
    /// </summary>
    public interface IRefinementSnapshotStore
    {
        /// <summary>Why the last operation failed ("" when it succeeded).</summary>
        string LastError { get; }

        /// <summary>The folder where the snapshots of a work folder are kept.</summary>
        string GetFolder(string workFolder);

        /// <summary>Saves a snapshot in its work folder.</summary>
        RefinementModelSnapshot Save(string workFolder, RefinementModelSnapshot snapshot);

        /// <summary>The saved snapshots of a work folder.</summary>
        IReadOnlyList<RefinementModelSnapshot> Load(string workFolder);

        /// <summary>The snapshots saved under a root folder.</summary>
        IReadOnlyList<RefinementModelSnapshot> LoadAllUnder(string worksRoot);

        /// <summary>Deletes the saved file of <paramref name="filePath"/>.</summary>
        void Delete(string filePath);
    }
}
