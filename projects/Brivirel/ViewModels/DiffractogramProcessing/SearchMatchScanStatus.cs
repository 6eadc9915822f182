using System;
using System.Globalization;
using global::Pelrenia.SearchMatch.Contracts;
using BaseLibrary;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Scan progress to the status banner, marshalled to the UI thread per report; a no-op once
/// closed, so late reports never overwrite a finished status.
/// </summary>
internal sealed class SearchMatchScanStatus : IProgress<SearchMatchProgress>
{
    private readonly IUIThreadServices uiThread;
    private readonly Action<string> setStatus;
    /// <summary>
    /// The flag is volatile because reports can arrive from scan threads while Close runs on
    /// another thread.
    /// </summary>
    private volatile bool closed;

    public SearchMatchScanStatus(IUIThreadServices uiThread, Action<string> setStatus)
    {
        this.uiThread = uiThread ?? throw new ArgumentNullException(nameof(uiThread));
        this.setStatus = setStatus ?? throw new ArgumentNullException(nameof(setStatus));
    }

    public void Close() => this.closed = true;

    public void Report(SearchMatchProgress value)
    {
        // The flag is checked twice: here to skip marshalling, and again on the UI thread, because
        // Close can happen between the report and its dispatch.
        if (this.closed)
        {
            return;
        }

        var text = Text(value);
        // The dispatch is not awaited, so the scan is never blocked on the UI thread.
        _ = this.uiThread.RunOnUIThreadAsync(() =>
        {
            if (!this.closed)
            {
                this.setStatus(text);
            }
        });
    }

    /// <summary>The banner text of one progress report: a count alone, or a "done / total" bar.</summary>
    internal static string Text(SearchMatchProgress value) => value.Total is { } total
        ? $"Scanning COD: {value.Scanned.ToString("N0", CultureInfo.InvariantCulture)} / {total.ToString("N0", CultureInfo.InvariantCulture)}…"
        : $"Scanning COD: {value.Scanned.ToString("N0", CultureInfo.InvariantCulture)}…";
}
