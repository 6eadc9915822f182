/*
 * Holds the metadata of one bounded numeric diffractometer field and turns it into a form field
 * state.
 */
using Brivirel.ViewModels.Base.Forms;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

internal sealed record DiffractometerField(DiffractometerFieldScope Scope, string Name, string Key, string Label, string Unit, decimal Minimum, decimal Maximum, string Description, Func<DiffractometerOptionsState, double> Default)
{
    /// <summary>
    /// Default is evaluated on each call against the given state.
    /// </summary>
    public FormFieldState CreateState(DiffractometerOptionsState defaults)
        => new(Key, Label, Unit, Minimum, Maximum, Description, Default(defaults));
}
