/*
 * Fills the shared constant container at startup by running ServiceLocator, BusinessLocator and
 * ViewModelLocator in that order. Most entries are registered as constants, one shared instance
 * per interface, while two business types are registered through factory delegates. Some
 * registrations resolve or reuse earlier ones, so the order of the calls inside ServiceLocator
 * matters, and that step ends by running VMMainBootstrappers once all its services are in place.
 */
using System.Collections.Generic;

using Avalonia.Controls.ApplicationLifetimes;

using BaseLibrary;
using BaseLibrary.DependencyInjection;

using SolteLin;
using ElmeVex;
using EvroMex;

using Brivirel.ViewModels.Main;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results;
using Brivirel.Business.Results;
using Brivirel.Business.Reporting;
using Pelrenia.Reporting;
using Brivirel.Views.Pelrenia;
using Brivirel.Business.Files;
using Brivirel.Models.Basic;
using Brivirel.Business.Crystals;
using Brivirel.Services;
using Brivirel.Styles;
using Brivirel.ViewModels.Chart;
using Brivirel.Views.Main;
using Brivirel.ViewModels.Pelrenia;
using Pelrenia.Workspace;
using Brivirel.Business.Main;
using Pelrenia.Agent.Knowledge;

namespace Brivirel {
    public class AppBootstrappers {

        /// <summary>
        /// All the work happens here; App.Initialize creates an instance only for these
        /// registrations and keeps no reference to it.
        /// </summary>
        public AppBootstrappers() {
            ServiceLocator();
            BusinessLocator();
            ViewModelLocator();
        }

        /// <summary>
        /// The "transparency" list holds three entries keyed 'D' and one keyed 'L', while "theme"
        /// holds one of each.
        /// </summary>
        private void ServiceLocator() {
            // Two theme collections are registered under the names "transparency" and "theme",
            // each mapping a one-character key (the theme's Type, 'D' or 'L', which the theme changer
            // picks by) to a theme.
            Locator.ConstantContainer.RegisterConstant<IThemeCollectionProvider>(
                new ThemeCollectionProvider(
                    new List<(char, IThemeBase)>() { // lista de opções
                (char.Parse("D"), new DarkThemeSolid()),
                (char.Parse("L"), new LightThemeSolid()),
                (char.Parse("D"), new DarkThemeTransparency()),
                (char.Parse("D"), new DarkThemeTransparencyOnlyPanel()),
                    }),
                    "transparency"
                ); // nome da collection

            Locator.ConstantContainer.RegisterConstant<IThemeCollectionProvider>(
                new ThemeCollectionProvider(
                    new List<(char, IThemeBase)>() {
                (char.Parse("D"), new DarkTheme()),
                (char.Parse("L"), new LightTheme()),
                    }),
                    "theme"
                );

            Locator.ConstantContainer.RegisterConstant<IThemeChanger>(new FluentAvaloniaThemeChanger());
            Locator.ConstantContainer.RegisterConstant<IDialogService>(new GOSDialogServices());
            Locator.ConstantContainer.RegisterConstant<ICopyTextClipboard>(new CopyTextClipboard());
            Locator.ConstantContainer.RegisterConstant<IResultFormatting>(new ResultFormatting());
            Locator.ConstantContainer.RegisterConstant<IResultsReportDataBuilder>(new ResultsReportDataBuilder());
            Locator.ConstantContainer.RegisterConstant<IResultsReportComposer>(new ResultsReportComposer());
            Locator.ConstantContainer.RegisterConstant<IResultsWorkbookWriter>(new XlsxResultsWriter());
            Locator.ConstantContainer.RegisterConstant<IReportPdfRenderer>(new MigraDocReportRenderer());
            Locator.ConstantContainer.RegisterConstant<IReportDocxRenderer>(new OpenXmlReportDocxRenderer());
            // Font setup runs once, here, right after the PDF and DOCX report renderers are
            // registered.
            ReportFonts.Configure();
            Locator.ConstantContainer.RegisterConstant<IResultsChartCollector>(new ResultsChartCollector());
            Locator.ConstantContainer.RegisterConstant<IReportFigureFiller>(new ReportFigureFiller());
            Locator.ConstantContainer.RegisterConstant<IChartPalette>(new AvaloniaChartPalette());
            // One notification control instance is registered under its own type and also wrapped
            // by the NotificationFeed registered as IGOSNotification, so both registrations rest
            // on the same control.
            GOSNotificationControl gos = new();
            Locator.ConstantContainer.RegisterConstant(gos);
            Locator.ConstantContainer.RegisterConstant<IGOSNotification>(new NotificationFeed(gos));
            Locator.ConstantContainer.RegisterConstant<IUIThreadServices>(new AvaloniaUIThreadServices());
            // Kept in a local so that the same launcher instance is both registered and handed to
            // ProtectedFolderAdvisor.
            WindowsSecurityLauncher windowsSecurityLauncher = new();
            Locator.ConstantContainer.RegisterConstant<IWindowsSecurityLauncher>(windowsSecurityLauncher);
            Locator.ConstantContainer.RegisterConstant<IFolderLauncher>(new FolderLauncher());
            // Resolves the dialog and UI-thread services registered above; moving this line before
            // those registrations would hand the advisor whatever Resolve gives for unregistered
            // types.
            Locator.ConstantContainer.RegisterConstant<IProtectedFolderAdvisor>(new ProtectedFolderAdvisor(
                Locator.ConstantContainer.Resolve<IDialogService>(),
                Locator.ConstantContainer.Resolve<IUIThreadServices>(),
                windowsSecurityLauncher));
            Locator.ConstantContainer.RegisterConstant<IEnvironmentFailureAdvisor>(new EnvironmentFailureAdvisor());
            Locator.ConstantContainer.RegisterConstant<IEnvironmentService>(new AppEnvironmentService());
            Locator.ConstantContainer.RegisterConstant<IProcessControlService>(new AppProcessControlService());
            Locator.ConstantContainer.RegisterConstant<IAgentSetupLauncher>(new AppAgentSetupLauncher());

            // Runs after every service registration above, so anything it resolves from them is
            // already available.
            new VMMainBootstrappers();
        }

        private void BusinessLocator() {
            // These two are registered through factory delegates, so no instance is created here;
            // the three below are created now and shared as constants.
            Locator.ConstantContainer.Register<IAvaloniaEditDocumentBusiness>(() => new AvaloniaEditDocumentBusiness());
            Locator.ConstantContainer.Register<IInscriptionFileWatcher>(() => new InscriptionFileWatcher());
            Locator.ConstantContainer.RegisterConstant<IEditorPresence>(new EditorPresence());
            Locator.ConstantContainer.RegisterConstant<IWorkfileWriteGate>(new WorkfileWriteGate());
            Locator.ConstantContainer.RegisterConstant<IObjectHelpService>(new ObjectHelpService());
        }

        private void ViewModelLocator() {
        }

    }
}
