/*
 * Reads tab-indented Pelrenia text into nested ObjectFields and writes it back, keeping comments
 * and parameter markers. It also parses variable declarations and toggles the refine marker on a
 * number at a given text position. Each test builds its own PelreniaTextServices, with no shared
 * state.
 */
using Pelrenia.Objects;
using Pelrenia.ProcessCodeBasic.ProcessTextServices;

namespace Brivirel.Tests.Pelrenia;

public class TextServicesTests
{
    [Fact]
    public void TextIsReadIntoNestedObjectsAndWrittenBack()
    {
        // The comment-only line becomes a child whose ObjectClass is null. The variable line "a =
        // @1.2" is not an object, so it is absent from the written-back text.
        string[] lines =
        [
            "Experimental \"data.xy\" // the pattern",
            "\tRadiation Kalpha1(Cu)",
            "\tPhase \"NaCl\"",
            "\t\tCell @5.64{2} #5.64 5.64",
            "\t// a note",
            "a = @1.2",
            "Calculation",
            "\tRestraint (d_Na_Cl) 2.82 0.01 \"NaCl bond\"",
        ];
        string text = string.Join("\n", lines);
        var services = new PelreniaTextServices();

        // The text is passed by reference, so GetObjects may rewrite it.
        List<ObjectFields> objects = services.GetObjects(ref text, new Pools());

        Assert.Equal(["Experimental", "Calculation"], objects.Select(o => o.ObjectClass));
        ObjectFields experimental = objects[0];
        // Line numbers are 1-based, and a trailing comment is kept with its object.
        Assert.Equal(("// the pattern", 1), (experimental.Comment, experimental.Line));
        Assert.Equal(["Radiation", "Phase", null], experimental.Children.Select(c => c.ObjectClass));
        ObjectFields cell = experimental.Children[1].Children.Single();
        // A leading @ or # marks a value as Real; the plain 5.64 stays Number. The {2} esd does
        // not change the type.
        Assert.Equal([NodeType.Real, NodeType.Real, NodeType.Number], cell.Parameters.Select(p => p.Type));
        // A parenthesised name is ByCalculation. The restraint has four parameters: the name,
        // 2.82, 0.01 and the quoted label.
        Assert.Equal((NodeType.ByCalculation, "(d_Na_Cl)", 4), (objects[1].Children[0].Parameters[0].Type, objects[1].Children[0].Parameters[0].Value, objects[1].Children[0].Parameters.Count));

        // Everything but the variable declaration comes back as it was written.
        Assert.Equal(string.Join(Environment.NewLine, lines.Where(l => !l.StartsWith("a ="))), services.GetPelreniaText(objects));
        // The offset points inside the Phase line, and the first word of that line comes back.
        Assert.Equal("Phase", services.GetFirstWordInLine(ref text, text.IndexOf("NaCl", StringComparison.Ordinal)));
    }

    [Fact]
    public void VariableDeclarationsAndNumberMarkers()
    {
        string text = "Phase \"x\"\r\n  scale = @1.25{3} rest={min 0.1 max 4} // s\r\n  b = 2 * scale\r\nCell 5.64 @-1.5e-2";
        var services = new PelreniaTextServices();

        // Declarations are found across \r\n line ends and with indentation.
        List<VariableFields> variables = services.ReadVariableExplicit(text);
        Assert.Equal(["scale", "b"], variables.Select(v => v.Identifier));
        VariableFields scale = variables[0];
        // Value keeps the marker and esd, and Equation is null for a literal. Index and Length
        // cover the declaration and its rest clause but not the trailing comment.
        Assert.Equal((2, "@1.25{3}", null, "scale = @1.25{3} rest={min 0.1 max 4}"), (scale.Line, scale.Value, scale.Equation, text.Substring(scale.Index, scale.Length)));
        // The rest clause is split into keywords and their values in matching order.
        Assert.Equal(["min", "max", "0.1", "4"], scale.RestType!.Concat(scale.RestValue!));
        Assert.Equal("2 * scale", variables[1].Equation);

        // A fixed number is freed and a refined one fixed, its marker and esd taken with it.
        int start = text.IndexOf("5.64", StringComparison.Ordinal) + 2, end = start;
        // Starting at the 6 inside 5.64, the range grows to the whole number. The return value is
        // the replacement, with the marker added, and end is inclusive.
        Assert.Equal(("@5.64", "5.64"), (services.FitFixNumber(text, ref start, ref end), text[start..(end + 1)]));
        start = end = text.IndexOf("1.25", StringComparison.Ordinal);
        // A refined number is fixed: the range grows to cover the @ and the {3} esd, and the bare
        // number is returned.
        Assert.Equal(("1.25", "@1.25{3}"), (services.FitFixNumber(text, ref start, ref end), text[start..(end + 1)]));
        start = end = text.IndexOf("@-1.5", StringComparison.Ordinal) + 3;
        // The range takes in the sign and the exponent, so the whole of @-1.5e-2 is replaced.
        Assert.Equal(("-1.5e-2", "@-1.5e-2"), (services.FitFixNumber(text, ref start, ref end), text[start..(end + 1)]));
        start = end = 1;
        // Position 1 lies inside the word Phase, where there is no number, so null comes back.
        Assert.Null(services.FitFixNumber(text, ref start, ref end));
    }
}
