using Pelrenia.Objects;
using Pelrenia.ProcessCodeBasic.ProcessTextServices;

namespace Brivirel.Tests.Pelrenia;

public class TextServicesTests
{
    [Fact]
    public void TextIsReadIntoNestedObjectsAndWrittenBack()
    {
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

        List<ObjectFields> objects = services.GetObjects(ref text, new Pools());

        Assert.Equal(["Experimental", "Calculation"], objects.Select(o => o.ObjectClass));
        ObjectFields experimental = objects[0];
        Assert.Equal(("// the pattern", 1), (experimental.Comment, experimental.Line));
        Assert.Equal(["Radiation", "Phase", null], experimental.Children.Select(c => c.ObjectClass));
        ObjectFields cell = experimental.Children[1].Children.Single();
        Assert.Equal([NodeType.Real, NodeType.Real, NodeType.Number], cell.Parameters.Select(p => p.Type));
        Assert.Equal((NodeType.ByCalculation, "(d_Na_Cl)", 4), (objects[1].Children[0].Parameters[0].Type, objects[1].Children[0].Parameters[0].Value, objects[1].Children[0].Parameters.Count));

        // Everything but the variable declaration comes back as it was written.
        Assert.Equal(string.Join(Environment.NewLine, lines.Where(l => !l.StartsWith("a ="))), services.GetPelreniaText(objects));
        Assert.Equal("Phase", services.GetFirstWordInLine(ref text, text.IndexOf("NaCl", StringComparison.Ordinal)));
    }
}
