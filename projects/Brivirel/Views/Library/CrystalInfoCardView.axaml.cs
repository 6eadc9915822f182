using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Brivirel.Views.Library;

/// <summary>
/// Карточка с краткой информацией о кристаллографическом объекте (COD).
/// </summary>
public partial class CrystalInfoCardView : UserControl
{
    /// <summary>
    /// Инициализирует карточку COD.
    /// </summary>
    public CrystalInfoCardView()
    {
        // With loadXaml defaulting to true, this always loads the paired .axaml, which creates the
        // scroll view, field grid, atom table and reference section.
        this.InitializeComponent();
    }
}
