using System;
using System.Collections.Generic;

namespace Brivirel.ViewModels.Pelrenia
{
    /// <summary>
    /// One part of the Object Help: an optional heading and its body.
    /// </summary>
    public sealed record ObjectHelpSection(string? Heading, string Body);

    /// <summary>
    /// The Object Help split into its parts: a title and one section per heading, in the order
    /// the text lists them.
    /// </summary>
    public sealed record ObjectHelpDocument(string Title,
                                            IReadOnlyList<ObjectHelpSection> Sections,
                                            bool IsEmpty)
    {
        internal const string ManualHeading = "From the manual";
        internal const string PropertyLine = "- Is a property of its parent:";
        internal const string ParentsLine = "- Can appear under:";

        /// <summary>
        /// The message shown when the manual has no entry for a word.
        /// </summary>
        public static string EmptyMessage(string word) => 
            "No manual entry for '" + word + "'. The object is not part of the Pelrenia language, or the line is a variable. Open the full manual to search.";

        /// <summary>
        /// Parses the object help's text. The '# ' heading is the title; every other '#' heading
        /// opens a section, and the manual heading opens one without a heading.
        /// </summary>
        public static ObjectHelpDocument Parse(string text, string word)
        {
            // Blank text yields one unheaded section holding the empty message, with the word as
            // the title.
            if (string.IsNullOrWhiteSpace(text))
                return new ObjectHelpDocument(word, new[] { new ObjectHelpSection(null, EmptyMessage(word)) }, IsEmpty: true);

            string title = word;
            List<ObjectHelpSection> sections = new();
            string? heading = null;
            List<string> body = new();

            void Flush()
            {
                string bodyText = string.Join('\n', body).Trim('\n');
                // A section is kept if it has a heading or any text, so a headed section may have
                // an empty body while text before any heading is dropped when blank.
                if (heading is not null || bodyText.Length > 0)
                    sections.Add(new ObjectHelpSection(heading, bodyText));
                body.Clear();
            }

            foreach (string raw in text.Split('\n'))
            {
                // Bold and code marks are removed before matching, so the prefix constants are
                // compared against plain text.
                string line = Plain(raw.TrimEnd('\r'));
                // This test must come before the plain '#' test, since a '# ' line also starts
                // with '#'.
                if (line.StartsWith("# ", StringComparison.Ordinal))
                {
                    title = line.Substring(2).Trim();
                }
                else if (line.StartsWith('#'))
                {
                    // Each new heading closes the section gathered so far, so a body always
                    // belongs to the heading above it.
                    Flush();
                    string name = line.TrimStart('#').Trim();
                    // The manual heading still starts a section, but one with no heading of its
                    // own.
                    heading = name == ManualHeading ? null : name;
                }
                else if (line.StartsWith(PropertyLine, StringComparison.Ordinal))
                {
                    // Property lines are dropped from the shown help.
                    continue;
                }
                else if (line.StartsWith(ParentsLine, StringComparison.Ordinal))
                {
                    body.Add(Parents(line.Substring(ParentsLine.Length).Trim()));
                }
                else
                {
                    body.Add(line);
                }
            }
            // The last section has no following heading to close it.
            Flush();

            return new ObjectHelpDocument(title, sections, IsEmpty: false);
        }

        private static string Parents(string parents) => parents == "(top level)" 
            ? "- Opens its own paragraph at the top level" 
            : "- Can appear in the paragraph of: " + parents;
        
        private static string Plain(string line) => line.Replace("**", string.Empty).Replace("`", string.Empty);
    }
}
