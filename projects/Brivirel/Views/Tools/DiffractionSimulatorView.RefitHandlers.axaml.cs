/*
 * Event handlers that keep the simulator's layout in step with its size. Size and visibility
 * changes on either the right area or its content all funnel into FitRightColumn, so the column is
 * refit whichever one changes. Resizing the pattern area scales the difference chart, and resizing
 * the Argand area reruns FitArgand.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Brivirel.CustomControls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView.Avalonia;
using Pelrenia.CIF;
using Pelrenia.Toolbox.Equations;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Controls.Primitives;
using Brivirel.ViewModels.Diffractogram;
using Brivirel.Views.ToolWindows;
using Brivirel.ViewModels.Main;
using Brivirel.ViewModels.Reporting;
using Pelrenia.Toolbox.Crystal;

namespace Brivirel.Views.Tools;

public partial class DiffractionSimulatorView : UserControl
{
    private void OnRightAreaSizeChanged(object sender, SizeChangedEventArgs args)
    {
        FitRightColumn();
    }

    private void OnRightContentSizeChanged(object sender, SizeChangedEventArgs args)
    {
        FitRightColumn();
    }

    private void OnRightAreaPropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Only visibility changes trigger a refit; other property changes pass through without
        // rerunning the fit.
        if (e.Property == Visual.IsVisibleProperty)
        {
            FitRightColumn();
        }
    }

    private void OnRightContentPropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == Visual.IsVisibleProperty)
        {
            FitRightColumn();
        }
    }

    private void OnPatternAreaSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The chart takes a fixed share of the pattern area's new height, but never drops below
        // DifferenceMinimum when the area is small.
        differenceChart.Height = Math.Max(DifferenceMinimum, e.NewSize.Height * DifferenceShare);
    }

    private void OnArgandSizeChanged(object sender, SizeChangedEventArgs args)
    {
        FitArgand();
    }

    private void TakeOverDetachedWindows()
    {
        // Calls TakeOverWindow on all four detached windows in turn: structure, pattern, Argand,
        // then acquisition.
        structureWindow.TakeOverWindow();
        patternWindow.TakeOverWindow();
        argandWindow.TakeOverWindow();
        acquisitionWindow.TakeOverWindow();
    }
}
