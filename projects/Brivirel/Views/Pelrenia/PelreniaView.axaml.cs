using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Pelrenia;
using System;
using System.Linq;
using Avalonia.VisualTree;
using Brivirel.Converters;

namespace Brivirel.Views.Pelrenia;



public partial class PelreniaView : UserControlViewModelInterface<PelreniaViewModel> {
    public PelreniaView()
    {
        InitializeComponent();
    }

    
    /// <summary>
    /// Typing counts as editor input unless the event came from inside a PelreniaTerminalErrorView;
    /// a source that is not a Visual, including null, is always reported as typing.
    /// </summary>
    public static void RouteKeyDown(object? source, Action editorTyped) {
        if (!(source is Visual visual && visual.GetSelfAndVisualAncestors().OfType<PelreniaTerminalErrorView>().Any())) {
            editorTyped();
        }
    }
    
    void TextBox_KeyDown(object? sender, KeyEventArgs e) {
        RouteKeyDown(e.Source, () => vm?.EditorTyped());
    }

    /// <summary>
    /// Forwards each grid Bounds change so the view model holds the area's current width and
    /// height.
    /// </summary>
    void OnMainGridPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e) {
        if (e.Property.Name == "Bounds") {
            vm.MainGridWidth = ((Rect)e.NewValue!).Width;
            vm.MainGridHeigh = ((Rect)e.NewValue!).Height;
        }
    }
}
