using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;

namespace ElmeVex;

/// <summary>
/// The dialogs of <see cref="IDialogService"/> on the window that is active: a FluentAvalonia content
/// dialog for messages, text entry and view models, the storage provider's pickers for files and
/// folders. Every call may come from any thread; the work runs on the UI thread.
/// </summary>
public class GOSDialogServices : IDialogService {
    private readonly FilePickerFallback pickerFallback = new();

    public Task<bool?> ConfirmDialog(string message, params string[] buttons)
        => OnUIThread(() => ShowDialog(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap }, null, buttons, null));

    public Task<bool?> FromViewModelDialog(object viewModel, string title, string[] buttons, byte[] background = null)
        // The content is the view model itself, so the application's data templates (the
        // ViewLocator) choose its view.
        => OnUIThread(() => ShowDialog(viewModel, title, buttons, background));

    public Task<string> GetOneEntryDialog(string message, string entry, string watermark, bool canSameInitialEntry, string[] buttons)
        => OnUIThread(async () => {
            var viewModel = new GetOneTextEntryViewModel(message, entry, watermark);
            bool? answer = await ShowDialog(new GetOneTextEntryView { DataContext = viewModel }, null, buttons, null, dialog => {
                if (canSameInitialEntry)
                    return;
                dialog.IsPrimaryButtonEnabled = viewModel.TextEntry != entry;
                viewModel.PropertyChanged += (_, e) => {
                    if (e.PropertyName == nameof(GetOneTextEntryViewModel.TextEntry))
                        dialog.IsPrimaryButtonEnabled = viewModel.TextEntry != entry;
                };
            });
            return answer == true ? viewModel.TextEntry : null;
        });

    public Task<string[]> OpenFile(Tuple<List<string>, string>[] types, bool multiple = false, string initialFolder = null, string initialFile = null)
        => OnUIThread(async () => {
            IStorageProvider storage = Owner()?.StorageProvider;
            if (storage is null)
                return Array.Empty<string>();

            IStorageFolder start = await pickerFallback.ResolveStartLocationAsync(storage, initialFolder);
            FilePickerOpenOptions Options(IStorageFolder folder) => new() {
                AllowMultiple = multiple,
                FileTypeFilter = FileTypes(types),
                SuggestedStartLocation = folder,
                SuggestedFileName = initialFile
            };
            // The second try leaves the start folder out, the one a native picker may refuse.
            return await pickerFallback.OpenAsync(
                async () => LocalPaths(await storage.OpenFilePickerAsync(Options(start))),
                async () => LocalPaths(await storage.OpenFilePickerAsync(Options(null))));
        });

    public Task<string> SaveFile(Tuple<List<string>, string>[] types, bool anyExtension = false, string initialFolder = null, string defaultFileName = null)
        => OnUIThread(async () => {
            IStorageProvider storage = Owner()?.StorageProvider;
            if (storage is null)
                return null;

            IStorageFolder start = await pickerFallback.ResolveStartLocationAsync(storage, initialFolder);
            List<FilePickerFileType> choices = FileTypes(types);
            if (anyExtension)
                (choices ??= new()).Add(FilePickerFileTypes.All);
            FilePickerSaveOptions Options(IStorageFolder folder) => new() {
                FileTypeChoices = choices,
                // "*.png" gives "png"; a type list without a pattern gives no default.
                DefaultExtension = anyExtension ? null : choices?.FirstOrDefault()?.Patterns?.FirstOrDefault()?.TrimStart('*', '.'),
                SuggestedStartLocation = folder,
                SuggestedFileName = defaultFileName
            };
            string[] chosen = await pickerFallback.OpenAsync(
                async () => LocalPaths(new[] { await storage.SaveFilePickerAsync(Options(start)) }),
                async () => LocalPaths(new[] { await storage.SaveFilePickerAsync(Options(null)) }));
            return chosen.FirstOrDefault();
        });

    public Task<string> SelectFolder(string initialFolder = null)
        => OnUIThread(async () => {
            IStorageProvider storage = Owner()?.StorageProvider;
            if (storage is null)
                return null;

            IStorageFolder start = await pickerFallback.ResolveStartLocationAsync(storage, initialFolder);
            FolderPickerOpenOptions Options(IStorageFolder folder) => new() { SuggestedStartLocation = folder };
            string[] chosen = await pickerFallback.OpenAsync(
                async () => LocalPaths(await storage.OpenFolderPickerAsync(Options(start))),
                async () => LocalPaths(await storage.OpenFolderPickerAsync(Options(null))));
            return chosen.FirstOrDefault();
        });

    /// <summary>
    /// Buttons one, two and three become the dialog's primary, secondary and close buttons; the
    /// primary answers true, the secondary false, the close button, Escape or no button null.
    /// </summary>
    private static async Task<bool?> ShowDialog(object content, string title, string[] buttons, byte[] background, Action<FAContentDialog> setup = null) {
        var dialog = new FAContentDialog {
            Title = title,
            Content = content,
            PrimaryButtonText = ButtonAt(buttons, 0),
            SecondaryButtonText = ButtonAt(buttons, 1),
            CloseButtonText = ButtonAt(buttons, 2),
            DefaultButton = FAContentDialogButton.Primary
        };
        if (BackgroundBrush(background) is { } brush)
            dialog.Background = brush;
        setup?.Invoke(dialog);

        TopLevel owner = Owner();
        FAContentDialogResult result = owner is null ? await dialog.ShowAsync() : await dialog.ShowAsync(owner);
        return result switch {
            FAContentDialogResult.Primary => true,
            FAContentDialogResult.Secondary => false,
            _ => null
        };
    }

    // An empty text hides the button.
    private static string ButtonAt(string[] buttons, int index)
        => buttons is not null && index < buttons.Length ? buttons[index] ?? string.Empty : string.Empty;

    private static IBrush BackgroundBrush(byte[] color) => color?.Length switch {
        4 => new SolidColorBrush(Color.FromArgb(color[0], color[1], color[2], color[3])),
        3 => new SolidColorBrush(Color.FromRgb(color[0], color[1], color[2])),
        _ => null
    };

    /// <summary>"*.cif", ".cif" and "cif" all become the patterns "*.cif" and "*.CIF" (the GTK picker matches case-sensitively);
    /// no types means every file.</summary>
    private static List<FilePickerFileType> FileTypes(Tuple<List<string>, string>[] types)
        => types?.Where(type => type is not null).Select(type => new FilePickerFileType(type.Item2) {
            Patterns = type.Item1?.Select(extension => extension.StartsWith('*') ? extension
                                                     : extension.StartsWith('.') ? "*" + extension
                                                     : "*." + extension)
                                  .SelectMany(pattern => new[] { pattern, pattern.ToLowerInvariant(), pattern.ToUpperInvariant() }).Distinct().ToList()
        }).ToList();

    // Items that have no local path (a cancelled save gives null) are left out.
    private static string[] LocalPaths(IEnumerable<IStorageItem> items)
        => items?.Where(item => item is not null).Select(item => item.TryGetLocalPath()).Where(path => !string.IsNullOrEmpty(path)).ToArray()
           ?? Array.Empty<string>();

    /// <summary>The active window, else the main window, else the single view's top level.</summary>
    private static TopLevel Owner() => Application.Current?.ApplicationLifetime switch {
        IClassicDesktopStyleApplicationLifetime desktop => desktop.Windows.FirstOrDefault(window => window.IsActive) ?? desktop.MainWindow,
        ISingleViewApplicationLifetime single => TopLevel.GetTopLevel(single.MainView),
        _ => null
    };

    private static Task<T> OnUIThread<T>(Func<Task<T>> work)
        => Dispatcher.UIThread.CheckAccess() ? work() : Dispatcher.UIThread.InvokeAsync(work);
}
