/*
 * Checks PelreniaTextServices' text rules: indentation and spacing, finding and stripping
 * refinement marks on numbers, renaming pasted identifiers, and the position tests used by
 * completion.
 */
using Pelrenia.Objects;

namespace Brivirel.Tests.Pelrenia;

/// <summary>The editor's formatting and number commands' rules (the commands themselves: ViewModels/PelreniaEditorTests).</summary>
public class EditorTextTests
{
    private readonly PelreniaTextServices services = new();

    [Fact]
    public void FormattingIndentsByObjectDepthAndSpacesTheWords()
    {
        string text = "Phase   a  // the phase\n      Scale  @1.5\n  a = 2\n    Cell 5 5 5\nEnd   ";
        // With false, runs of spaces collapse and trailing spaces go. With true, spacing inside
        // lines is kept but indentation is still set: one tab for every line between Phase and
        // End.
        Assert.Equal("Phase a // the phase\n\tScale @1.5\n\ta = 2\n\tCell 5 5 5\nEnd", services.AdjustFormatting(text, false));
        Assert.Equal("Phase   a  // the phase\n\tScale  @1.5\n\ta = 2\n\tCell 5 5 5\nEnd   ", services.AdjustFormatting(text, true));
        // Nothing to take away: no change.
        int start = 0, end = 0;
        Assert.Equal(string.Empty, services.ChangeIndentation(ref text, ref start, ref end, 1, true));
    }

    [Fact]
    public void RefinedNumbersAreFoundAndFixed()
    {
        string text = "Scale @1.5{2} 3 !0.2";
        // Index 8 falls inside "@1.5" and gives null, 14 is the plain "3" and gives true, and 0 is
        // in the word "Scale" and gives false.
        Assert.Equal((null, true, false), (services.IsNumber(text, 8), services.IsNumber(text, 14), services.IsNumber(text, 0)));
        Assert.True(services.HasFitDecimal(ref text, 0, text.Length));
        // Characters 13 to 15 cover only " 3 ", which has no @, esd or !.
        Assert.False(services.HasFitDecimal(ref text, 13, 15));

        int start = 0, end = text.Length - 1;
        // Over the whole selection (end 19), the @, the {2} esd and the ! are removed.
        Assert.Equal("Scale 1.5 3 0.2", services.FixDecimal(text, ref start, ref end));
        start = end = 19;
        // A caret at 19 widens the range to the whole "!0.2", from 16 to 19, and returns it
        // without the mark.
        Assert.Equal(("0.2", 16, 19), (services.FixDecimal(text, ref start, ref end), start, end));
        start = end = 14;
        // A plain number has nothing to fix.
        Assert.Null(services.FixDecimal(text, ref start, ref end));
    }

    [Fact]
    public void APastedPhaseGetsIdentifiersOfItsOwn()
    {
        string document = "a = @5.64\nPhase \"NaCl\"\n\tCell \"F m -3 m\" a (occ = 1)";
        string copied = services.AddFirstLineNeedVerifyIdentifiersToClipBoard(services.ChangeIndentation("a = 4.1 // a\nCell \"a\" a*2 (occ = a)", 1));
        Assert.True(services.NeedVerifyIdentifiersFromClipBoard(copied));

        string pasted = services.VerifyUniqueIdentifiersAndUpdate(document, services.ClearFirstLineNeedVerifyIdentifiers(copied));
        // a and occ are already used in the document, so they become a_0 and occ_0 in every use,
        // while the quoted "a" and the comment keep their text.
        Assert.Equal("\ta_0 = 4.1 // a\n\tCell \"a\" a_0*2 (occ_0 = a_0)", pasted);
        Assert.False(services.NeedVerifyIdentifiersFromClipBoard(pasted));
    }

    [Fact]
    public void CompletionSeesCommentsQuotesNumbersAndBraces()
    {
        string text = "Cell \"a // b\" 3abc 1e5 // note\n\t \nBkg{3} = 1";
        var p = services.ProcessTextServices;
        // Index 9 lies inside the quoted "a // b", so it is in a string, not a comment; index 28
        // lies in "// note".
        Assert.Equal((true, false, false, true), (services.IsInString(ref text, 9), p.IsInComment(ref text, 9), services.IsInString(ref text, 28), p.IsInComment(ref text, 28)));
        // "3abc" is a number cut short, "1e5" a whole one.
        Assert.Equal((14, 21), (p.IndexNumber(ref text, 14, true), p.IndexNumber(ref text, 19, true)));
        // Index 31 is the tab that starts the line holding only a tab and a space.
        Assert.Equal((true, false), (p.IsLineBlanck(ref text, 31), p.IsLineBlanck(ref text, 0)));
        // From the "{" of "Bkg{3}", the result 39 is the index of its closing brace.
        Assert.Equal(39, p.IndexBraces(ref text, text.IndexOf('{')));
    }
}
