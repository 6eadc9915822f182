using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace Brivirel.Views.Results;

/// <summary>
/// The results page's content views, built once per view model by the given locator and handed back
/// on every later Build, so going back to a tree node keeps its page's state. Each view model's view
/// is shown in one place at a time.
/// </summary>
public sealed class ResultsContentViewCache(IDataTemplate locator) : IDataTemplate
{
    // Keyed weakly by view model, so a view is dropped with its view model.
    private readonly ConditionalWeakTable<object, Control> views = new();

    public bool Match(object? data) => locator.Match(data);

    public Control? Build(object? data) =>
        data is null ? locator.Build(data) : views.GetValue(data, d => locator.Build(d)!);
}
