using System.Collections.Generic;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.ViewModels.DiffractogramProcessing
{
    /// <summary>
    /// One selectable denoising method together with its attribution (title + paper references).
    /// </summary>
    public sealed class DenoiseMethodItem
    {
        public DenoiseMethodItem(
            DenoiseMethod method,
            string label,
            string title,
            IReadOnlyList<PaperReference> references)
        {
            // The references list is stored as given, so the item shows whatever the caller's list
            // holds.
            Method = method;
            Label = label;
            Title = title;
            References = references;
        }

        /// <summary>Domain method identifier.</summary>
        public DenoiseMethod Method { get; }

        /// <summary>Short display text.</summary>
        public string Label { get; }

        /// <summary>Full method name.</summary>
        public string Title { get; }

        /// <summary>Papers describing this method.</summary>
        public IReadOnlyList<PaperReference> References { get; }

        /// <summary>
        /// Returns Label so a list that renders items through ToString shows the short text.
        /// </summary>
        public override string ToString() => Label;
    }
}
