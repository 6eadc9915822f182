using Brivirel.Models.HubWorks;

namespace Brivirel.ViewModels.Library;
/// <summary>
/// The works tree as the tutorials and examples service keeps it in step with the folders it writes.
/// </summary>
public interface IWorkTreeSync
{
	IPoolCodeID GetPoolCodeID();
	void DeleteEntry(WorkInfoBase entry);
	void IncludeOrUpdateEntryAndChildren(WorkInfoBase entry);
}
