namespace Brivirel.Business.Crystals;

/// <summary>
/// Reason why the database environment could not be used.
/// </summary>
public enum DbEnvironmentReason {
    /// <summary>The disk is full.</summary>
    DiskFull,

    /// <summary>No permission to write to the database location.</summary>
    NoWritePermission,

    /// <summary>The database folder is not available.</summary>
    FolderUnavailable,

    /// <summary>Reading or writing the database failed.</summary>
    ReadWriteFailure,
}
