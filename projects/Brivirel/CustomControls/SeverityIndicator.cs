using Avalonia;
using Avalonia.Controls;
using Brivirel.Models.Results;

namespace Brivirel.CustomControls;

/// <summary>
/// A severity shown as the coloured mark of the results tables (SeverityColumn): nothing for none.
/// </summary>
public class SeverityIndicator : ContentControl
{
    public static readonly StyledProperty<SeverityLevel> LevelProperty =
        AvaloniaProperty.Register<SeverityIndicator, SeverityLevel>(nameof(Level));

    static SeverityIndicator()
    {
        LevelProperty.Changed.AddClassHandler<SeverityIndicator>((indicator, _) => indicator.Content = SeverityColumn.Mark(indicator.Level));
    }

    public SeverityLevel Level { get => GetValue(LevelProperty); set => SetValue(LevelProperty, value); }
}
