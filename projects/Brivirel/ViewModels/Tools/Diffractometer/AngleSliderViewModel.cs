namespace Brivirel.ViewModels.Tools.Diffractometer;

using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Tools.Diffractometer.Scene;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

/// <summary>
/// The view-model of one angle slider, holding its limits and its current value.
/// </summary>
/// <remarks>
/// Publishing into the slider raises no UserChanges: a request must be a change the user made.
/// </remarks>
public sealed partial class AngleSliderViewModel : ViewModelBase
{
    private readonly Subject<double> userChanges = new();
    private bool isPublishing;

    /// <summary>The lower limit of the slider.</summary>
    [Reactive] public partial double Minimum { get; private set; }

    /// <summary>The upper limit of the slider.</summary>
    [Reactive] public partial double Maximum { get; private set; }

    /// <summary>The current value, drawn between the limits.</summary>
    [Reactive] public partial double Value { get; set; }

    /// <summary>
    /// Whether the slider may be dragged - false while the published limits are not a valid
    /// range or the published value is not finite.
    /// </summary>
    [Reactive] public partial bool IsEnabled { get; private set; }

    /// <summary>A user-made value, for the enclosing view to actuate - never a publish of its own.</summary>
    public IObservable<double> UserChanges => userChanges.AsObservable();

    /// <summary>Fills the slider - from the instrument's own observations only.</summary>
    /// <remarks>A payload whose limits are not a strict range leaves them and freezes the handle - the view never invents one.</remarks>
    internal void Publish(double minimum, double maximum, double value)
    {
        // Property changes raised during publishing must not count as user changes; the flag marks
        // them.
        isPublishing = true;

        try
        {
            bool isRange = ArmDragMath.IsRange(minimum, maximum);
            if (isRange)
            {
                Minimum = minimum;
                Maximum = maximum;
            }

            // A request against a range that could not be published would clamp to the old pair:
            // the ribbon never drags over a range the instrument did not confirm.
            IsEnabled = isRange && double.IsFinite(value);
            // A non-finite value leaves Value as it was, and the handle is disabled.
            if (double.IsFinite(value))
            {
                // Clamped to the limits now in force, which may be the old pair if the new one was
                // rejected. For example, 95 with limits 0 to 90 becomes 90.
                Value = Math.Clamp(value, Minimum, Maximum);
            }
        }
        finally
        {
            // Reset in finally so an exception from a property setter cannot leave user changes
            // suppressed for good.
            isPublishing = false;
        }
    }

    private bool IsUserChange(double value) => !isPublishing;
}
