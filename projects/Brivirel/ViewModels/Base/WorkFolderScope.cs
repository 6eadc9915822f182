/*
 * Decides whether a folder lies outside the works root by computing its path relative to that
 * root. Blank input counts as inside, and a path that GetRelativePath rejects counts as outside.
 */
using System;
using System.IO;

namespace Brivirel.ViewModels.Base
{
    /// <summary>
    /// Checks whether a file opened by another application belongs to the active works tree.
    /// </summary>
    public static class WorkFolderScope
    {
        public static bool IsOutsideLibrary(string folderWorks, string folder)
        {
            if (string.IsNullOrWhiteSpace(folderWorks) || string.IsNullOrWhiteSpace(folder))
                return false;

            string relative;
            try
            {
                relative = Path.GetRelativePath(folderWorks, folder);
            }
            catch (ArgumentException)
            {
                return true;
            }

            // Different roots leave the folder unchanged, and a climb above the root starts with
            // "..". For example, root "/w" and folder "/x/y" give "../x/y", which is outside.
            return relative == folder || relative == ".." ||
                relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) ||
                relative.StartsWith(".." + Path.AltDirectorySeparatorChar, StringComparison.Ordinal);
        }
    }
}
