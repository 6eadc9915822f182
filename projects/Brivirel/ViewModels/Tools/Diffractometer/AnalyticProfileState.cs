/*
 * States of an analytic profile fit: not fitted, fitting, fitted, stale or failed.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer;

public enum AnalyticProfileState
{
    NotFitted,
    Fitting,
    Fitted,
    Stale,
    Failed,
}
