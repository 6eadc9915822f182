/*
 * Checks FormulaDisplay. Space-separated element lists, with or without framing dashes, are
 * reordered electropositive first, so "Al Na O8 Si3" becomes "Na Al Si3 O8". A compact "CH4" comes
 * back as "H4C", a formula with parentheses stays as written, and an entry with no formula gives
 * null.
 */
using Brivirel.Models.COD;

namespace Brivirel.Tests.Models;

public class CodEntryFormulaTests
{
    [Fact]
    public void TheDisplayFormulaPutsTheElectropositiveElementsFirstAndLeavesWhatItCannotReadAsWritten()
    {
        Assert.Equal("Ca C O3", new CodEntry { Formula = "- C Ca O3 -" }.FormulaDisplay);
        Assert.Equal("Na Al Si3 O8", new CodEntry { Formula = "Al Na O8 Si3" }.FormulaDisplay);
        Assert.Equal("H4C", new CodEntry { Formula = "CH4" }.FormulaDisplay);
        Assert.Equal("Ca5(PO4)3F", new CodEntry { Formula = "Ca5(PO4)3F" }.FormulaDisplay);
        Assert.Null(new CodEntry().FormulaDisplay);
    }
}
