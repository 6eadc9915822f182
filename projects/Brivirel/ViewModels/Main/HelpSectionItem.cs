using Pelrenia.Agent.Knowledge;
using System.Diagnostics.CodeAnalysis;

namespace Brivirel.ViewModels.Main
{
    /// <summary>
    /// One row of the table of contents: a heading of the manual, with its number and its title apart because
    /// the view sets them apart.
    /// 	Level is how many levels down the heading is; the chapters are level 1. The view turns it into the
    /// left margin.
    /// 	Display is what the combo box shows: "3.3.1 The normalised monocrystals".
    /// </summary>
    public sealed record HelpSectionItem(string Number, string Title, int Level)
    {
        public string Display => $"{Number} {Title}";

        /// <summary>Indentation, per level (16 per level).</summary>
        public double Indent => (Level - 1) * 16;

        public bool IsChapter => Level == 1;

        public HelpSectionItem(ManualSectionHeading heading)
            : this(heading.Number, heading.Title, heading.Level)
        {
        }
    }
}
