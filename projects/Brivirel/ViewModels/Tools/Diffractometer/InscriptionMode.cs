/*
 * Chooses whether an inscription is written for FPA or for an analytic profile.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer;

public enum InscriptionMode
{
    Fpa,
    AnalyticProfile,
}
