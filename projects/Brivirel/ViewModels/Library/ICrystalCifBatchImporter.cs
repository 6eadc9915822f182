namespace Brivirel.ViewModels.Library;
/// <summary>
/// Where the COD page sends the CIF files it downloaded for import (My Crystals).
/// </summary>
public interface ICrystalCifBatchImporter
{
	Task ImportFromCifFilesAsync(IReadOnlyList<string> cifPaths);
}
