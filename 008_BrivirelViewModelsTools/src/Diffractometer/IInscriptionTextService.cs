namespace Brivirel.ViewModels.Tools.Diffractometer;

/// <summary>
/// Writes inscription text from a setup, in FPA, analytic or instrument form.
/// </summary>
public interface IInscriptionTextService
{
    string Write(Pelrenia.Diffractometer.DiffractometerSetup setup);

    string WriteAnalytic(Pelrenia.Diffractometer.DiffractometerSetup setup, Pelrenia.Diffractometer.Inscription.AnalyticProfileValues values);

    /// <summary>
    /// The comment is written along with the instrument description.
    /// </summary>
    string WriteInstrument(Pelrenia.Diffractometer.DiffractometerSetup setup, string comment);
}
