using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using DynamicData;
using Brivirel.Models.Results.Result.Analysis.Reports.Capacity;
using Brivirel.Models.Results.Result.Analysis.Reports.Capacity.CsizeComparison;
using Brivirel.Models.Results.Result.Base;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SizeWilliamsonHallSum = Brivirel.Models.Results.Result.Analysis.Reports.Capacity.CsizeComparison.SizeWilliamsonHallSum;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Manual comparison curve view.
/// </summary>
public partial class SizeManualCurveViewModel : ViewModelBaseWifServices
{
    /// <summary>
    /// The shared model; this view model writes the user's choices back into it.
    /// </summary>
    public SizeManualCurve ManualCurve { get; }

    [ObservableAsProperty] public partial string Label { get; }

    /// <summary>Type of the manual size curve.</summary>
    [ObservableAsProperty] public partial string Type { get; }

    /// <summary>Mean value of the given/calculated size.</summary>
    [ObservableAsProperty] public partial double Mean { get; }

    /// <summary>Standard deviation of the give/calculated size.</summary>
    [ObservableAsProperty] public partial double Sd { get; }

    /// <summary>Given size value with unit.</summary>
    [Reactive] public partial string Given { get; set; }

    /// <summary>Pure floating of <see name="Given"/>.</summary>
    [ObservableAsProperty] public partial double GivenAsDouble { get; }

    /// <summary>Choice of the unit of the given size value.</summary>
    [Reactive] public partial SizeManualChoice UnitChoice { get; set; }

    /// <summary>What data do you want to weight with?</summary>
    [Reactive] public partial string Weighting { get; set; }

    /// <summary>Is the given value measured in degree or nanometer?</summary>
    [Reactive] public partial SizeManualChoice GivenAsChoice { get; set; }

    /// <summary>
    /// The copy variant is accepted but never used here.
    /// </summary>
    public SizeManualCurveViewModel(
        SizeManualCurve node, IServicesView servicesView, DeepCopyVariant variant = DeepCopyVariant.Full)
        : base(servicesView)
    {
        ManualCurve = node;

        // Loaded from the model first, so the subscriptions below write the same values straight
        // back.
        this.UnitChoice = this.ManualCurve.UnitChoice;
        this.Weighting = this.ManualCurve.Weighting;
        this.GivenAsChoice = this.ManualCurve.GivenAsChoice;

        // WhenAnyValue fires once at once and then on every change, so the model always holds the
        // current choice.
        this.WhenAnyValue(x => x.UnitChoice)
            .Subscribe(c => this.ManualCurve.UnitChoice = c);
        this.WhenAnyValue(x => x.Weighting)
            .Subscribe(w => this.ManualCurve.Weighting = w);
        this.WhenAnyValue(x => x.GivenAsChoice)
            .Subscribe(a => this.ManualCurve.GivenAsChoice = a);
    }
}
