using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using BaseLibrary;

using DynamicData;

using Brivirel.Models.HubWorks;
using Brivirel.ViewModels.Works;

namespace Brivirel.ViewModels.Library
{
    /// <summary>
    /// Keeps the library tree in step with the change stream without rebuilding it, so the
    /// expanded state survives every query.
    ///
    /// The model reference itself is the tree identity; nothing is matched by entry ID.
    /// </summary>
    public sealed class LibraryTreeController
    {
        readonly IUIThreadServices uiThreadServices;
        HashSet<WorkInfoBase> visible;
        LibraryTreeNode activeNode;
        WorkInfo activeEntry;

        /// <summary>Performs an inline rename; <c>null</c> leaves the node to its default rename.</summary>
        readonly Func<WorkInfoBase, string, bool> rename;

        /// <summary>
        /// Keyed by reference, so two models with equal values still get separate nodes and a
        /// replaced model is never confused with its successor.
        /// </summary>
        readonly Dictionary<WorkInfoBase, LibraryTreeNode> nodes =
            new Dictionary<WorkInfoBase, LibraryTreeNode>(ReferenceEqualityComparer.Instance);
        /// <summary>
        /// The full sibling lists include filtered-out nodes; Roots and Children are only the
        /// visible projection rebuilt by Sync.
        /// </summary>
        readonly List<LibraryTreeNode> allRoots = new List<LibraryTreeNode>();

        public ObservableCollection<LibraryTreeNode> Roots { get; } = new ObservableCollection<LibraryTreeNode>();

        /// <param name="rename">
        /// Performs a title change and answers: did it happen.
        /// </param>
        public LibraryTreeController(
            IUIThreadServices uiThreadServices = null,
            Func<WorkInfoBase, string, bool> rename = null)
        {
            this.uiThreadServices = uiThreadServices;
            this.rename = rename;
        }

        /// <summary>The node for a model, or <c>null</c> when it was filtered away or not synced yet.</summary>
        public LibraryTreeNode NodeOf(WorkInfoBase entry) =>
            entry != null && nodes.TryGetValue(entry, out LibraryTreeNode node) ? node : null;

        public void Apply(IChangeSet<WorkInfoBase, string> changes)
        {
            foreach (Change<WorkInfoBase, string> change in changes)
            {
                switch (change.Reason)
                {
                    case ChangeReason.Add:
                    case ChangeReason.Refresh:
                        Upsert(change.Current);
                        break;
                    case ChangeReason.Update:
                        // A replaced model would otherwise leave its old node behind.
                        if (change.Previous.HasValue && !ReferenceEquals(change.Previous.Value, change.Current))
                            Remove(change.Previous.Value);
                        Upsert(change.Current);
                        break;
                    case ChangeReason.Remove:
                        Remove(change.Current);
                        break;
                }
            }

            // Visible collections are synced once per change set, after all structural edits,
            // instead of once per change.
            Sync(Roots, allRoots);

            // A deleted/restored entry can become the active one through a different path.
            if (activeEntry != null && activeNode == null)
                MarkActive(activeEntry);
        }

        /// <summary>
        /// Restricts the tree to the given matches but keeps their ancestors visible, so a
        /// refinement never hides the project one is working in. <c>null</c> clears the filter.
        /// </summary>
        public void SetFilter(IEnumerable<WorkInfoBase> matches)
        {
            // The matches are copied because they are enumerated twice, for visibility and for
            // expansion.
            List<WorkInfoBase> list = matches == null ? null : new List<WorkInfoBase>(matches);
            visible = LibraryTreeFilter.Visible(list);

            // The ancestors of every match are expanded so the matches show.
            if (list != null)
            {
                // Only nodes that already exist can be expanded; a match whose node has not been
                // synced yet stays collapsed.
                foreach (WorkInfoBase entry in LibraryTreeFilter.ToExpand(list))
                {
                    if (NodeOf(entry) is LibraryTreeNode node)
                        node.IsExpanded = true;
                }
            }

            Sync(Roots, allRoots);
        }

        /// <summary>
        /// The active work is remembered even when it has no node, so a later Apply can mark it
        /// once its node appears.
        /// </summary>
        public void MarkActive(WorkInfo work)
        {
            if (activeNode != null)
                activeNode.IsActive = false;

            activeEntry = work;
            activeNode = NodeOf(work);
            if (activeNode == null)
                return;

            activeNode.IsActive = true;
            for (LibraryTreeNode parent = activeNode.Parent; parent != null; parent = parent.Parent)
                parent.IsExpanded = true;
        }

        /// <summary>
        /// The root-first index path of a node among the visible rows.
        /// <c>null</c> when the node has left the tree.
        /// </summary>
        public IReadOnlyList<int> IndexPathOf(LibraryTreeNode node)
        {
            if (node == null)
                return null;

            List<int> path = new List<int>();
            for (LibraryTreeNode cursor = node; cursor != null; cursor = cursor.Parent)
            {
                // A node hidden by the filter or detached is missing from its visible list, which
                // makes the whole path null.
                int index = (cursor.Parent?.Children ?? Roots).IndexOf(cursor);
                if (index < 0)
                    return null;
                path.Add(index);
            }

            path.Reverse();
            return path;
        }

        /// <summary>
        /// Parents are upserted first, recursively, so a child never arrives before its parent row
        /// exists.
        /// </summary>
        LibraryTreeNode Upsert(WorkInfoBase entry)
        {
            LibraryTreeNode parentNode = entry.GetParent() is WorkInfoBase parent
                ? Upsert(parent)
                : null;

            if (nodes.TryGetValue(entry, out LibraryTreeNode existing))
            {
                if (!ReferenceEquals(existing.Parent, parentNode))
                {
                    // The entry moved to another parent: detach it from the old level and
                    // insert it under the new one.
                    LibraryTreeNode oldParent = existing.Parent;
                    AllOf(oldParent).Remove(existing);

                    existing.Parent = parentNode;
                    // Both ends of the move need their rows refreshed.
                    RefreshUpward(oldParent);
                    InsertSorted(AllOf(parentNode), existing);
                }

                existing.Refresh();
                Reposition(existing);
                RefreshUpward(parentNode);
                return existing;
            }

            LibraryTreeNode node = new LibraryTreeNode(entry, parentNode, rename);
            nodes[entry] = node;

            // The subscription is removed in Forget; every node added here must leave through
            // Forget or it keeps receiving title changes.
            entry.PropertyChanged += OnEntryChanged;

            InsertSorted(AllOf(parentNode), node);
            RefreshUpward(parentNode);
            return node;
        }

        void Remove(WorkInfoBase entry)
        {
            if (!nodes.TryGetValue(entry, out LibraryTreeNode node))
                return;

            LibraryTreeNode parent = node.Parent;
            AllOf(parent).Remove(node);
            Forget(node);

            RefreshUpward(parent);
        }

        /// <summary>
        /// Children are forgotten first, so a removed project also drops every experiment and work
        /// node and their subscriptions below it.
        /// </summary>
        void Forget(LibraryTreeNode node)
        {
            foreach (LibraryTreeNode child in node.AllChildren)
                Forget(child);

            node.Model.PropertyChanged -= OnEntryChanged;
            nodes.Remove(node.Model);

            if (ReferenceEquals(activeNode, node))
                activeNode = null;
        }

        void OnEntryChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not WorkInfoBase entry)
                return;

            switch (e.PropertyName)
            {
                case nameof(WorkInfoBase.Title):
                // Only these properties affect a row's text or sort order; every other change is
                // ignored.
                case nameof(WorkInfo.Chi2):
                case nameof(WorkInfoBase.LastModified):
                    break;
                default:
                    return;
            }

            // Without a UI thread service the change is applied right away on the raising thread.
            if (uiThreadServices == null)
                Reread(entry);
            else
                uiThreadServices.RunOnUIThreadAsync(() => Reread(entry));
        }

        void Reread(WorkInfoBase entry)
        {
            // The entry may have been removed between the event and the queued reread, in which
            // case there is nothing to update.
            LibraryTreeNode node = NodeOf(entry);
            if (node == null)
                return;

            node.Refresh();
            // A title change can move the node among its siblings, so it is taken out and
            // reinserted.
            Reposition(node);
            Sync(Roots, allRoots);
        }

        void Reposition(LibraryTreeNode node)
        {
            List<LibraryTreeNode> siblings = AllOf(node.Parent);
            siblings.Remove(node);
            InsertSorted(siblings, node);
        }

        static void RefreshUpward(LibraryTreeNode node)
        {
            while (node != null)
            {
                node.Refresh();
                node = node.Parent;
            }
        }

        List<LibraryTreeNode> AllOf(LibraryTreeNode parent) => parent?.AllChildren ?? allRoots;

        static void InsertSorted(List<LibraryTreeNode> list, LibraryTreeNode node)
        {
            // Siblings are ordered by title, ignoring letter case.
            int index = list.FindIndex(x =>
                string.Compare(x.Title, node.Title, StringComparison.OrdinalIgnoreCase) > 0);
            list.Insert(index < 0 ? list.Count : index, node);
        }

        bool IsVisible(LibraryTreeNode node) => visible == null || visible.Contains(node.Model);

        void Sync(ObservableCollection<LibraryTreeNode> target, List<LibraryTreeNode> all)
        {
            int desired = 0;

            // Nodes are placed in the order of the full list, skipping hidden ones, and moved
            // rather than re-added so expanded state and selection survive.
            foreach (LibraryTreeNode node in all)
            {
                if (!IsVisible(node))
                    continue;

                int from = target.IndexOf(node);
                if (from < 0)
                    target.Insert(desired, node);
                else if (from != desired)
                    target.Move(from, desired);

                desired += 1;
                Sync(node.Children, node.AllChildren);
            }

            // Whatever remains after the last placed visible node is hidden or removed and is
            // trimmed from the end.
            while (target.Count > desired)
                target.RemoveAt(target.Count - 1);
        }
    }

    static class LibraryTreeFilter
    {
        /// <summary>
        /// The matches plus all of their ancestors, so a refinement never hides the project
        /// one is working in. <c>null</c> when there is nothing to filter by.
        /// </summary>
        public static HashSet<WorkInfoBase> Visible(IEnumerable<WorkInfoBase> matches)
        {
            if (matches == null)
                return null;

            HashSet<WorkInfoBase> visible = new HashSet<WorkInfoBase>(ReferenceEqualityComparer.Instance);
            foreach (WorkInfoBase entry in matches)
            {
                // Walking up stops at the first ancestor already added, since its own ancestors
                // were added with it.
                for (WorkInfoBase node = entry; node != null && visible.Add(node); node = node.GetParent())
                {
                }
            }

            return visible;
        }

        /// <summary>
        /// Strictly the ANCESTORS of the matches, never the matches themselves.
        /// </summary>
        public static HashSet<WorkInfoBase> ToExpand(IEnumerable<WorkInfoBase> matches)
        {
            HashSet<WorkInfoBase> expand = new HashSet<WorkInfoBase>(ReferenceEqualityComparer.Instance);
            foreach (WorkInfoBase entry in matches)
            {
                for (WorkInfoBase parent = entry.GetParent(); parent != null && expand.Add(parent); parent = parent.GetParent())
                {
                }
            }

            return expand;
        }
    }
}
