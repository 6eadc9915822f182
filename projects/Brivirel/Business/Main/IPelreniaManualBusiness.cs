/*
 * Contract for storing the user, app and app-data folders, then checking the manual locally and
 * online.
 */
using BaseLibrary;

namespace Brivirel.Business.Main;
public interface IPelreniaManualBusiness
{
    void SetFolders(string foldUser, string foldApp, string foldAppData);
    GOSResult VerifyExistManualFile();
    Task<GOSResult> VerifyManualOnline();
}
