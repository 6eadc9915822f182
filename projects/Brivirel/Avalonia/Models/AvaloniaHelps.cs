/*
 * Hides a control while its size keeps changing and shows it again once resizing has paused for
 * the given interval. Each call creates its own idle-priority timer and Bounds handler, so calling
 * it twice on the same control attaches a second pair.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using System;
namespace Avalonia.Models
{
    /// <summary>
    /// AVALONIA处理文件
    /// </summary>
    internal static class AvaloniaHelps
    {
        /// <summary>
        /// 控件改变尺寸时，隐藏
        /// </summary>
        /// <param name="control"></param>
        /// <param name="timeLapse"></param>
        public static void ControlChangingSize(Control control, int timeLapse = 500)
        {
            if (control == null)
            {
                return;
            }
            var timer = new DispatcherTimer(DispatcherPriority.ApplicationIdle)
            {
                Interval = TimeSpan.FromMilliseconds(timeLapse),
                IsEnabled = false
            };
            timer.Tick += (sender, e) =>
            {
                control.IsVisible = true;
                timer.Stop();
                timer.IsEnabled = false;
            };
            control.PropertyChanged += (sender, e) =>
            {
                if (e.Property.Name == "Bounds")
                {
                    (sender as Control).IsVisible = false;
                    timer.IsEnabled = true;
                    // Stop followed by Start restarts the countdown, so with 500 ms and Bounds
                    // changes at 0 and 300 ms the control reappears at about 800 ms.
                    timer.Stop();
                    timer.Start();
                }
            };

        }
    }
}
