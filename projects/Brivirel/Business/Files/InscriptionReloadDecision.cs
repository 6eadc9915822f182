namespace Brivirel.Business.Files
{
    /// <summary>
    /// The outcome of checking whether an outside change to an inscription file
    /// should be reloaded into the editor. Pure: the decision never touches the
    /// text, the file, or the editor.
    /// </summary>
    public enum InscriptionReloadDecision
    {
        /// <summary>
        /// Nothing to do because the text already matches what Telchar holds, or the
        /// runtime version no longer matches the work's version, or there is no
        /// inscription text at all.
        /// </summary>
        Ignore,

        /// <summary>
        /// Ignored only because a run is in progress; the text on disk was not
        /// compared.
        /// </summary>
        IgnoreRunActive,

        /// <summary>
        /// The file changed on disk but the editor holds unsaved text; the editor
        /// keeps its own text and nothing is written.
        /// </summary>
        ConflictKeepEditor,

        /// <summary>
        /// The file changed on disk and the editor is clean; the editor reloads the
        /// file's text. The file is never overwritten here.
        /// </summary>
        Reload
    }
}
