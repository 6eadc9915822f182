/*
 * Declares Pelrenia folder operations: test runs and test file creation from an app and a user
 * folder, a tutorial-folder check, and creating or finding project folders by pool code ID and
 * size code ID.
 */
using BaseLibrary;
using Brivirel.Models.HubWorks;

namespace Brivirel.Business.Main;
public interface IPelreniaFolderSinBusiness
{
    Task<GOSResult> PelreniaTestExecute(string folderApp, string folderUser);
    Task<GOSResult> PelreniaTestFileCreate(string folderApp, string folderUser);
    bool DoAllSinTutorialFolderExist(string folderApp);
    Task<GOSResult> CreateProjectsFromPelreniaFolder(IPoolCodeID poolCodeID,
        string folderApp, string folderAppData, string projectPath, int sizeCodeID);
    string[] DoesProjectFoldersAlreadyExist(IPoolCodeID poolCodeID,
        string folderWorks, int sizeCodeID);
    void SetPelreniaFolderNames(string[] folderNames);
    string[] GetProjectCodesOld();
}
