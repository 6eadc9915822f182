using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Reactive.Linq;
using BaseLibrary;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.Models.Basic;
using Brivirel.Models.ToXML;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Tools.CrystalDefects;
using Brivirel.ViewModels.Tools.Crystallography;
using Brivirel.ViewModels.Tools.Diffractometer;
using Brivirel.ViewModels.Tools.DiffractionSimulator;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Unit = ReactiveUI.Primitives.RxVoid;

namespace Brivirel.ViewModels.Tools
{
	/// <summary>
	/// Pages of the Tools group: a strip of sub-ToolViewModels, one per tool. Each sub-tool is its own
	/// ViewModel, not a named slot on this one, so the page composes them instead of owning one property per tool; the
	/// order of <see cref="Tools">Tools</see> is the strip's tab order.
	/// </summary>
	public partial class ToolsViewModel : ViewModelPageBase
	{
		public IReadOnlyList<ToolViewModelBase> Tools { get; }
		public IActiveWorkInscriptionHost ActiveWork { get; }
		protected internal new ToolsToXML ToXML
		{
			get { return (ToolsToXML)base.ToXMLBase; }
			set { base.ToXMLBase = value; }
		}

		/// <summary>
		/// Index of the selected Tools sub-tab (a Tools preference, remembered across runs).
		/// </summary>
		[Reactive] public partial int SelectedTabIndex { get; set; }

		/// <summary>
		/// The manual section for the selected Tools sub-tab (the open F1 button follows it).
		/// </summary>
		public string? CurrentManualSection
		{
			get
			{
				// Out-of-range indexes, including the -1 a tab strip can report while it has no
				// selection, yield no section rather than throwing.
				if (SelectedTabIndex < 0 || SelectedTabIndex >= Tools.Count)
					return null;
				return ToolManualSections.For(Tools[SelectedTabIndex]);
			}
		}

		/// <summary>
		/// Open the manual roadmap at the selected Tools sub-tab (F1's app-level path).
		/// </summary>
		public ReactiveCommand<Unit, Unit> HelpCommand { get; }

		private readonly IHelpNavigator? helpNavigator;


		/// <param name="tools">The sub-tabs, constructed by the host and handed in; plain callers get the Diffractometer sub-tab.</param>
		public ToolsViewModel( IReadOnlyList<ToolViewModelBase>? tools = null, IDialogService? dialog = null, IGOSNotification? notification = null, IExceptionServices? exceptionServices = null, ICopyTextClipboard? textClipboard = null, IActiveWorkInscriptionHost? activeWork = null, IHelpNavigator? helpNavigator = null)
			: base(dialog, notification, exceptionServices, textClipboard)
		{
			this.ActiveWork = activeWork;
			this.helpNavigator = helpNavigator;
			// The command can execute only when a help navigator was supplied; the flag is fixed
			// at construction, so a navigator can't be added later.
			HelpCommand = TrackCommand(ReactiveCommand.Create(() =>
			{
				this.helpNavigator?.OpenSection(CurrentManualSection);
			}, Observable.Return(helpNavigator != null)));
			// Without a host list the page still has one sub-tab, so Tools is never empty and
			// index 0 is always valid.
			Tools = tools ?? [new DiffractometerToolViewModel(dialog: dialog, activeWork: activeWork)];
			foreach (ToolViewModelBase tool in Tools)
				RUIDisposables.Add(tool.Faults.Subscribe(HandleCommandException));

			// Exactly one sub-tab is shown at a time; switching tabs pauses the other tools' polling.
			RUIDisposables.Add(this.WhenAnyValue(x => x.SelectedTabIndex)
				.Where(index => index >= 0)
				.Subscribe(index =>
				{
					// Every tool is told its state, so exactly the selected one is shown; an index
					// past the end shows none.
					for (int i = 0; i < Tools.Count; i++)
						Tools[i].SetShown(i == index);
				}));

			// The page's current section is the selected tab's; the open button rides PropertyChanged.
			RUIDisposables.Add(this.WhenAnyValue(x => x.SelectedTabIndex)
				.Subscribe(_ => this.RaisePropertyChanged(nameof(CurrentManualSection))));
		}

		/// <summary>
		/// The standard Tools sub-tabs (the Diffractometer, bound to the host's one active work, and the Crystallography reconstruction over it), in this order — Diffractometer first, so a fresh launch lands on the diffractogram work.
		/// </summary>
		public static IReadOnlyList<ToolViewModelBase> StandardTools(IDialogService dialog, IActiveWorkInscriptionHost activeWork) =>
			[
				new DiffractometerToolViewModel(dialog: dialog, activeWork: activeWork),
				new CrystallographyToolViewModel(dialog: dialog, activeWork: activeWork),
			];

		/// <summary>
		/// The app's Tools line-up (the Diffractometer, the Crystallography reconstruction, and the Crystal Defects headless diagnostic over it), built with a shared <see cref="CrystallographyEngineGate">gate</see> so the Crystallography and Crystal Defects never compute the same simulation at once. <see cref="StandardTools">StandardTools</see> stays gate-less.
		/// </summary>
		public static IReadOnlyList<ToolViewModelBase> AppTools( IDialogService dialog, IActiveWorkInscriptionHost activeWork )
		{
			// One gate instance per line-up: tools built here share it, but a second call to
			// AppTools gets a separate gate.
			var gate = new CrystallographyEngineGate();
			return
				[
					new DiffractometerToolViewModel(dialog: dialog, activeWork: activeWork),
					new CrystallographyToolViewModel(dialog: dialog, activeWork: activeWork, engineGate: gate),
					new CrystalDefectsToolViewModel(dialog: dialog, engineGate: gate),
				];
		}

		/// <summary>
		/// The app's Tools line-up incl. the Diffraction Simulator tab, built with one shared <see cref="CrystallographyEngineGate">gate</see> as in <see cref="AppTools">AppTools</see>, so the simulator does not compute at the same time as the other gated tools. <see cref="AppTools">AppTools</see> (and <see cref="StandardTools">StandardTools</see>) keep their own line-ups.
		/// </summary>
		public static IReadOnlyList<ToolViewModelBase> AppToolsWithSimulator( IDialogService dialog, IActiveWorkInscriptionHost activeWork )
		{
			// A fresh gate, not shared with any AppTools line-up, so gating only holds among these
			// four tools.
			var gate = new CrystallographyEngineGate();
			return
				[
					new DiffractometerToolViewModel(dialog: dialog, activeWork: activeWork),
					new CrystallographyToolViewModel(dialog: dialog, activeWork: activeWork, engineGate: gate),
					new CrystalDefectsToolViewModel(dialog: dialog, engineGate: gate),
					new DiffractionSimulatorViewModel(engineGate: gate, dialog: dialog, activeWork: activeWork),
				];
		}

		protected override void SetInitialValues()
		{
			base.SetInitialValues();
			// The XML holder is created here, before any load, so ToXML is non-null when
			// ApplyStoredSelection and the persisting subscription read it.
			ToXML = new ToolsToXML();
		}

		/// <summary>
		/// Restore the remembered Tools sub-tab; a remembered index beyond today's page count falls back to the first tab.
		/// </summary>
		protected override void UpdatePropertiesAfterLoadXML()
		{
			this.ApplyStoredSelection();
		}

		/// <summary>
		/// Adopt the stored Tools sub-tab index. Internal (visible to the tests): a remembered index beyond today's page count falls back to the first tab.
		/// </summary>
		internal void ApplyStoredSelection()
		{
			int index = this.ToXML.SelectedTabIndex;
			// Example: a stored 3 with two tools falls back to 0; a stored -1 also becomes 0.
			this.SelectedTabIndex = index >= 0 && index < Tools.Count ? index : 0;
		}

		/// <summary>
		/// Persist the selected sub-tab (after the XML load, so the stored value overrides the init).
		/// </summary>
		protected override void ReactiveCreate()
		{
			base.ReactiveCreate();

			// Skip(1) drops the value WhenAnyValue emits on subscribe, so only later changes are
			// written back; negative indexes are never stored.
			RUIDisposables.Add(this.WhenAnyValue(x => x.SelectedTabIndex)
				.Skip( 1 )
				.Where(index => index >= 0)
				.Subscribe(index => ToXML.SelectedTabIndex = index));
		}

		protected override Task AfterSetPool()
		{
			foreach (ToolViewModelBase tool in Tools)
			{
				// Folders and app state are pushed to every tool, hidden ones included, once the
				// pool is set.
				tool.SetSettingsFolder(FolderSettings);
				tool.SetDiffractometersFolder(AppState?.FolderDiffractometers);
				tool.SetAppState(AppState);
			}
			return Task.CompletedTask;
		}

		public override void IsClosing()
		{
			// Tools close before the base page closes.
			foreach (ToolViewModelBase tool in Tools)
				tool.Closing();
			base.IsClosing();
		}
	}
}
