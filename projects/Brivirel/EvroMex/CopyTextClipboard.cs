using Avalonia.Controls;
using Avalonia.Input.Platform;

namespace EvroMex;

/// <summary>
/// The clipboard of the window given by <see cref="SetTopLevel"/>; without one, copying does
/// nothing and reading gives empty text.
/// </summary>
public class CopyTextClipboard : ICopyTextClipboard
{
    private IClipboard? clipboard;

    public void SetTopLevel(object topLevel) => clipboard = TopLevel.GetTopLevel(topLevel as Avalonia.Visual)?.Clipboard;

    public async Task CopyToClipBoard(string message)
    {
        if (clipboard is not null)
            await clipboard.SetTextAsync(message);
    }

    public async Task<string> CopyFromClipBoard() => clipboard is null ? string.Empty : await clipboard.TryGetTextAsync() ?? string.Empty;

    public async Task<bool> IsTextInClipBoard() => !string.IsNullOrEmpty(await CopyFromClipBoard());
}
