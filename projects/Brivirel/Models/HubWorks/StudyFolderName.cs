using Pelrenia.Workspace;

namespace Brivirel.Models.HubWorks
{
    /// <summary>
    /// The study folder (pelrenia-study) of a project or experiment: not a library entry, and its
    /// conversations stay private when the entry is copied or exported.
    /// </summary>
    public static class StudyFolderName
    {
        public static bool IsStudyFolder(string folder) =>
            StudyFolders.IsStudyName(Path.GetFileName(Path.TrimEndingDirectorySeparator(folder)));

        /// <summary>Copies the study folder of source into destination, without its conversations.</summary>
        public static void CopyWithoutPrivate(string source, string destination)
        {
            string study = Path.Combine(source, StudyFolders.Name);
            if (!Directory.Exists(study))
                return;
            string private_ = Path.Combine(study, StudyFolders.ConversationsFolder);
            foreach (string file in Directory.GetFiles(study, "*", SearchOption.AllDirectories))
            {
                if (file.StartsWith(private_ + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    continue;
                string target = Path.Combine(destination, StudyFolders.Name, Path.GetRelativePath(study, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(file, target, true);
            }
        }

        /// <summary>Deletes the conversations of the study folder in a copied folder.</summary>
        public static void RemovePrivateFromCopy(IWorkStorageService workStorage, string folder) =>
            workStorage.DeleteDirectoryRecursive(Path.Combine(folder, StudyFolders.Name, StudyFolders.ConversationsFolder));
    }
}
