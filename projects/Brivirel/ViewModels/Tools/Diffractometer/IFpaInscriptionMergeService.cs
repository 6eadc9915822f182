/*
 * Contract over inscription text. It lists the experimental names, and for the experimental chosen
 * by the integer argument it lists existing classes, merges a diffractometer setup in, or reads
 * its FPA entries.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer;

public interface IFpaInscriptionMergeService
{
    System.Collections.Generic.IReadOnlyList<string> ExperimentalNames(string inscription);

    System.Collections.Generic.IReadOnlyList<string> ExistingClasses(string inscription, int experimental, global::Pelrenia.Diffractometer.DiffractometerSetup setup);

    string Merge(string inscription, int experimental, global::Pelrenia.Diffractometer.DiffractometerSetup setup);

    System.Collections.Generic.IReadOnlyList<global::Pelrenia.Diffractometer.FpaExportEntry> ReadFpa(string inscription, int experimental);
}
