/*
 * A page view model that holds a chart's points and a dark-theme flag copied from app state. The
 * flag is set after the pool is assigned and again on each theme change, but only when a pool
 * exists. Data is replaced as a whole through SetData.
 */
using System;
using System.Collections.ObjectModel;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using BaseLibrary;

namespace Brivirel.ViewModels.Files;

/// <inheritdoc />
public class FilesChartViewModel : ViewModelPageBase
{
    /// <summary>
    /// Raises a property change only when the new value differs, so resetting the same theme
    /// notifies no one.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool IsDarkTheme
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public ObservableCollection<(double, double)> Data
    {
        get => field;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("field")]
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <inheritdoc />
    public FilesChartViewModel(IDialogService? dalog = null, IGOSNotification? notification = null,
        IExceptionServices? exceptionServices = null, ICopyTextClipboard? textClipboard = null)
        : base(dalog, notification, exceptionServices, textClipboard)
    {
    }

    /// <inheritdoc />
    protected override async Task AfterSetPool()
    {
        // A failure in the base setup is passed to SendException instead of propagating, so the
        // theme is still synced below.
        try
        {
            await base.AfterSetPool();
        }
        catch (Exception ex)
        {
            await SendException(ex);
        }

        // With no pool set, IsDarkTheme keeps its current value.
        if (Pool is not null)
        {
            IsDarkTheme = AppState.IsDarkTheme;
        }
    }

    /// <inheritdoc />
    protected override async Task ThemeChanged()
    {
        // Nothing here is awaited, so this runs synchronously and returns a completed task.
        if (Pool is not null)
        {
            IsDarkTheme = AppState.IsDarkTheme;
        }
    }

    /// <summary>
    /// Swaps the whole collection reference; passing the same instance again raises no change
    /// notification, so in-place edits must rely on the collection's own events.
    /// </summary>
    public void SetData(ObservableCollection<(double, double)> value)
    {
        Data = value;
    }
}
