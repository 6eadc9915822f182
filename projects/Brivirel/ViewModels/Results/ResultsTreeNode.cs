using System.Collections.ObjectModel;
using SolteLin.NavigationBar.Model;
using Brivirel.Models.Results;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Brivirel.ViewModels.Results;

/// <summary>A node of the analysis document pane. A phase node carries the phase indicator: its
/// color square and, when a finding concerns it, the error or warning mark.</summary>
public sealed partial class ResultsTreeNode : ReactiveObject
{
    /// <summary>Child nodes.</summary>
    public ObservableCollection<ResultsTreeNode> Children { get; } = new();

    /// <summary>What the node is.</summary>
    public ResultsTreeNodeKind Kind { get; }

    /// <summary>What the node shows.</summary>
    public string Caption { get; }

    /// <summary>The document the node shows, when it is one.</summary>
    public object? Item { get; }

    /// <summary>The original tree node, when there is one.</summary>
    public GOSNavigationBarTree? Source { get; }

    /// <summary>The phase index, -1 outside a phase node.</summary>
    public int PhaseIndex { get; init; } = -1;

    /// <summary>The phase color, empty outside a phase node.</summary>
    [Reactive] private string colorHex = string.Empty;

    /// <summary>The phase's highest finding severity, empty when it has none.</summary>
    public string Severity { get; init; } = string.Empty;

    /// <summary>True when the phase has an error.</summary>
    public bool IsError => Severity == "error";

    /// <summary>True when the phase has a warning.</summary>
    public bool IsWarning => Severity == "warning";

    /// <summary>True when the node carries the phase color square.</summary>
    public bool HasColor => string.IsNullOrEmpty(ColorHex) is false;

    /// <summary>The mark the node shows, empty when it carries no finding.</summary>
    public string Glyph => IsError ? "!" : IsWarning ? "?" : string.Empty;

    /// <summary>The finding severity of the node, empty when it carries none.</summary>
    public SeverityLevel Level => SeverityLevels.FromGlyph(Glyph);

    /// <summary>True when the node is expanded.</summary>
    [Reactive] private bool isExpanded = true;

    public ResultsTreeNode(ResultsTreeNodeKind kind, string caption, object? item, GOSNavigationBarTree? source, string path)
    {
        Kind = kind;
        Caption = caption;
        Item = item;
        Source = source;
        Path = path;
    }

    /// <summary>Path of the node in the tree.</summary>
    public string Path { get; }

    /// <summary>
    /// The caption serves as the display text wherever the node is converted to a string.
    /// </summary>
    public override string ToString()
        => Caption;
}
