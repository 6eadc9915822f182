using System;

using Brivirel.Business.Files;


namespace Brivirel.ViewModels.Library
{
    /// <summary>
    /// One row in <see cref="LibraryTrashViewModel"/>, with its kind and dates computed once
    /// so they never have to be recomputed inside a binding.
    /// </summary>
    public sealed class TrashItemViewModel
    {
        /// <summary>
        /// nowUtc is passed in rather than read here, so all rows of one load use one clock and
        /// stay consistent.
        /// </summary>
        public TrashItemViewModel(LibraryTrashItem item, DateTime nowUtc)
        {
            Item = item ?? throw new ArgumentNullException(nameof(item));
            string kind;
            switch (item.Kind)
            {
                case LibraryTrashKind.Project:
                    kind = "Project";
                    break;
                case LibraryTrashKind.Experiment:
                    kind = "Experiment";
                    break;
                case LibraryTrashKind.DataFiles:
                    // A data-file entry can hold several files; one file reads "Data file", zero
                    // or more than one read "Data files".
                    kind = item.Files.Count == 1 ? "Data file" : "Data files";
                    break;
                default:
                    kind = "Work";
                    break;
            }
            KindText    = kind;
            DeletedText = LibraryTrashText.DeletedAgo(item.DeletedAtUtc, nowUtc);
            // Items deleted by the agent are not subject to the thirty-day removal, so no
            // countdown is shown for them.
            RemovedText = item.ByAgent
                ? "Deleted by the AI agent, kept until you delete it"
                : LibraryTrashText.RemovedIn(item.DeletedAtUtc, nowUtc);
        }


        /// <summary>
        /// The underlying entry, not flattened fields - restore and permanent removal both need the
        /// whole record back.
        /// </summary>
        public LibraryTrashItem Item { get; }

        public string Title       => Item.Title;
        public string KindText    { get; }
        public string DeletedText { get; }
        public string RemovedText { get; }
    }
}
