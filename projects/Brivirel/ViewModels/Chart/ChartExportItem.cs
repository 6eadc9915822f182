using System.Windows.Input;

namespace Brivirel.ViewModels.Chart;

/// <summary>One export entry offered by the chart.</summary>
/// <param name="Text">The entry's display text.</param>
/// <param name="Tip">The entry's tooltip.</param>
/// <param name="Command">The command that performs the export.</param>
public sealed record ChartExportItem(string Text, string Tip, ICommand Command);
