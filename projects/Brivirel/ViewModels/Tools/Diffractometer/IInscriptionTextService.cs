/*
 * Produces inscription text from a diffractometer setup in three forms: plain, with analytic
 * profile values, or as an instrument block carrying a comment.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer;

public interface IInscriptionTextService
{
    string Write(global::Pelrenia.Diffractometer.DiffractometerSetup setup);

    string WriteAnalytic(global::Pelrenia.Diffractometer.DiffractometerSetup setup, global::Pelrenia.Diffractometer.Inscription.AnalyticProfileValues values);

    string WriteInstrument(global::Pelrenia.Diffractometer.DiffractometerSetup setup, string comment);
}
