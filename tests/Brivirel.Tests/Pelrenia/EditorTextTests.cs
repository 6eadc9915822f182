using Pelrenia.Objects;

namespace Brivirel.Tests.Pelrenia;

/// <summary>The editor's text commands (comment, indentation, formatting, fixing refined numbers) as the editor calls them.</summary>
public class EditorTextTests
{
    private readonly PelreniaTextServices services = new();

    [Fact]
    public void CommentAndIndentWorkOnWholeLinesAndComeBack()
    {
        string text = "Phase a\n\tScale @1.5\nEnd";
        // A selection from inside the first line to inside the second covers both lines.
        int start = 3, end = 9;
        string commented = services.Comment(ref text, ref start, ref end, false);
        Assert.Equal(("//Phase a\n//\tScale @1.5", 0, 18), (commented, start, end));

        string done = text[..start] + commented + text[(end + 1)..];
        start = end = 2;
        Assert.Equal("Phase a", services.Comment(ref done, ref start, ref end, true));

        start = end = 12;
        Assert.Equal("\t\tScale @1.5", services.ChangeIndentation(ref text, ref start, ref end, 1, false));
        start = end = 0;
        Assert.Equal(string.Empty, services.ChangeIndentation(ref text, ref start, ref end, 1, true));
    }

    [Fact]
    public void FormattingIndentsByObjectDepthAndSpacesTheWords()
    {
        string text = "Phase   a  // the phase\n      Scale  @1.5\n  a = 2\n    Cell 5 5 5\nEnd   ";
        Assert.Equal("Phase a // the phase\n\tScale @1.5\n\ta = 2\n\tCell 5 5 5\nEnd", services.AdjustFormatting(text, false));
        Assert.Equal("Phase   a  // the phase\n\tScale  @1.5\n\ta = 2\n\tCell 5 5 5\nEnd   ", services.AdjustFormatting(text, true));
    }

    [Fact]
    public void RefinedNumbersAreFoundAndFixed()
    {
        string text = "Scale @1.5{2} 3 !0.2";
        Assert.Equal((null, true, false), (services.IsNumber(text, 8), services.IsNumber(text, 14), services.IsNumber(text, 0)));
        Assert.True(services.HasFitDecimal(ref text, 0, text.Length));
        Assert.False(services.HasFitDecimal(ref text, 13, 15));

        int start = 0, end = text.Length - 1;
        Assert.Equal("Scale 1.5 3 0.2", services.FixDecimal(text, ref start, ref end));
        start = end = 19;
        Assert.Equal(("0.2", 16, 19), (services.FixDecimal(text, ref start, ref end), start, end));
        start = end = 14;
        Assert.Null(services.FixDecimal(text, ref start, ref end));
    }
}
