using System.Reactive.Linq;
using Brivirel.Business.Files;
using Pelrenia.Workspace;

namespace Brivirel.ViewModels.Pelrenia;

/// <summary>
///   Watches the open Inscription file and decides what happens when it changes under the editor.
/// </summary>
public sealed class InscriptionSyncController : IDisposable
{
    private readonly IInscriptionFileWatcher? watcher;
    private readonly IEditorPresence? presence;
    private readonly IWorkfileWriteGate? gate;
    private readonly TimeSpan gateTimeout;
    private readonly Func<string, string?> readDisk;
    private readonly Action<string, string> backupOverwritten;
    private string? file;
    private string? announced;
    private string? closedFile;
    private string? closedKnownText;

    /// <param name="readDisk">The file as it reads right now, or <c>null</c> when it cannot be read.</param>
    /// <param name="backupOverwritten">
    ///   Keeps the disk text the editor is about to overwrite: where it lands, and that the directory exists,
    ///   are the caller's business, not this controller's.
    /// </param>
    public InscriptionSyncController( IInscriptionFileWatcher? watcher, IEditorPresence? presence, IWorkfileWriteGate? gate, TimeSpan? gateTimeout = null,
        Func<string, string?>? readDisk = null, Action<string, string>? backupOverwritten = null )
    {
        this.watcher = watcher;
        this.presence = presence;
        this.gate = gate;
        this.gateTimeout = gateTimeout ?? WorkfileWriteGate.DefaultTimeout;
        this.readDisk = readDisk ?? ReadDisk;
        this.backupOverwritten = backupOverwritten ?? BackupToAgentFolder;
    }

    /// <summary>
    ///   Changes to the watched file. Raised from the watcher's own thread.
    /// </summary>
    public IObservable<ExternalInscriptionChange> Changes => watcher?.Changes ?? Observable.Never<ExternalInscriptionChange>();

    /// <summary>
    ///   The disk text waiting behind a conflict, when there is one.
    /// </summary>
    public string? PendingExternalText { get; private set; }

    /// <summary>
    ///   True while the disk holds text the editor has not agreed to.
    /// </summary>
    public bool HasConflict => PendingExternalText != null;

    /// <summary>
    ///   Starts watching an Inscription the editor has just opened.
    /// </summary>
    /// <param name="knownText">What the editor now shows, so the file's own write-back does not read as a change.</param>
    public void Open( string inscriptionFile, string knownText )
    {
        ArgumentException.ThrowIfNullOrWhiteSpace( inscriptionFile );

        // Closing first withdraws the old presence and records the previous file as the last
        // closed one, which Write still checks for conflicts.
        Close();

        // With no watcher the file is not recorded, so IsWatching stays false and writes skip the
        // conflict check.
        if ( watcher == null )
            return;

        file = inscriptionFile;
        watcher.Watch( inscriptionFile, knownText );

        string? directory = Path.GetDirectoryName( inscriptionFile );
        if ( presence != null && !string.IsNullOrWhiteSpace( directory ) )
        {
            presence.Announce( directory );
            announced = directory;
        }
    }

    /// <summary>
    ///   Follows the Inscription the editor has just loaded, taking what the disk holds as known; a blank path
    ///   stops following.
    /// </summary>
    public void WatchInscription( string? inscriptionFile )
    {
        if ( string.IsNullOrWhiteSpace( inscriptionFile ) )
        {
            Close();
            return;
        }

        Open( inscriptionFile, readDisk( inscriptionFile ) ?? string.Empty );
    }

    /// <summary>
    ///   Stops watching; the editor has nothing open to overwrite.
    /// </summary>
    public void Close()
    {
        if ( announced != null )
        {
            presence?.Withdraw( announced );
            announced = null;
        }

        if ( file != null )
        {
            closedFile = file;
            // Keeps the text last seen for the closed file so a later save to it can still be
            // refused when the disk moved.
            closedKnownText = watcher!.LastKnownText;
        }

        watcher?.Unwatch();
        file = null;
        PendingExternalText = null;
    }

    /// <summary>
    ///   Reads the file under the shared edit gate — Pelrenia can be saving or pressing its own PIOs into the
    ///   very same Workfile at this moment.
    /// </summary>
    /// <returns>
    ///   <paramref name="read"/>'s result.
    /// </returns>
    public T? Load<T>( string inscriptionFile, Func<T?> read )
    {
        ArgumentNullException.ThrowIfNull( read );

        string? directory = Path.GetDirectoryName( inscriptionFile );
        if ( gate == null || string.IsNullOrWhiteSpace( directory ) )
            return read();

        // Reading goes ahead even when the gate could not be taken in time, since TryEnter's empty
        // result is only disposed.
        using ( gate.TryEnter( directory, gateTimeout ) )
            return read();
    }

    /// <summary>
    ///   Saves under the shared edit gate — the other half of the write, since an unguarded save is what
    ///   corrupts the file Pelrenia is reading.
    /// </summary>
    /// <remarks>
    ///   <para>
    ///     <paramref name="write"/> is given the live Inscription path. The clean write-back happens inside the
    ///     gate as well, so that between "the editor's text is written" and "the file's own changes are
    ///     ignored" no save from Pelrenia can come in and be read as the student's — that is what
    ///     <see cref="InscriptionReloadDecision.Ignore"/> has to mean.
    ///   </para>
    ///   <para>
    ///     Overwriting text the editor never showed is refused as <see cref="InscriptionWriteOutcome.Conflict"/>
    ///     (the disk text comes back through <paramref name="otherText"/>) unless <paramref name="force"/> — the
    ///     Keep/Take choice is the causeless-loss rule. Checked for the open file and for the one just closed:
    ///     closing does not end the rule, redirecting to a new Workfile does.
    ///   </para>
    /// </remarks>
    public InscriptionWriteOutcome Write( string inscriptionFile, string text,
        Func<string, bool> write, out string? otherText, bool force = false )
    {
        ArgumentNullException.ThrowIfNull( write );
        otherText = null;

        string? directory = Path.GetDirectoryName( inscriptionFile );
        if ( gate == null || string.IsNullOrWhiteSpace( directory ) )
            return WriteMarked( inscriptionFile, text, write );

        using IDisposable? held = gate.TryEnter( directory, gateTimeout );
        // The gate could not be taken within the timeout, so nothing is read or written and the
        // caller may retry.
        if ( held == null )
            return InscriptionWriteOutcome.Busy;

        // Conflict checks apply only to the open file or the last closed one; any other path is
        // written straight away.
        bool watched = IsWatching( inscriptionFile );
        if ( watched || IsLastClosed( inscriptionFile ) )
        {
            string? knownText = watched ? watcher!.LastKnownText : closedKnownText;

            string? disk;
            try
            {
                disk = readDisk( inscriptionFile );
            }
            catch ( IOException )
            {
                // A read that fails with an I/O error is treated as the file being in use, not as
                // a conflict.
                return InscriptionWriteOutcome.Busy;
            }

            if ( !InscriptionReloadPolicy.CanWrite( disk, knownText ) )
            {
                otherText = disk;
                if ( !force )
                    return InscriptionWriteOutcome.Conflict;

                // When the disk already holds the text being written, nothing is lost, so no
                // backup is made and no other text is reported.
                if ( InscriptionReloadPolicy.SameText( disk, text ) )
                    otherText = null;
                else
                {
                    try
                    {
                        // The disk text is backed up before it is overwritten; if the backup
                        // cannot be made the save is refused rather than losing that text.
                        backupOverwritten( inscriptionFile, disk! );
                    }
                    catch ( Exception ex ) when ( ex is IOException or UnauthorizedAccessException )
                    {
                        return InscriptionWriteOutcome.Busy;
                    }
                }
            }
        }

        // Runs while the gate is still held, so the own-write marker and the write happen before
        // anyone else can save.
        return WriteMarked( inscriptionFile, text, write );
    }

    /// <summary>
    ///   Where an overwritten disk text is kept: under <c>.pelrenia-agent</c>, beside the file rather than
    ///   inside it.
    /// </summary>
    public static string AgentBackupPath( string inscriptionFile ) =>
        Path.Combine( Path.GetDirectoryName( inscriptionFile )!, ".pelrenia-agent",
            "Workfile.sin.bak" );

    private static void BackupToAgentFolder( string inscriptionFile, string text )
    {
        string target = AgentBackupPath( inscriptionFile );
        Directory.CreateDirectory( Path.GetDirectoryName( target )! );
        new PropertiesFile().WriteText( target, text );
    }

    /// <summary>
    ///   Marks the editor's own write first, so the file's change notification cannot be read as the outside
    ///   world asking to be reloaded with the text the student just saved.
    /// </summary>
    private InscriptionWriteOutcome WriteMarked( string inscriptionFile, string text, Func<string, bool> write )
    {
        bool watched = IsWatching( inscriptionFile );
        string? previous = watched ? watcher!.LastKnownText : null;

        // Marked before the write so a change notification raised during the write already matches
        // the known text.
        if ( watched )
            watcher!.MarkOwnWrite( text );

        if ( write( text ) )
        {
            // Advances the closed file's known text so a second save to it is not refused as a
            // conflict with the first.
            if ( !watched && IsLastClosed( inscriptionFile ) )
                closedKnownText = text;

            return InscriptionWriteOutcome.Written;
        }

        // On a failed write the marker goes back to the earlier text, so a real outside change is
        // not mistaken for the editor's own.
        if ( watched && previous != null )
            watcher!.MarkOwnWrite( previous );

        return InscriptionWriteOutcome.Failed;
    }

    /// <summary>
    ///   Decides what to do with a change to the watched file.
    /// </summary>
    public InscriptionReloadDecision Decide( ExternalInscriptionChange change, bool editorDirty, bool runActive,
        string? editorText )
    {
        ArgumentNullException.ThrowIfNull( change );

        // A change for a file no longer followed is not the editor's text, so it is never applied.
        if ( !IsWatching( change.FilePath ) )
            return InscriptionReloadDecision.Ignore;

        // An unresolved conflict counts as unsaved edits, so a further outside change also waits
        // instead of replacing the editor text.
        InscriptionReloadDecision decision = InscriptionReloadPolicy.Decide( editorDirty || HasConflict, runActive,
            change.Text, editorText );

        switch ( decision )
        {
            case InscriptionReloadDecision.Reload:
            case InscriptionReloadDecision.Ignore:
                // The applied text becomes the known text, so its own notification is not raised
                // again as a change.
                watcher?.MarkOwnWrite( change.Text );
                PendingExternalText = null;
                break;

            case InscriptionReloadDecision.ConflictKeepEditor:
                PendingExternalText = change.Text;
                break;
        }

        return decision;
    }

    /// <summary>
    ///   What the Inscription file holds now when that differs from what the editor was last shown — for when
    ///   the editor is about to overwrite text it does not know about, and the watcher's notification is
    ///   somewhere behind it in the pump queue.
    /// </summary>
    public ExternalInscriptionChange? DiskChangeSinceKnown()
    {
        string? path = file;
        if ( watcher == null || path == null )
            return null;

        string? current;
        try
        {
            current = readDisk( path );
        }
        catch ( IOException )
        {
            return null;
        }

        // A missing file gives no change; only readable text that differs from the known text is
        // reported.
        if ( current != null && !InscriptionReloadPolicy.SameText( current, watcher.LastKnownText ) )
            return new ExternalInscriptionChange( path, current, DateTime.UtcNow, false );

        return null;
    }

    /// <summary>
    ///   True when the file on disk already holds what the editor is about to write — a save after copying an
    ///   example backs the same text, and the writer must not call that a causeless loss.
    /// </summary>
    public bool EditorHasDiskText( string? inscriptionFile, string editorText )
    {
        if ( string.IsNullOrWhiteSpace( inscriptionFile ) || !IsWatching( inscriptionFile ) )
            return false;

        string? disk;
        try
        {
            disk = readDisk( inscriptionFile );
        }
        catch ( IOException )
        {
            return false;
        }

        // A missing or unreadable file never counts as holding the editor's text.
        return disk != null && InscriptionReloadPolicy.SameText( disk, editorText );
    }

    /// <summary>
    ///   Reloads the waiting text into the editor. The caller re-seats the editor; this handles the watcher.
    /// </summary>
    public string? TakePendingExternalText()
    {
        string? text = PendingExternalText;
        // Marks the reloaded text as known before handing it back, so the editor's re-seat does
        // not read as a new outside change.
        if ( text != null )
            watcher?.MarkOwnWrite( text );

        PendingExternalText = null;
        return text;
    }

    /// <summary>
    ///   Keeps the editor's text when the disk file changed since the editor last looked — writes it back,
    ///   unless the disk moved again while the writer waited, in which case <paramref name="otherText"/> is
    ///   what is there now.
    /// </summary>
    public InscriptionWriteOutcome KeepEditorText( string inscriptionFile, string editorText, Func<string, bool> write,
        out string? otherText )
    {
        // Forced, so a disk change since the editor last looked is backed up and overwritten
        // rather than refused; Busy or Failed leave the conflict standing.
        InscriptionWriteOutcome outcome = Write( inscriptionFile, editorText, write, out otherText, force: true );

        if ( outcome == InscriptionWriteOutcome.Written )
            PendingExternalText = null;

        return outcome;
    }

    /// <summary>
    ///   Stops the watcher for good.
    /// </summary>
    public void Dispose()
    {
        Close();
        watcher?.Dispose();
    }

    /// <summary>
    ///   True when <paramref name="inscriptionFile"/> is the file the watcher is following, compared the way
    ///   the watcher itself normalises paths.
    /// </summary>
    public bool IsWatching( string inscriptionFile )
    {
        string? current = file;
        // Both paths are made full before comparing, ignoring case, so relative and differently
        // cased forms of one file match.
        return watcher != null && current != null &&
               string.Equals( Path.GetFullPath( current ), Path.GetFullPath( inscriptionFile ), StringComparison.OrdinalIgnoreCase );
    }

    private bool IsLastClosed( string inscriptionFile )
    {
        string? closed = closedFile;
        // Never true for the file being watched, so the open file always takes the watched branch.
        return closed != null && !IsWatching( inscriptionFile ) &&
               string.Equals( Path.GetFullPath( closed ), Path.GetFullPath( inscriptionFile ), StringComparison.OrdinalIgnoreCase );
    }

    private static string? ReadDisk( string path )
    {
        try
        {
            using FileStream stream = new(path, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete);
            using StreamReader reader = new(stream, detectEncodingFromByteOrderMarks: true);
            return reader.ReadToEnd();
        }
        catch ( FileNotFoundException )
        {
            // A missing file or directory reads as null rather than failing; other I/O errors
            // still reach the caller.
            return null;
        }
        catch ( DirectoryNotFoundException )
        {
            return null;
        }
    }
}
