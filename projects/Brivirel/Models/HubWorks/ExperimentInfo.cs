/*
 * An experiment record that adds a date to WorkInfoBase.
 */
using BaseLibrary;

namespace Brivirel.Models.HubWorks
{
    /// <summary>An experiment of a project: a folder of works.</summary>
    public class ExperimentInfo : WorkInfoBase
    {
        public DateTime Date { get; set; }

        public ExperimentInfo() { }
        public ExperimentInfo(IPoolCodeID PoolCodeID) : base(PoolCodeID)
        {
            // The date is today's date with no time part. The other constructors leave Date at its
            // default unless it is set elsewhere.
            Date = DateTime.Now.Date;
        }
        public ExperimentInfo(bool isCopying, string folder, IPoolCodeID PoolCodeID = null, IFileServices fileServices = null, IFileTXTIO fileTXTIO = null, IWorkStorageService workStorage = null)
            : base(isCopying, folder, PoolCodeID, fileServices, fileTXTIO, workStorage) { }
    }
}
