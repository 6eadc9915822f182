namespace Brivirel.Business.Files
{
    /// <summary>
    /// Translates shared-file I/O failures into a calm, specific message when the
    /// failure is really a user file held by another application — the Excel-in-use
    /// case. Anything unrecognised returns false so the caller keeps existing behavior.
    /// </summary>
    public static class UserFileInUse
    {
        /// <summary>
        /// Windows HRESULT for a sharing violation: the file is open in another program
        /// and cannot be shared for the requested read.
        /// </summary>
        public const int HResultSharingViolation = unchecked((int)0x80070020);

        /// <summary>
        /// Windows HRESULT for a locked file region: another process holds a lock over
        /// the part of the file being read.
        /// </summary>
        public const int HResultLockViolation = unchecked((int)0x80070021);

        /// <summary>
        /// First line of the shown text; the matched file name is added on the next line.
        /// </summary>
        public const string Message =
            "A file could not be imported because another program has it open. " +
            "Close the file in the other program and try again.";

        /// <summary>
        /// Returns true when the failure chain shows a lock/sharing conflict on one of
        /// the tracked user work files, and supplies a display message naming it.
        /// </summary>
        public static bool TryGetMessage(
            System.Exception exception,
            System.Collections.Generic.IReadOnlyCollection<string> userFiles,
            [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string userMessage)
        {
            userMessage = null;

            // With no tracked files nothing can match, so the chain is not searched.
            if (userFiles == null || userFiles.Count == 0)
                return false;

            // Searches from depth zero; only a file named in the failing I/O message counts.
            string matchedName = Find(exception, userFiles, 0);

            if (matchedName == null)
                return false;

            // Only the file name is shown, e.g. C:\work\data.xlsx appears as data.xlsx.
            userMessage = Message + System.Environment.NewLine + System.IO.Path.GetFileName(matchedName);
            return true;
        }

        private static string Find(
            System.Exception ex,
            System.Collections.Generic.IReadOnlyCollection<string> userFiles,
            int depth)
        {
            // Caps recursion at eleven levels so a deep or cyclic inner chain still ends.
            if (ex == null || depth > 10)
                return null;

            // Only the two lock HRESULTs count; other I/O errors stay unrecognised.
            if (ex is System.IO.IOException ioException
                && (ioException.HResult == HResultSharingViolation || ioException.HResult == HResultLockViolation))
            {
                // Match is a case-insensitive substring of the message; blank entries are skipped
                // because they would match anything.
                return System.Linq.Enumerable.FirstOrDefault(
                    userFiles,
                    file => !string.IsNullOrWhiteSpace(file)
                        && ioException.Message.Contains(file, System.StringComparison.OrdinalIgnoreCase));
            }

            // Every inner exception is searched, and the first match wins.
            if (ex is System.AggregateException aggregateException)
            {
                foreach (System.Exception inner in aggregateException.InnerExceptions)
                {
                    string found = Find(inner, userFiles, depth + 1);

                    if (found != null)
                        return found;
                }

                // An aggregate returns here without also following its own InnerException.
                return null;
            }

            return Find(ex.InnerException, userFiles, depth + 1);
        }
    }
}
