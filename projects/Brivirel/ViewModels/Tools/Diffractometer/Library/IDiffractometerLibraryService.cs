/*
 * Manages a library of saved diffractometers: save, save as, read, list, rename by brand, model
 * and tag, delete, import and export. Save, SaveAs, Rename and Import return a string.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Library;

public interface IDiffractometerLibraryService
{
    string Save(string library, SavedDiffractometer entry, string currentPath);
    string SaveAs(string library, SavedDiffractometer entry);
    DiffractometerLibraryReadResult Read(string path);
    System.Collections.Generic.IReadOnlyList<SavedDiffractometerListing> List(string library);
    string Rename(string library, string path, string brand, string model, string tag);
    void Delete(string path);
    string Import(string library, string sourceFile);
    void Export(string path, string destination);
}
