using Avalonia.Controls;
using Avalonia.Layout;

using Viewer3D;
using Viewer3D.Avalonia;

namespace Brivirel.Views.Results.Reflection;

public partial class ReflectionExplorerView : UserControl
{
}
