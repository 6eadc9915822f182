/*
 * Builds the file feature's objects once and registers each as a constant in the shared locator
 * container. The same business instance backs the data-files provider. The trash reads the library
 * folder from app state at call time, so it sees a later change or a missing app state as null.
 */
using BaseLibrary.DependencyInjection;
using Brivirel.Business.Files;

namespace Brivirel.ViewModels.Files;

public class FilesBootstrappers
{
    public FilesBootstrappers()
    {
        ServiceLocator();
        BusinessLocator();
        ViewModelLocator();
    }

    private void ServiceLocator()
    {
    }

    private void BusinessLocator()
    {
        IFilesBusiness filesBusiness = new FilesBusiness();
        Locator.ConstantContainer.RegisterConstant(filesBusiness);
        Locator.ConstantContainer.RegisterConstant<IExperimentalDataFilesProvider>(
            new ExperimentalDataFilesProvider(filesBusiness));
        Locator.ConstantContainer.RegisterConstant<ITelcharWorkOptionsService>(new TelcharWorkOptionsService());
        // The static lambda resolves app state on each call, not at registration, so it gives null
        // if no app state is registered.
        Locator.ConstantContainer.RegisterConstant<ILibraryTrash>(new LibraryTrash(static () =>
            Locator.ConstantContainer.Resolve<Brivirel.Models.Basic.IAppState>()?.FolderLibrary));
        Locator.ConstantContainer.RegisterConstant<IModelInsertionService>(new ModelInsertionService());
    }

    private void ViewModelLocator()
    {
    }
}
