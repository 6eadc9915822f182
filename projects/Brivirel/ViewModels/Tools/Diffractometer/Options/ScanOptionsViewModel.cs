using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Scan control: records the 2θ range and step as typed state and owns its field catalogue; the
/// cross-control scan validation stays with the configuration editor that owns the setup.
/// </summary>
public sealed partial class ScanOptionsViewModel : OptionsGroupViewModelBase
{
    /// <summary>
    /// Creates the control; the values start at the built-in defaults.
    /// </summary>
    public ScanOptionsViewModel()
    {
        // The catalogue is set before Apply, so the fields exist when the defaults are written.
        Fields = DiffractometerFieldCatalog.Create(DiffractometerFieldScope.Scan);
        Apply(new());
        // WhenAnyValue emits once straight away, so PointCount is computed from the defaults;
        // after that it is recomputed on any change to the start, end or step.
        this.WhenAnyValue(x => x.StartDeg, x => x.EndDeg, x => x.StepDeg)
            .Subscribe(_ => UpdatePointCount());
    }

    /// <summary>The start 2θ, in degrees.</summary>
    [Reactive]
    public partial double StartDeg { get; set; }
    /// <summary>The end 2θ, in degrees.</summary>
    [Reactive]
    public partial double EndDeg { get; set; }
    /// <summary>The step 2θ, in degrees.</summary>
    [Reactive]
    public partial double StepDeg { get; set; }
    /// <summary>The number of scan points the range produces; read-only.</summary>
    [Reactive]
    public partial int PointCount { get; private set; }

    /// <summary>
    /// Reads the control's values into its typed state.
    /// </summary>
    /// <returns>The scan options the control shows.</returns>
    public ScanOptions ToState() => new()
    {
        StartDeg = StartDeg,
        EndDeg = EndDeg,
        StepDeg = StepDeg,
    };

    /// <summary>
    /// Writes a control's values back from its state, with the bindings silenced so it does not flag as edited.
    /// </summary>
    /// <param name="options">The values to show.</param>
    /// <exception cref="ArgumentNullException"><paramref name="options"/> is null.</exception>
    public void Apply(ScanOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        ApplyCore(() =>
        {
            StartDeg = options.StartDeg;
            EndDeg = options.EndDeg;
            StepDeg = options.StepDeg;
        });
    }
    /// <inheritdoc/>
    /// <remarks>Skips the derived display state the builder does not read.</remarks>
    protected override bool AffectsSetup(string propertyName) => propertyName != nameof(PointCount);

    /// <summary>
    /// Recomputes the point count from the range.
    /// </summary>
    private void UpdatePointCount() => PointCount = new ScanRange
    {
        StartDeg = StartDeg,
        EndDeg = EndDeg,
        StepDeg = StepDeg,
    }.PointCount;
}
