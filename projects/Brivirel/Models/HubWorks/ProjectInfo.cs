using BaseLibrary;

namespace Brivirel.Models.HubWorks
{
    /// <summary>A project of the library: a folder of experiments under the Works folder.</summary>
    public class ProjectInfo : WorkInfoBase
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        public ProjectInfo() { }
        /// <summary>A new project whose folder will be made in folderParent.</summary>
        public ProjectInfo(string folderParent, IPoolCodeID PoolCodeID) : base(PoolCodeID)
        {
            temporaryFolder = Path.Combine(folderParent, CodeID);
            Start = DateTime.Now.Date;
        }
        public ProjectInfo(bool isCopying, string folder, IPoolCodeID PoolCodeID = null, IFileServices fileServices = null, IFileTXTIO fileTXTIO = null, IWorkStorageService workStorage = null)
            : base(isCopying, folder, PoolCodeID, fileServices, fileTXTIO, workStorage)
        {
            // A project has no parent entry: the folder that holds it stays its parent folder.
            temporaryFolder = GetFolder();
        }
    }
}
