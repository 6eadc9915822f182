using System.Threading;

namespace Brivirel.ViewModels.Pelrenia;

/// <summary>
///   The latest unwritten editor text for an Inscription path.
/// </summary>
public sealed record InscriptionSaveRequest( string Text, string FilePath );

/// <summary>
///   Coalesces edits for one pump turn; an older snapshot never overwrites a newer one.
/// </summary>
public sealed class InscriptionSaveQueue
{
    private readonly Lock gate = new();
    /// <summary>
    /// Only the newest request is held: each Request replaces the last, so older snapshots are
    /// dropped, not queued.
    /// </summary>
    private InscriptionSaveRequest? pending;
    private InscriptionSaveRequest? written;

    public void Request( string? text, string? filePath )
    {
        // Null text or a blank path is ignored, leaving whatever was pending.
        if ( text == null || string.IsNullOrWhiteSpace( filePath ) )
            return;

        using ( gate.EnterScope() )
            pending = new InscriptionSaveRequest( text, filePath );
    }

    /// <summary>
    ///   True while a snapshot under a live path has not been confirmed written.
    /// </summary>
    public bool HasUnsaved
    {
        get
        {
            using ( gate.EnterScope() )
                return IsUnsaved();
        }
    }

    public InscriptionSaveRequest? TakeTurn( string? activeFilePath )
    {
        using ( gate.EnterScope() )
        {
            if ( !IsUnsaved() )
                return null;

            // A pending snapshot for a file that is no longer active is discarded rather than
            // written under the wrong path.
            if ( !string.Equals( pending!.FilePath, activeFilePath, StringComparison.OrdinalIgnoreCase ) )
            {
                pending = null;
                return null;
            }

            // The request stays pending until MarkWritten stores that same instance; the record
            // compares by value, so a later request with equal text and path also counts as saved.
            return pending;
        }
    }

    public void MarkWritten( InscriptionSaveRequest request )
    {
        ArgumentNullException.ThrowIfNull( request );
        using ( gate.EnterScope() )
            written = request;
    }

    public void Reset( string? text, string? filePath )
    {
        using ( gate.EnterScope() )
        {
            if ( text == null || string.IsNullOrWhiteSpace( filePath ) )
            {
                pending = null;
                written = null;
                return;
            }

            // Both slots hold the same instance, so after a reset nothing counts as unsaved until
            // a new Request differs.
            pending = written = new InscriptionSaveRequest( text, filePath );
        }
    }

    private bool IsUnsaved() => pending is not null && pending != written;
}
