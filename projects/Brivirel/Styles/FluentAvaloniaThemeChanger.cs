using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using FluentAvalonia.Styling;

namespace Brivirel.Styles
{
    /// <summary>
    /// Switches the application's theme on the FluentAvalonia theme: 'L' light, 'D' dark, 'H' high contrast,
    /// anything else ('S') follows the system. The project's own styles for the theme come from the
    /// collections registered as "theme" (by Type 'D'/'L') and "transparency" (solid or transparent panels);
    /// the one applied before is taken out of the application's styles and the new one put in.
    /// </summary>
    public sealed class FluentAvaloniaThemeChanger : IThemeChanger
    {
        private IThemeBase? appliedTheme;
        private IThemeBase? appliedTransparency;
        private Action? systemColorUpdate;

        private static Application? App => Application.Current;
        private static FluentAvaloniaTheme? FaTheme => App?.Styles.OfType<FluentAvaloniaTheme>().FirstOrDefault();

        public Task<bool> SetTheme(char type) => OnUI(() =>
        {
            if (App is not { } app)
                return false;
            if (FaTheme is { } fa)
                fa.PreferSystemTheme = type is not ('L' or 'D' or 'H');
            app.RequestedThemeVariant = type switch
            {
                'L' => ThemeVariant.Light,
                'D' => ThemeVariant.Dark,
                'H' => FluentAvaloniaTheme.HighContrastTheme,
                _ => ThemeVariant.Default
            };
            bool isDark = IsDark(app.ActualThemeVariant);
            appliedTheme = Swap(app, appliedTheme, Pick("theme", isDark ? 'D' : 'L', null));
            return isDark;
        });

        public Task SetTransparency(bool isTransparent, bool isAllTransparent, char themeType) => OnUI(() =>
        {
            if (App is not { } app)
                return false;
            char type = themeType is 'L' or 'D' ? themeType : IsDark(app.ActualThemeVariant) ? 'D' : 'L';
            // The exact variant when the collection holds it, else the solid one of that theme.
            IThemeBase? wanted = Pick("transparency", type, t => t.Transparency == isTransparent && (!isTransparent || t.isAllTransparent == isAllTransparent))
                ?? Pick("transparency", type, t => !t.Transparency);
            appliedTransparency = Swap(app, appliedTransparency, wanted);
            // The window follows the setting even where the theme has only its solid variant (Light): MainView draws the backdrop.
            bool transparent = isTransparent;
            // The settings are read before App builds the main window: they reach it once it stands.
            if (app.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: null } lifetime)
                Dispatcher.UIThread.Post(() => { if (lifetime.MainWindow is not null) SetTransparency(isTransparent, isAllTransparent, themeType); });
            if (app.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: { } window })
            {
                window.TransparencyLevelHint = transparent
                    ? [WindowTransparencyLevel.Mica, WindowTransparencyLevel.AcrylicBlur, WindowTransparencyLevel.Blur, WindowTransparencyLevel.Transparent]
                    : [WindowTransparencyLevel.None];
                // A solid window takes the theme's background again (a null Background stayed light after a switch to Dark).
                if (transparent)
                    window.Background = Brushes.Transparent;
                else
                    window.ClearValue(Window.BackgroundProperty);
            }
            return transparent;
        });

        public void SetAccentColor(byte[]? argb)
        {
            Dispatcher.UIThread.Post(() =>
            {
                if (FaTheme is not { } fa)
                    return;
                fa.CustomAccentColor = argb is { Length: 4 } ? Color.FromArgb(argb[0], argb[1], argb[2], argb[3]) : null;
                fa.PreferUserAccentColor = argb is null;
                // The accent applied here is the one the system colours are read from (the window's tint).
                systemColorUpdate?.Invoke();
            });
        }

        public void SubscribeSystemColorUpdate(Action systemColorUpdate)
        {
            this.systemColorUpdate = systemColorUpdate;
            if (App?.PlatformSettings is { } settings)
                settings.ColorValuesChanged += (_, _) => Dispatcher.UIThread.Post(systemColorUpdate);
        }

        public byte[] SystemAccentColor => Accent("SystemAccentColor");
        public byte[] SystemAccentColorLight1 => Accent("SystemAccentColorLight1");
        public byte[] SystemAccentColorLight2 => Accent("SystemAccentColorLight2");
        public byte[] SystemAccentColorLight3 => Accent("SystemAccentColorLight3");
        public byte[] SystemAccentColorDark1 => Accent("SystemAccentColorDark1");
        public byte[] SystemAccentColorDark2 => Accent("SystemAccentColorDark2");
        public byte[] SystemAccentColorDark3 => Accent("SystemAccentColorDark3");

        private static bool IsDark(ThemeVariant variant) =>
            variant == ThemeVariant.Dark || variant.InheritVariant is { } parent && IsDark(parent);

        private static byte[] Accent(string key)
        {
            object? value = null;
            if (App is { } app && Dispatcher.UIThread.CheckAccess())
                app.TryGetResource(key, app.ActualThemeVariant, out value);
            // Before the application exists (or off the UI thread) there is no colour to report.
            return value is Color c ? [c.A, c.R, c.G, c.B] : [];
        }

        private static IThemeBase? Pick(string collection, char type, Func<IThemeTransparencyBase, bool>? match) =>
            Locator.ConstantContainer.Resolve<IThemeCollectionProvider>(collection)?.GetAllThemes()
                .Where(t => t.Type == type && (match is null || t.Theme is IThemeTransparencyBase tt && match(tt)))
                .Select(t => t.Theme).FirstOrDefault();

        private static IThemeBase? Swap(Application app, IThemeBase? old, IThemeBase? wanted)
        {
            if (ReferenceEquals(old, wanted))
                return old;
            if (old is IStyle oldStyle)
                app.Styles.Remove(oldStyle);
            if (wanted is IStyle style)
                app.Styles.Add(style);
            return wanted;
        }

        private static Task<bool> OnUI(Func<bool> action) =>
            Dispatcher.UIThread.CheckAccess() ? Task.FromResult(action()) : Dispatcher.UIThread.InvokeAsync(action).GetTask();
    }
}
