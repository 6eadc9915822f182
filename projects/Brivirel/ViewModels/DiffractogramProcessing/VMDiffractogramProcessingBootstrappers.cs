/*
 * Builds the business-layer objects and registers each under its interface in the locator's
 * constant container when the class is constructed. The constructor calls three locator steps, but
 * only the business step registers anything. The CIF source is given a method rather than a folder
 * string, so its folder depends on the app state's COD database path.
 */
using BaseLibrary.DependencyInjection;
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Models.Basic;
using global::Pelrenia.Services;
using global::Pelrenia.SearchMatch;
using global::Pelrenia.Telchar;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public class VMDiffractogramProcessingBootstrappers
{
    public VMDiffractogramProcessingBootstrappers()
    {
        // The service and view-model steps are empty, so this order matters only if they gain
        // registrations that depend on one another.
        ServiceLocator();
        BusinessLocator();
        ViewModelLocator();
    }

    private void ServiceLocator()
    {
    }

    private void BusinessLocator()
    {
        Locator.ConstantContainer.RegisterConstant<IDiffractogramDenoiseService>(
            new DiffractogramDenoiseService());
        Locator.ConstantContainer.RegisterConstant<IGr2rTrainedDenoiseService>(
            new Gr2rTrainedDenoiseService());
        Locator.ConstantContainer.RegisterConstant<IGr2rTrainerService>(
            new Gr2rTrainerService());
        Locator.ConstantContainer.RegisterConstant<IBackgroundService>(
            new BackgroundService());
        Locator.ConstantContainer.RegisterConstant<IKAlpha2StripService>(
            new KAlpha2StripService());
        Locator.ConstantContainer.RegisterConstant<IPeakDetectionService>(
            new PeakDetectionService());
        Locator.ConstantContainer.RegisterConstant<IProfileFitService>(
            new ProfileFitService());
        Locator.ConstantContainer.RegisterConstant<ISearchMatchService>(
            new SearchMatchService());
        Locator.ConstantContainer.RegisterConstant<IDiffractogramProcessingStateStore>(
            new DiffractogramProcessingStateStore());

        // COD CIF cache source — the 'cif' folder that lives next to the
        // COD database file, resolved lazily from IAppState.
        Locator.ConstantContainer.RegisterConstant<ICodCifSource>(
            new CodCifSource(CodCifCacheFolder));
    }

    /// <summary>
    /// {cod-db-file-dir}/cif, or empty when no COD database file is set.
    /// </summary>
    private static string CodCifCacheFolder()
    {
        // The null-conditional treats an unregistered IAppState the same as an unset path: both
        // return an empty folder.
        string? codDb = Locator.ConstantContainer.Resolve<IAppState>()?.FileCODDatabase;
        if (string.IsNullOrWhiteSpace(codDb))
        {
            return string.Empty;
        }

        // For example, "D:\db\cod.db" gives "D:\db\cif", while a bare "cod.db" has no directory
        // part and returns empty.
        string? dir = System.IO.Path.GetDirectoryName(codDb);
        return string.IsNullOrWhiteSpace(dir)
            ? string.Empty
            : System.IO.Path.Combine(dir, "cif");
    }

    private void ViewModelLocator()
    {
    }
}
