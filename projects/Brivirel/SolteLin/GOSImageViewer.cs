/*
 * An image control driven by a file path. Every change of FilePath disposes and clears the current
 * bitmap before trying to load the new file. A missing path, or a file that fails to load,
 * therefore leaves the viewer empty rather than showing the previous image.
 */
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace SolteLin
{
    /// <summary>Shows the image file at FilePath, shrunk to fit; nothing when it is missing or not an image.</summary>
    public class GOSImageViewer : UserControl
    {
        public static readonly StyledProperty<string?> FilePathProperty =
            AvaloniaProperty.Register<GOSImageViewer, string?>(nameof(FilePath));

        public string? FilePath { get => GetValue(FilePathProperty); set => SetValue(FilePathProperty, value); }

        /// <summary>
        /// DownOnly shrinks large images to fit but never enlarges small ones.
        /// </summary>
        private readonly Image image = new() { Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly };

        public GOSImageViewer()
        {
            Content = image;
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            // All other properties are handled by the base class only.
            if (change.Property != FilePathProperty)
                return;

            (image.Source as Bitmap)?.Dispose();
            // The old bitmap is disposed first, and the Source is cleared before any early return.
            image.Source = null;
            if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
                return;
            try
            {
                // Loading happens synchronously on the thread that set FilePath.
                image.Source = new Bitmap(FilePath);
            }
            catch (System.Exception ex) when (ex is IOException or System.ArgumentException or System.NotSupportedException or System.UnauthorizedAccessException)
            {
                // A file that cannot be decoded shows nothing.
            }
        }
    }
}
