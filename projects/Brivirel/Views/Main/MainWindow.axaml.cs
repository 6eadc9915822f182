using System;
using Avalonia.Controls;
using BaseLibrary.DependencyInjection;
using Brivirel.ViewModels.Main;
using SolteLin;

namespace Brivirel.Views.Main;

/// <summary>
/// The desktop window. Its WindowState and the view model's int WindowState (0 normal, 1 minimized,
/// 2 maximized, 3 full screen) follow each other, so the saved state is restored and kept; the
/// notification control registered by AppBootstrappers is placed at its top right.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();

        // The same instance the notification feed writes to; a restart keeps it in this window.
        if (Locator.ConstantContainer.Resolve<GOSNotificationControl>() is { Parent: null } notifications)
            notificationHost.Child = notifications;

        PropertyChanged += (_, e) =>
        {
            if (e.Property == WindowStateProperty && DataContext is MainWindowViewModel vm)
                vm.WindowState = ToIndex(WindowState);
        };
        DataContextChanged += (_, _) =>
        {
            if (DataContext is MainWindowViewModel vm)
                vm.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(MainWindowViewModel.WindowState) && ToIndex(WindowState) != vm.WindowState)
                        WindowState = FromIndex(vm.WindowState);
                };
        };
    }

    private static int ToIndex(WindowState state) => state switch
    {
        Avalonia.Controls.WindowState.Minimized => 1,
        Avalonia.Controls.WindowState.Maximized => 2,
        Avalonia.Controls.WindowState.FullScreen => 3,
        _ => 0
    };

    private static WindowState FromIndex(int index) => index switch
    {
        1 => Avalonia.Controls.WindowState.Minimized,
        2 => Avalonia.Controls.WindowState.Maximized,
        3 => Avalonia.Controls.WindowState.FullScreen,
        _ => Avalonia.Controls.WindowState.Normal
    };
}
