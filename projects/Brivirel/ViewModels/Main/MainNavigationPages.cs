using System;
using System.Collections.Generic;
using System.Linq;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Diffractogram;
using Brivirel.ViewModels.DiffractogramProcessing;
using Brivirel.ViewModels.Files;
using Brivirel.ViewModels.Library;
using Brivirel.ViewModels.Results;
using Brivirel.ViewModels.Pelrenia;
using Brivirel.ViewModels.Tools;

namespace Brivirel.ViewModels.Main;

/// <summary>
/// The page modules looked up by <see cref="MainPage"/> — from one table, so
/// adding a page touches no switch (HR-22).
/// </summary>
public static class MainNavigationPages
{
    /// <summary>
    /// The row order must match the MainPage values, because Get indexes this array by (int)page. A
    /// page added out of order would open the wrong view model.
    /// </summary>
    private static readonly (Type Type, Func<MainViewModel, ViewModelBase> Get)[] Entries =
    {
        Entry(static vm => vm.HomeVM),
        Entry(static vm => vm.LibraryVM),
        Entry(static vm => vm.PelreniaVM),
        Entry(static vm => vm.DiffractogramVM),
        Entry(static vm => vm.ResultsVM),
        Entry(static vm => vm.FilesVM),
        Entry(static vm => vm.SettingsVM),
        Entry(static vm => vm.DiffractogramProcessingVM),
        Entry(static vm => vm.ToolsVM),
    };

    /// <summary>
    /// The view-model types registered with the shell — the view resolver
    /// (<c>Views.AddData</c>) is built from this list (INS-7).
    /// </summary>
    public static IReadOnlyList<Type> PageTypes { get; } =
        System.Array.ConvertAll(Entries, static entry => entry.Type);

    /// <summary>The view-models in <see cref="MainPage"/> order, for the shell.</summary>
    public static ViewModelBase[] Build(MainViewModel vm)
    {
        ArgumentNullException.ThrowIfNull(vm);
        // Build returns the view models in the same order as the table.
        return Array.ConvertAll(Entries, entry => entry.Get(vm));
    }

    /// <summary>The view-model of <paramref name="page"/>.</summary>
    public static ViewModelBase Get(MainViewModel vm, MainPage page)
    {
        ArgumentNullException.ThrowIfNull(vm);
        // A page value outside the table throws IndexOutOfRangeException.
        return Entries[(int)page].Get(vm);
    }

    /// <summary>
    /// T is captured so the view resolver gets the concrete view-model type; the lambda widens the
    /// result to ViewModelBase.
    /// </summary>
    private static (Type, Func<MainViewModel, ViewModelBase>) Entry<T>(Func<MainViewModel, T> get)
        where T : ViewModelBase =>
        (typeof(T), vm => get(vm));
}
