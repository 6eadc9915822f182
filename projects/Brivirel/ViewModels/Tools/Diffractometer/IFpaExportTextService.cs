/*
 * Turns an FPA export into its text form.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer;

public interface IFpaExportTextService
{
    string Write(global::Pelrenia.Diffractometer.FpaExport export);
}
