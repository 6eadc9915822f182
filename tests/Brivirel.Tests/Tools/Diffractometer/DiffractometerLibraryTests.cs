/*
 * Round-trips a diffractometer entry through the library service. It saves brand, model, tag and
 * altered options into a fresh temporary folder, checks that listing finds exactly that file, then
 * reads it back and compares the fields.
 */
using Brivirel.ViewModels.Tools.Diffractometer.Library;
using Brivirel.ViewModels.Tools.Diffractometer.Options;

namespace Brivirel.Tests.Tools.Diffractometer;

public class DiffractometerLibraryTests
{
    [Fact]
    public void A_saved_instrument_is_listed_and_read_back_with_its_options()
    {
        string library = Directory.CreateTempSubdirectory().FullName;
        var options = new DiffractometerOptionsState();
        // Two nested values are changed with `with` expressions, so the read-back can be told
        // apart from default options.
        options = options with { Goniometer = options.Goniometer with { PrimaryRadiusMm = 217.5 }, Sample = options.Sample with { LengthMm = 12 } };
        var service = new DiffractometerLibraryService();

        string path = service.SaveAs(library, SavedDiffractometer.Of("Lab", "Model A", "capillary", options));

        // Single also proves that nothing else lands in the folder, and the listed path must equal
        // the one SaveAs returned.
        Assert.Equal(path, Assert.Single(service.List(library)).Path);
        SavedDiffractometer read = service.Read(path).Entry!;
        Assert.Equal(("Lab", "Model A", "capillary"), (read.Brand, read.Model, read.Tag));
        Assert.Equal(217.5, read.Options.Goniometer.PrimaryRadiusMm);
        Assert.Equal(12, read.Options.Sample.LengthMm);
        Directory.Delete(library, true);
    }
}
