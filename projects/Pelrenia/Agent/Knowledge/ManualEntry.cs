namespace Pelrenia.Agent.Knowledge;

/// <summary>
/// One entry from the manual's quick reference: one row of the entry table, with the same
/// column layout the manual repeats on every entry.
/// </summary>
public sealed record ManualEntry(
    string Name,
    string TopicSentence,
    string Type,
    string InsideParagraphOf,
    string ShortDescription,
    string Category,
    string Parameters,
    string PropertiesInOwnParagraph,
    string Subtopics,
    string DataType,
    string DefaultValue,
    string SpecificInformation,
    string Notes);
