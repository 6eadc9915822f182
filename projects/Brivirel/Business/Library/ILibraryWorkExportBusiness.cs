/*
 * Declares export and import of work entries. ImportWorkEntry returns a list named same beside the
 * entries to import, and ConfirmImportWork takes that same list back. Each step reports a
 * GOSResult.
 */
using System.Threading.Tasks;
using BaseLibrary;
using Brivirel.Models.HubWorks;

namespace Brivirel.Business.Library
{
    public interface ILibraryWorkExportBusiness
    {
        void SetInitialObjects(IPoolCodeID poolCode, System.Collections.Generic.IList<WorkInfoBase> projects);
        Task<(System.Collections.Generic.List<WorkInfoBase> importWork, GOSResult result)> ConfirmImportWork(System.Collections.Generic.List<SelectWorkToImportModel> same);
        Task<GOSResult> ExportWorkEntries(WorkInfoBase[] workEntries, string filePathToExport);
        Task<(System.Collections.Generic.List<SelectWorkToImportModel> same, System.Collections.Generic.List<WorkInfoBase> import, GOSResult result)> ImportWorkEntry(string filePathToImport);
        void ReleaseImportTask();
    }
}
