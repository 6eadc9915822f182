/*
 * Implements work-folder storage on the local file system. It uses System.IO directly for
 * existence checks, creation, moves, deletes and listing, and an IFileServices instance for
 * attribute resets, clearing and copying. MoveFolder and DeleteWorkFolder catch exceptions and
 * return them inside a GOSResult. The remaining methods let exceptions reach the caller. When the
 * constructor gets no file services, they are resolved from the dependency locator on first use.
 */
using System;
using System.IO;

namespace Brivirel.Business.Library
{
    public class WorkStorageService: Brivirel.Models.HubWorks.IWorkStorageService
    {
        BaseLibrary.IFileServices _fileServices;
        BaseLibrary.IFileServices FileServices 
        {
             // The service is resolved only on first access and then cached in the field, so
             // building this object does not touch the container.
             get => _fileServices??(_fileServices=BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<BaseLibrary.IFileServices>());
        }

        public WorkStorageService(BaseLibrary.IFileServices fileServices=null )
        {
            _fileServices = fileServices;
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public BaseLibrary.GOSResult MoveFolder(string sourceFolder, string destinationFolder)
        {
            try
            {
                Directory.Move(sourceFolder, destinationFolder);
                return new BaseLibrary.GOSResult(true);
            }
            catch (Exception ex)
            {
                return new BaseLibrary.GOSResult(false,ex);
            }
        }
        /// <summary>
        /// A folder that is already missing counts as success, so deleting it twice does not fail.
        /// </summary>
        public BaseLibrary.GOSResult DeleteWorkFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return new BaseLibrary.GOSResult(true);
            }

            try
            {
                FileServices.Directory.SetAttributesNormal(folder);
                FileServices.Directory.DirectoryClear(folder);
                // This non-recursive delete throws if clearing left anything behind, and that
                // exception becomes a failed result.
                Directory.Delete(folder, false);
                return new BaseLibrary.GOSResult(true);
            }
            catch (Exception ex)
            {
                return new BaseLibrary.GOSResult(false, ex);
            }
        }



        public void CopyDirectory(string sourceFolder, string destinationFolder)
        {
            FileServices.Directory.DirectoryCopy(sourceFolder, destinationFolder, true, true);
        }

        public void CreateDirectory(string folder)
        {
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Unlike MoveFolder, this lets any move exception reach the caller.
        /// </summary>
        public void MoveDirectory(string sourceFolder, string destinationFolder)
        {
            Directory.Move(sourceFolder, destinationFolder);
        }

        public void DeleteDirectoryRecursive(string folder)
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Lists only the immediate subfolders, returned as full paths.
        /// </summary>
        public string[] GetSubdirectories(string folderPath)
        {
            return Directory.GetDirectories(folderPath);
        }
    }
}
