using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

using Brivirel.Models.HubWorks;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Works;

namespace Brivirel.ViewModels.Library
{
    /// <summary>
    /// One row of the library tree. Wraps the model 1:1 and knows its parent row from
    /// creation on.
    /// </summary>
    public sealed partial class LibraryTreeNode : ViewModelBase
    {
        internal LibraryTreeNode(WorkInfoBase model, LibraryTreeNode parent, Func<WorkInfoBase, string, bool> rename = null)
        {
            Model = model;
            Parent = parent;

            // The editor commits through the given rename when there is one; otherwise only an
            // Empty result (a blank title) from the default library rename counts as not done.
            TitleEdit = new InlineEdit(text => rename != null
                ? rename(Model, text)
                : LibraryEntryRename.Title(Model, text) != LibraryRenameResult.Empty);

            // Display fields are filled at creation so a new row never shows empty text before the
            // first update.
            Refresh();
        }

        public WorkInfoBase Model { get; }

        /// <summary>
        /// Inline title editor; commits through the given rename, or the default library rename
        /// when none was given.
        /// </summary>
        public InlineEdit TitleEdit { get; }

        /// <summary>null for a top-level row.</summary>
        public LibraryTreeNode Parent { get; internal set; }

        /// <summary>
        /// The child rows, INCLUDING ones hidden by the active filter. <see cref="Children"/>
        /// holds only the visible ones.
        /// </summary>
        internal List<LibraryTreeNode> AllChildren { get; } = new List<LibraryTreeNode>();

        public string Kind => LibraryEntryText.Kind(Model);

        public bool IsProject => Model is ProjectInfo;
        public bool IsExperiment => Model is ExperimentInfo;
        public bool IsWork => Model is WorkInfo;

        [Reactive] string title = string.Empty;
        [Reactive] string countText = string.Empty;
        [Reactive] string worksText = string.Empty;
        [Reactive] string chi2Text = string.Empty;
        [Reactive] string modifiedText = string.Empty;

        [Reactive] bool isActive;
        [Reactive] bool isExpanded;

        public ObservableCollection<LibraryTreeNode> Children { get; } = new ObservableCollection<LibraryTreeNode>();

        /// <summary>
        /// Rereads every display field from the model; the controller calls it on the node and on
        /// all its ancestors, since their counts and texts depend on their children.
        /// </summary>
        internal void Refresh()
        {
            Title = Model.Title ?? string.Empty;
            CountText = LibraryEntryText.Count(Model);
            WorksText = LibraryEntryText.Works(Model);
            Chi2Text = LibraryEntryText.Chi2(Model);
            ModifiedText = LibraryEntryText.ModifiedDate(Model);
        }
    }
}
