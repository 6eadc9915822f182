using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using GOSBaseInsection.InsectionParameter;
using GOSBaseInsection.InsectionTool;
using Brivirel.ViewModels.Tools;
using ReactiveUI;

namespace Brivirel.Views.Tools;

public partial class CrystallographyToolView : UserControl
{
    
}
