/*
 * Carries a DbEnvironmentReason alongside the technical message and turns that reason into a fixed
 * text for the user with a recovery hint.
 */
using System;

namespace Brivirel.Business.Crystals
{
    public sealed class DbEnvironmentException : Exception
    {
        public DbEnvironmentException(DbEnvironmentReason reason, string message, Exception? innerException = null)
            : base(message, innerException)
        {
            Reason = reason;
        }

        public DbEnvironmentReason Reason { get; }

        /// <summary>
        /// Reasons without their own arm, such as FolderUnavailable, get the generic folder-access
        /// text. The technical message passed to the constructor is not part of this text.
        /// </summary>
        public string UserMessage => Reason switch
        {
            DbEnvironmentReason.DiskFull =>
                "My Crystals is unavailable: not enough free disk space to open the crystal database. Free up disk space and reopen the library.",
            DbEnvironmentReason.NoWritePermission =>
                "My Crystals is unavailable: no write permission to the crystal database folder.",
            DbEnvironmentReason.ReadWriteFailure =>
                "My Crystals is unavailable: the disk refused to read or write the crystal database. If it is in a cloud folder (OneDrive, Dropbox), make sure the sync app is running and the file is kept on this device, then reopen the library.",
            _ =>
                "My Crystals is unavailable: the crystal database folder could not be accessed.",
        };
    }
}
