using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI.SourceGenerators;
using Pelrenia.Agent.Knowledge;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Brivirel.ViewModels.Main
{
    /// <summary>
    /// The view model of the help page.
    /// It turns the sections of the Pelrenia manual into a table of contents that the page can show and
    /// navigate, shows the text of the selected section without its heading markers, and lists the Brivirel
    /// keyboard shortcuts.
    /// </summary>
    public sealed partial class HelpPageViewModel : ViewModelBase
    {
        private readonly IManualLibrary manual;

        public HelpPageViewModel(IManualLibrary manual, HelpPageLinks links)
        {
            this.manual = manual ?? throw new ArgumentNullException(nameof(manual));
            Links = links ?? throw new ArgumentNullException(nameof(links));

            var built = new List<HelpSectionItem>();
            // Only headings down to level 3 become rows, so a deeper section can be read through
            // its parent's text but has no row of its own.
            foreach (var heading in manual.Sections.Where(s => s.Level <= 3))
                built.Add(new HelpSectionItem(heading));
            Sections = built.AsReadOnly();

            // This subscription is set up before the first selection, so choosing the first row
            // below also fills SectionText.
            this.WhenAnyValue(x => x.SelectedSection)
                .Subscribe(section => SectionText = section is null ? null : Readable(manual.FindSection(section.Number)?.Text));

            // With an empty manual, nothing is selected and SectionText stays null.
            SelectedSection = Sections.FirstOrDefault();
        }

        /// <summary>The version of the manual, with a note that equations and figures are only in the full manual.</summary>
        public string ManualVersion => $"Pelrenia manual {manual.Version}. Equations and figures are in the full manual.";

        /// <summary>Removes the heading markers ("## ") from the start of each line of a section's text.</summary>
        public static string? Readable(string? text)
        {
            if (text is null)
                return null;

            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                int hashes = 0;
                while (hashes < line.Length && line[hashes] == '#')
                    hashes++;

                // A marker counts only when a space follows the run of '#', so "#tag" and a line
                // of only "###" are left unchanged; "### Fit" becomes "Fit".
                if (hashes > 0 && hashes < line.Length && line[hashes] == ' ')
                    lines[i] = line.Substring(hashes + 1);
            }

            // Because the text is split only on '\n', a trailing '\r' stays on each line and comes
            // back unchanged after the join.
            return string.Join('\n', lines);
        }

        /// <summary>The headings, in document order, ready to be displayed indented by their level.</summary>
        public IReadOnlyList<HelpSectionItem> Sections { get; }

        [Reactive]
        public partial HelpSectionItem? SelectedSection { get; set; }

        [Reactive]
        public partial string? SectionText { get; private set; }

        [Reactive]
        public partial int SelectedTabIndex { get; set; } = 0;

        public IReadOnlyList<AppShortcut> Shortcuts => AppShortcuts.All;

        public HelpPageLinks Links { get; }

        /// <summary>Opens a section by number ("3.3.1") or by its exact title. False if there is no such section.</summary>
        public bool OpenSection(string numberOrTitle)
        {
            // The contents tab is chosen even when the section is not found, so the page never
            // stays on the shortcuts tab after this call.
            SelectedTabIndex = 0;

            var found = manual.FindSection(numberOrTitle);
            if (found is null)
                return false;

            // A section deeper than level 3 can be found in the manual but has no row, so the call
            // returns false and the selection is left as it was.
            var item = Sections.FirstOrDefault(s => s.Number == found.Number);
            if (item is null)
                return false;

            SelectedSection = item;
            return true;
        }

        /// <summary>
        /// Tab 1 is the shortcuts tab; tab 0 holds the contents.
        /// </summary>
        public void ShowShortcuts() => SelectedTabIndex = 1;
    }
}
