using System;
using DynamicData;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Brivirel.ViewModels.Base.DataVisualization;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Viewer3D;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// Structure Model Visualization Option View Model.<br></br>
/// This class represents a single option for visualizing a structure model.
/// </summary>
public partial class AppearanceRowOption : ReactiveObject
{
    /// <summary>Occurs when one of the visualization settings of this option has changed.</summary>
    public event EventHandler<string>? OptionChanged;

    /// <summary>Gets or sets a value indicating whether the option is shown.</summary>
    [Reactive] public partial bool IsShown { get; set; }

    /// <summary>Gets or sets a value indicating whether faces are shown.</summary>
    [Reactive] public partial bool ShowFaces { get; set; }

    /// <summary>Gets or sets a value indicating whether edges are shown.</summary>
    [Reactive] public partial bool ShowEdges { get; set; }

    /// <summary>Gets or sets the color of the option.</summary>
    [Reactive] public partial Rgba Color { get; set; }

    /// <summary>
    /// Get the visualization opacity for this atom type model as value between 0 and 1.
    /// 0 means totally transparent, 1 indicates total opacity.
    /// </summary>
    [Reactive] public partial double Opacity { get; set; }

    /// <summary>
    /// Get the radius scale factor for this atom type model as value above 0.
    /// Values below 1 will decrease size below atomic van der Waals radius.
    /// Values above 1 will increase the value above atomic van der Waals radius.
    /// </summary>
    [Reactive] public partial double RadiusScale { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AppearanceRowOption"/> class.<br></br>
    /// Default constructor initializing the properties with default values.
    /// </summary>
    /// <param name="source">
    /// The source object of type <see cref="AppearanceRowOption"/> whose properties
    /// will be copied to the new instance.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// Thrown when the source parameter is <c>null</c>.
    /// </exception>
    public AppearanceRowOption(AppearanceRowOption source)
    {
        // Each property set raises its own change; observing starts only after all are copied, so
        // copying raises no OptionChanged.
        ArgumentNullException.ThrowIfNull(source);

        this.ShowFaces = source.ShowFaces;
        this.ShowEdges = source.ShowEdges;
        this.Color = source.Color;
        this.Opacity = source.Opacity;
        this.IsShown = source.IsShown;
        this.RadiusScale = source.RadiusScale;

        // Each subscription fires once at once, so a new copy raises OptionChanged once per
        // property.
        this.ObserveOptions();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AppearanceRowOption"/> class.<br></br>
    /// 1-Argument-Constructor initializing the properties with given value.
    /// </summary>
    /// <param name="type">Name of the structure model option.</param>
    public AppearanceRowOption(string type)
    {
        // The type name is not stored; a new option starts hidden and fully transparent, at radius
        // scale 1.
        this.IsShown = false;
        this.ShowFaces = false;
        this.ShowEdges = false;
        this.Color = Colors.Black;
        this.Opacity = 0;
        this.RadiusScale = 1;

        // Subscribed last, so the defaults set above do not each raise an event before observing
        // starts.
        this.ObserveOptions();
    }

    /// <summary>Forwards changes of the visualization settings to <see cref="OptionChanged"/>.</summary>
    private void ObserveOptions()
    {
        // WhenAnyValue emits the current value right away, so each property raises one event
        // during construction and then one per change, with the property name as the argument.
        this.WhenAnyValue(x => x.IsShown).Subscribe(_ => this.OnOptionChanged(nameof(this.IsShown)));
        this.WhenAnyValue(x => x.Color).Subscribe(_ => this.OnOptionChanged(nameof(this.Color)));
        this.WhenAnyValue(x => x.Opacity).Subscribe(_ => this.OnOptionChanged(nameof(this.Opacity)));
        this.WhenAnyValue(x => x.RadiusScale).Subscribe(_ => this.OnOptionChanged(nameof(this.RadiusScale)));
        this.WhenAnyValue(x => x.ShowFaces).Subscribe(_ => this.OnOptionChanged(nameof(this.ShowFaces)));
        this.WhenAnyValue(x => x.ShowEdges).Subscribe(_ => this.OnOptionChanged(nameof(this.ShowEdges)));
    }

    /// <summary>
    /// Reads the handler once, so a subscriber removed in the middle of the call does not cause a
    /// null call.
    /// </summary>
    private void OnOptionChanged(string option) => this.OptionChanged?.Invoke(this, option);
}
