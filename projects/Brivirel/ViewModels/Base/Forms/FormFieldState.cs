using System.Globalization;
using ReactiveUI;

namespace Brivirel.ViewModels.Base.Forms;

/// <summary>
/// What a form says about one number box: its range, its default, and the error it shows. A typed
/// value the box refuses (not a number, out of range) and an error found by the form's own
/// validation both show through <see cref="Error"/>; the refusal goes first.
/// </summary>
public sealed partial class FormFieldState : ReactiveObject
{
    private string? refusal;
    private string? validationError;

    public FormFieldState(string key, string label, string unit, decimal minimum, decimal maximum, string description, double defaultValue)
    {
        Key = key;
        Label = label;
        Unit = unit;
        Minimum = minimum;
        Maximum = maximum;
        Description = description;
        DefaultValue = defaultValue;
    }

    /// <summary>The name validation findings are matched on.</summary>
    public string Key { get; }

    public string Label { get; }

    public string Unit { get; }

    public decimal Minimum { get; }

    public decimal Maximum { get; }

    public string Description { get; }

    [Reactive(nameof(DefaultText))]
    public partial double DefaultValue { get; private set; }

    [Reactive(nameof(IsRefused))]
    public partial string? Error { get; private set; }

    public bool IsRefused => refusal is not null;

    /// <summary>Shown under the box, e.g. "Default: 0.5 mm".</summary>
    public string DefaultText => "Default: " + WithUnit(DefaultValue.ToString(CultureInfo.CurrentCulture));

    public string Tooltip => Description + Environment.NewLine +
        "From " + Minimum.ToString(CultureInfo.CurrentCulture) + " to " + WithUnit(Maximum.ToString(CultureInfo.CurrentCulture)) + ".";

    public bool Fits(decimal value) => value >= Minimum && value <= Maximum;

    /// <summary>
    /// The box kept its previous value over what was written; typed is null when the text was no number.
    /// </summary>
    public void Refuse(string written, decimal? typed, double previous)
    {
        refusal = (typed is null
            ? "\"" + written + "\" is not a number"
            : WithUnit(typed.Value.ToString(CultureInfo.CurrentCulture)) + " is outside " +
              Minimum.ToString(CultureInfo.CurrentCulture) + " to " + WithUnit(Maximum.ToString(CultureInfo.CurrentCulture))) +
            "; " + WithUnit(previous.ToString(CultureInfo.CurrentCulture)) + " is kept.";
        ShowError();
    }

    /// <summary>The box took its value: a standing refusal is cleared.</summary>
    public void Accept()
    {
        refusal = null;
        ShowError();
    }

    public void SetDefault(double value) => DefaultValue = value;

    internal void SetValidationError(string? message)
    {
        validationError = message;
        ShowError();
    }

    private void ShowError() => Error = refusal ?? validationError;

    private string WithUnit(string number) => string.IsNullOrEmpty(Unit) ? number : number + " " + Unit;
}
