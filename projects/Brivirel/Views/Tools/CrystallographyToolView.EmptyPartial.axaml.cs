using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Brivirel.ViewModels.Tools;
using ReactiveUI;

namespace Brivirel.Views.Tools;

public partial class CrystallographyToolView : UserControl
{
    
}
