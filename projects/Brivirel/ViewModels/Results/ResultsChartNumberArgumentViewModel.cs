namespace Brivirel.ViewModels.Results;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using global::Pelrenia.Results;
using System;
using System.Collections;
using System.ComponentModel;

/// <summary>
/// One rebinnable argument of a result chart, as presented to the user. The <see cref="Value"/>
/// is parsed into the argument's number type by the owning view model: an invalid entry is reported
/// through <see cref="HasErrors"/> instead of silently keeping the previous value.
/// </summary>
public sealed partial class ResultsChartNumberArgumentViewModel : ViewModelBase, INotifyDataErrorInfo {

    public ResultsChartNumberArgumentViewModel(ResultsChartNumberArgument argument, double value) {
        this.Argument = argument ?? throw new ArgumentNullException(nameof(argument));
        this.Value = value;
    }

    internal ResultsChartNumberArgument Argument { get; }

    /// <summary>The argument's label, with its unit, as shown above the input.</summary>
    public string Label => this.Argument.Unit is null ? this.Argument.Label : this.Argument.Label + " (" + this.Argument.Unit + ")";

    /// <summary>The range the argument accepts.</summary>
    public string? LimitText => this.Argument.LimitText;

    /// <summary>
    /// This holds the parsed number; whether an entry is valid is reported only through SetError.
    /// </summary>
    [Reactive]
    public partial double Value { get; set; }

    [Reactive]
    public partial string? Error { get; private set; } = null;

    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    public IEnumerable GetErrors(string? propertyName) {
        // The only error is for Value, and it is returned for a null or empty property name as
        // well.
        if (this.Error is not null && (string.IsNullOrEmpty(propertyName) || propertyName == nameof(this.Value))) {
            return new[] { this.Error };
        }
        return Array.Empty<string>();
    }

    internal void SetError(string? error) {
        // Nothing is raised when the error is unchanged, so repeated validation does not make the
        // view refresh.
        if (this.Error == error) {
            return;
        }
        this.Error = error;
        // HasErrors is raised here because the base class cannot see that Error has changed.
        this.RaisePropertyChanged(nameof(ViewModelBase.HasErrors));
        this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(this.Value)));
    }
}
