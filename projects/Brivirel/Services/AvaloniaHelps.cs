using Avalonia.Threading;

namespace Brivirel.Services;

/// <summary>
/// Provides Helper methods for Avalonia Controls
/// </summary>
internal static class AvaloniaHelps
{
    /// <summary>
    /// Keeps the specified control invisible until it has stopped changing its size for the specified amount of time
    /// </summary>
    /// <param name="control">Specifies the affected Control</param>
    /// <param name="timeLapse">Specifies the amount of time between two change events in milliseconds. (Default set to 500 milliseconds. Optional)</param>
    public static void ControlChangingSize(Avalonia.Controls.Control control, int timeLapse = 500)
    {
        // Each call attaches new handlers, so calling twice on one control adds a second timer.
        if (control is null) return;

        // ApplicationIdle priority lets the tick wait until pending layout and input work are
        // done.
        DispatcherTimer timer = new(DispatcherPriority.ApplicationIdle)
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

        // Each Bounds change hides the control and restarts the timer, so it reappears only after
        // timeLapse ms with no further resizing; 500 ms by default.
        control.PropertyChanged += (sender, e) =>
        {
            if (e.Property.Name is "Bounds")
            {
                (sender as Avalonia.Controls.Control).IsVisible = false;

                timer.IsEnabled = true;
                timer.Stop();
                timer.Start();
            }
        };
    }
}
