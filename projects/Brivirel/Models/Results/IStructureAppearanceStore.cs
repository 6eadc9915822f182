namespace Brivirel.Models.Results
{
    /// <summary>
    /// The structure viewer's stored appearance state for a work folder and phase.
    /// </summary>
    public interface IStructureAppearanceStore
    {
        /// <summary>
        /// Loading is by work folder and phase, while saving takes only the folder, so the entry
        /// itself carries its phase.
        /// </summary>
        StructureAppearanceEntry Load(string workFolder, string phaseLabel);
        void Save(string workFolder, StructureAppearanceEntry entry);
    }
}
