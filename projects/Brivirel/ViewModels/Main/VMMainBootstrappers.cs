/*
 * Fills the shared locator container with the app's services when the app starts. Infrastructure,
 * telemetry and crystallography services go in first, then the business objects, each registered
 * under its interface. Constructing one instance runs every step, so the constructor is the whole
 * use. Several factories look up other services from the same container only when they run, so
 * each such dependency must be registered before its dependent is first resolved. Nested
 * bootstrappers are constructed only for the registrations their constructors make.
 */
using System;
using Brivirel.Models.Job;
using Brivirel.Models.Results;
using Brivirel.Business.Crystals.Presets;
using Brivirel.Business.Main;
using Brivirel.ViewModels.Library;
using Brivirel.ViewModels.Results;
using Brivirel.ViewModels.Tools.Selection;
using Brivirel.ViewModels.Tools.Diffractometer;
using Brivirel.ViewModels.Tools.Diffractometer.Library;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Numbers;
using TORRERENChartServices;
using Brivirel.Models.Basic;
using Pelrenia;
using Pelrenia.CIF;
using Pelrenia.Diffractometer;
using Pelrenia.Diffractometer.Inscription;
using Pelrenia.Objects;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Objects.Crystallography.Defects;
using Pelrenia.Results;
using Pelrenia.Runs;
using Pelrenia.Services;

namespace Brivirel.ViewModels.Main
{
    /// <summary>
    /// Holds no state; all its work happens in the constructor, which registers everything.
    /// </summary>
    public class VMMainBootstrappers
    {
        /// <summary>
        /// Services go in before business objects, so VMResultsBootstrappers, called at the end of
        /// the service step, runs before the business step and its nested bootstrappers.
        /// </summary>
        public VMMainBootstrappers()
        {
            ServiceLocator();
            BusinessLocator();
            ViewModelLocator();
        }

        private void ServiceLocator()
        {
            Locator.ConstantContainer.RegisterLazySingleton<IHTTPServices, HTTPServices>();

            // Application Insights connection string.
            const string azureTrackTraceKey = "InstrumentationKey=00000000-0000-0000-0000-000000000000;IngestionEndpoint=https://brazilsouth-1.in.applicationinsights.azure.com/;LiveEndpoint=https://brazilsouth.livediagnostics.monitor.azure.com/;ApplicationId=00000000-0000-0000-0000-000000000000";

            // The same trace key constant feeds both this sender and the exception service below,
            // so changing it changes where both report.
            Locator.ConstantContainer.RegisterSingleton<IEmailSender>(() =>
                new MenssageAzureTrackTrace(azureTrackTraceKey));

            Locator.ConstantContainer.RegisterLazySingleton<IExceptionDetailsServices, ExceptionDetailsServices>();
            // The mine list passes the Brivirel and Interpret names to the Azure exception service.
            Locator.ConstantContainer.RegisterSingleton<IExceptionServices>(() =>
                new ExceptionServicesAzure(
                    key: azureTrackTraceKey,
                    mine: new[]
                    {
                        "Brivirel", "Interpret"
                    }));

            // ITaskQueue uses plain Register like IFileTXTIO below, so each resolve gets its own
            // queue rather than a shared one.
            Locator.ConstantContainer.Register<ITaskQueue>(() => new TaskQueue());
            Locator.ConstantContainer.RegisterLazySingleton<IFileServices>(() => new FileServices());
            // Each resolve gets its own text file manager: one file path per instance.
            Locator.ConstantContainer.Register<IFileTXTIO>(() => new FileTXTIO());

            // IEnvironmentService is looked up only when this factory runs, so it must be
            // registered before IUserPathsService is first resolved.
            Locator.ConstantContainer.RegisterLazySingleton<IUserPathsService>(() =>
                new UserPathsService(Locator.ConstantContainer.Resolve<IEnvironmentService>()));

            // The color and chart instances are built right here during bootstrap, unlike the
            // factory registrations around them.
            Locator.ConstantContainer.RegisterConstant<IColorServices>(new ColorServices());
            Locator.ConstantContainer.RegisterConstant<IChartServices>(new ChartServices());
            Locator.ConstantContainer.RegisterSingleton<IPelreniaServices>(() => new PelreniaServices());
            Locator.ConstantContainer.RegisterSingleton<INumberServices>(() => new NumberServices());
            Locator.ConstantContainer.RegisterSingleton<ICrystalServices>(() => new CrystalServices());
            Locator.ConstantContainer.RegisterLazySingleton<ICellInscriptionReader>(() => new CellInscriptionReader());
            // Builds the inspector from three collaborators. The catalog and tensor service fall
            // back to new default instances when the container returns null for them, while the
            // reader has no fallback and comes from the registration just above.
            Locator.ConstantContainer.RegisterLazySingleton<ICrystalPresetDisplacementInspector>(() =>
            {
                ICrystalPresetCatalog catalog = Locator.ConstantContainer.Resolve<ICrystalPresetCatalog>()
                    ?? new CrystalPresetCatalog();

                ICellInscriptionReader reader = Locator.ConstantContainer.Resolve<ICellInscriptionReader>();

                IDisplacementTensorService displacementTensorService =
                    Locator.ConstantContainer.Resolve<IDisplacementTensorService>()
                    ?? new DisplacementTensorService();

                return new CrystalPresetDisplacementInspector(
                    catalog,
                    reader,
                    displacementTensorService);
            });
            // Takes its reader from the same ICellInscriptionReader registration the preset
            // inspector uses.
            Locator.ConstantContainer.RegisterLazySingleton<ISpaceGroupExplorer>(() => new SpaceGroupExplorer(Locator.ConstantContainer.Resolve<ICellInscriptionReader>()));
            Locator.ConstantContainer.RegisterLazySingleton<IReflectionExplainer>(() => new ReflectionExplainer());
            Locator.ConstantContainer.RegisterSingleton<IPelreniaTextServices>(() => new PelreniaTextServices());
            Locator.ConstantContainer.RegisterLazySingleton<IVoidAnalysisService>(() => new VoidAnalysisService());
            // The defect generator gets its void analysis service from the registration just
            // above.
            Locator.ConstantContainer.RegisterLazySingleton<ICrystalDefectGenerator>(
                () => new CrystalDefectGenerator(Locator.ConstantContainer.Resolve<IVoidAnalysisService>()));
            // Reuses the registered defect generator when it also implements
            // IDefectAnimationGenerator, so defect and animation requests share one object. A
            // second generator is built only when that cast gives null.
            Locator.ConstantContainer.RegisterLazySingleton<IDefectAnimationGenerator>(
                () => Locator.ConstantContainer.Resolve<ICrystalDefectGenerator>() as IDefectAnimationGenerator
                      ?? new CrystalDefectGenerator(Locator.ConstantContainer.Resolve<IVoidAnalysisService>()));
            Locator.ConstantContainer.RegisterLazySingleton<IAtomicStrain>(() => new AtomicStrain());
            Locator.ConstantContainer.RegisterLazySingleton<IDiffractometerCalculator>(() => new DiffractometerCalculator());
            Locator.ConstantContainer.RegisterLazySingleton<IFpaExportTextService>(() => new FpaExportTextService());
            Locator.ConstantContainer.RegisterLazySingleton<IInscriptionTextService>(() => new InscriptionTextService());
            Locator.ConstantContainer.RegisterLazySingleton<IAnalyticProfileFitter>(() => new AnalyticProfileFitter());
            Locator.ConstantContainer.RegisterLazySingleton<IDiffractometerStatePersistenceService>(() => new DiffractometerStatePersistenceService());
            Locator.ConstantContainer.RegisterLazySingleton<IDiffractometerLibraryService>(() => new DiffractometerLibraryService());

            // Constructed only for the registrations it makes; the instance is not kept.
            new VMResultsBootstrappers();
        }

        private void BusinessLocator()
        {
            // Interpret registrations run first, before the business constants that follow.
            new InterpretBootstrapper();
            // These business objects are created eagerly as constants, so each constructor runs
            // during bootstrap, not at first resolve.
            Locator.ConstantContainer.RegisterConstant<IPelreniaManualBusiness>(
                new PelreniaManualFromAzureBlobBusiness());
            Locator.ConstantContainer.RegisterConstant<IPelreniaFolderSinBusiness>(
                new PelreniaFolderSinBusiness());
            Locator.ConstantContainer.RegisterConstant<ICloudFolderService>(new CloudFolderService());
            Locator.ConstantContainer.RegisterConstant<IWorkRunPersistence>(new WorkRunPersistence());
            Locator.ConstantContainer.RegisterConstant<IRunHistoryRecorder>(new RunHistoryRecorder());
            Locator.ConstantContainer.RegisterConstant<IJobRunnerFactory>(new JobRunnerFactory());
            Locator.ConstantContainer.RegisterConstant<IRefinementSnapshotStore>(new RefinementSnapshotStore());
            Locator.ConstantContainer.RegisterConstant<IResultsChartStateStore>(new ResultsChartStateStore());
            Locator.ConstantContainer.RegisterConstant<IStructureAppearanceStore>(new StructureAppearanceStore());
            Locator.ConstantContainer.RegisterConstant<ISelectionLoadFactory>(new SelectionLoadFactory());

            // Like InterpretBootstrapper, these area bootstrappers run for their side effects, and
            // their instances are dropped.
            new LibraryBootstrappers();
            new Brivirel.ViewModels.Files.FilesBootstrappers();
            new Brivirel.ViewModels.Diffractogram.VMDiffractogramBootstrappers();
            new Brivirel.ViewModels.DiffractogramProcessing.VMDiffractogramProcessingBootstrappers();
        }

        private void ViewModelLocator()
        {
        }
    }
}
