/*
 * View model for editing one crystal's properties: the lattice and space group pickers, the six
 * lattice constants with their enable flags, the atom list with add, delete and a single-atom
 * editor, and the reflection lists. The constructor wires everything as reactive subscriptions.
 * Picker selections write into the crystal, and crystal changes flow back to the pickers, with
 * guard flags stopping the echo. Edits to the constants are forced to fit the selected lattice.
 * Changes that leave the crystal changed and savable trigger a throttled save through the supplied
 * delegate, after which the reflection lists are refilled.
 */
using Avalonia;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using BaseLibrary;
using BaseLibrary.Collections;
using DynamicData;
using DynamicData.Binding;
using SolteLin;
using EvroMex;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Crystals;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI.Binding;
using ReactiveUI;
using Pelrenia.Crystallography;
using static Pelrenia.Crystallography.Symbols;
using Pelrenia.Math;
using Pelrenia.Basic;
using Pelrenia.CIF;
using Pelrenia.Objects.Atoms;

namespace Brivirel.ViewModels.Library
{
    public partial class LibraryMyCrystalsPropertiesViewModel: ViewModelPageBase
    {
        /// <summary>
        /// The services come from the constructor arguments, or from the locator's constant
        /// container when an argument is null.
        /// </summary>
        private BaseLibrary.IUIThreadServices UIThreadServices;
        private ICrystalServices _crystalServices;
        private readonly ICrystalSymmetrySource _symmetrySource;
        
        /// <summary>
        /// Awaited by the autosave pipeline with the current crystal; the isSendToSave flag keeps
        /// at most one call in flight from that pipeline.
        /// </summary>
        private Func<CrystalToShow, Task> _saveDBCrystalFromPropertiers;
        private CrystalToShow _crystalToShow;
        public CrystalToShow Crystal => _crystalToShow;
        /// <summary>
        /// Both collections are cleared and refilled on the UI thread by UpdateReflectionsXY, once
        /// at construction and again after each save.
        /// </summary>
        public ObservableCollection<DBReflection> Reflections { get; } = new();
        public ObservableCollection<(double x,double y)> ReflectionsXY { get; } = new();

        [Reactive]
        public partial bool Theme { get; set; }

        /// <summary>
        /// Bound from the symmetry source on the main thread; the view reads it and never changes
        /// it.
        /// </summary>
        private readonly ReadOnlyObservableCollection<Lattice> _lattices;

        public ReadOnlyObservableCollection<Lattice> Lattices => _lattices;
        /// <summary>
        /// Holds null or a boxed Lattice; VerifyLatticeConstrains casts it with (Lattice?), so any
        /// other type would throw there.
        /// </summary>
        [Reactive]public partial object? SelectedLattices { get; set; }
        /// <summary>
        /// Holds only space groups that pass the selected-lattice filter, sorted ascending by
        /// Index.
        /// </summary>
        private readonly ReadOnlyObservableCollection<SpaceGroupInfo> _spaceGroups;
        public ReadOnlyObservableCollection<SpaceGroupInfo> SpaceGroups => _spaceGroups;
        /// <summary>
        /// Holds null or a boxed SpaceGroupInfo; like SelectedLattices, it is unboxed with a
        /// nullable cast.
        /// </summary>
        [Reactive]public partial object? SelectedSG { get; set; }
        
        /// <summary>
        /// Each Change…Enable subject feeds one read-only Is…Enable property, and only
        /// ChangeEnableLatticeParameters pushes values into them.
        /// </summary>
        private Subject<bool> ChangeIsAEnable = new();
        private readonly ObservableAsPropertyHelper<bool> _isAEnable;
        public bool IsAEnable => _isAEnable.Value;
        
        private Subject<bool> ChangeIsBEnable = new();
        private readonly ObservableAsPropertyHelper<bool> _isBEnable;
        public bool IsBEnable => _isBEnable.Value;
        
        private Subject<bool> ChangeIsCEnable = new();
        private readonly ObservableAsPropertyHelper<bool> _isCEnable;
        public bool IsCEnable => _isCEnable.Value;
        
        private Subject<bool> ChangeIsAlphaEnable = new();
        private readonly ObservableAsPropertyHelper<bool> _isAlphaEnable;
        public bool IsAlphaEnable => _isAlphaEnable.Value;
        
        private Subject<bool> ChangeIsBetaEnable = new();
        private readonly ObservableAsPropertyHelper<bool> _isBetaEnable;
        public bool IsBetaEnable => _isBetaEnable.Value;
        
        private Subject<bool> ChangeIsGammaEnable = new();
        private readonly ObservableAsPropertyHelper<bool> _isGammaEnable;
        public bool IsGammaEnable => _isGammaEnable.Value;

        /// <summary>
        /// Carries every selection after the first one that SetSelectedAtoms receives; it is merged
        /// with SelectedAtoms wherever the selection is observed.
        /// </summary>
        private Subject<IReadOnlyList<AtomToShow>> changeSelectedAtoms = new();

        [Reactive] public partial AtomToShowViewModel? SelectedAtom{ get; set; }
        [Reactive]private partial IReadOnlyList<AtomToShow>  SelectedAtoms { get; set; }
        /// <summary>
        /// Starts at -1; each new value is forwarded to the view as an 'S' interaction, and AddAtom
        /// sets it to the index of the atom it appends.
        /// </summary>
        [Reactive] public partial int ToSelectAtomFromIndex { get; set; } = -1;
        [Reactive] public partial bool IsReadonly { get; set; }
        public ReactiveCommand<Unit, Unit> AddAtomCommand { get; }
        public ReactiveCommand<Unit, Unit> DeleteAtomsCommand { get; }

        /// <summary>
        /// Set only while a picker handler writes Lattice or SpaceGroup into the crystal, so the
        /// crystal-to-picker subscriptions skip that echo.
        /// </summary>
        private bool isLatticeCrystalUpdate;
        private bool isSGCrystalUpdate;
        /// <summary>
        /// Cleared while the space group list is rebuilt; the lattice handler reads canChangeSG and
        /// leaves SelectedSG alone while it is false.
        /// </summary>
        private bool canChangeLattice;
        private bool canChangeSG;
        /// <summary>
        /// isSendToSave and hasOtherChanges are read and written under lockSendToSave, because the
        /// throttled save runs on the task pool.
        /// </summary>
        private bool isSendToSave;
        private bool hasOtherChanges;
        private object lockSendToSave = new();

        /// <summary>
        /// Order matters: services and the crystal are set first, the atoms get their Wyckoff
        /// lists, and the commands are built before the subscriptions. The crystal-to-picker syncs
        /// subscribe before the picker handlers, which skip their first value. The crystal is
        /// dereferenced throughout, so crystalToShow must not be null.
        /// </summary>
        public LibraryMyCrystalsPropertiesViewModel(CrystalToShow crystalToShow, Func<CrystalToShow, Task> saveDBCrystalFromPropertiers, BaseLibrary.IUIThreadServices? threadServices = null, ICrystalServices? crystalServices = null, ICrystalSymmetrySource? symmetrySource = null)
        {
            
            this.UIThreadServices = threadServices ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<BaseLibrary.IUIThreadServices>();
            _crystalServices = crystalServices ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ICrystalServices>();

            _symmetrySource = symmetrySource ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ICrystalSymmetrySource>();
            _crystalToShow = crystalToShow;
            
            // Gives each atom the Wyckoff positions of the crystal's current space group, or null
            // when it has none, with the same false flag the space group handler uses.
            Crystal?.Atoms.Foreach(atom=>atom.SetWyckoffList(Crystal.SpaceGroup?.WyckoffInfos, false));
            UpdateReflectionsXY();

            _saveDBCrystalFromPropertiers = saveDBCrystalFromPropertiers;
            AddAtomCommand = TrackCommand(ReactiveCommand.Create(AddAtom));
            
            // Delete is enabled only while the latest selection from either source is non-null and
            // holds at least one atom. For example, two selected atoms enable it even though no
            // single-atom editor is shown.
            var canDeleteAtomObs = Observable.Merge(this.WhenAnyValueUnsafe(x => x.SelectedAtoms),changeSelectedAtoms).Select(x=>x is not null && x.Count>0);
            DeleteAtomsCommand = TrackCommand(ReactiveCommand.Create(DeleteAtoms,canDeleteAtomObs));
            
            //Lattice dependency on SpaceGroup
            
            Func<SpaceGroupInfo, bool> sgFilter(Lattice? lattice) =>
                (SpaceGroupInfo sg) => 
                    !lattice.HasValue ||
                    sg.Lattice == lattice.Value;
            
            // RefCount shares one connection to the source. ObserveOn moves the change sets to the
            // main thread because Bind mutates the collection the view reads.
            RUIDisposables.Add(_symmetrySource.ConnectLattices().RefCount().ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _lattices).DisposeMany().Subscribe());
            
            // Maps each lattice selection to a predicate. A null or non-Lattice selection passes
            // every space group; choosing Cubic keeps only groups whose Lattice is Cubic. Each new
            // predicate re-filters SpaceGroups.
            var sgAndLatticeObs=this.WhenAnyValue(x => x.SelectedLattices)
                .Select(x => x as Lattice?)
                .Select(sgFilter);
                
            RUIDisposables.Add(_symmetrySource.ConnectSpaceGroups().RefCount().ObserveOn(RxSchedulers.MainThreadScheduler)
                .Do(_ =>
                {
                    // Each change set first clears the selected space group and blocks the lattice
                    // handler from touching it until SortAndBind has applied the set.
                    canChangeSG = false;
                    canChangeLattice = false;
                    SelectedSG = null;
                })
                .Filter(sgAndLatticeObs)
                .SortAndBind(out _spaceGroups, SortExpressionComparer<SpaceGroupInfo>.Ascending(a=>a.Index))
                .DisposeMany().Subscribe(x=>
                {
                    //Filter and sortAndBind causes online changes order and Lattice to null. I need to prevent that
                    canChangeSG = true;
                    canChangeLattice = true;
                }));
                
            
            // WhenAnyValue emits the current value on subscription, so SelectedLattices starts
            // from the crystal's lattice; later crystal changes follow unless they are the lattice
            // handler's own write.
            RUIDisposables.Add(this.WhenAnyValue(x => x.Crystal.Lattice)
                .Where(_=>!isLatticeCrystalUpdate)
                .Subscribe(x => SelectedLattices = x));
            
            // Same sync for the space group; the handler below sets isSGCrystalUpdate so its own
            // write is not fed back.
            RUIDisposables.Add(this.WhenAnyValue(x => x.Crystal.SpaceGroup)
                .Where(_ => !isSGCrystalUpdate)
                .Subscribe(x => SelectedSG = x));
            
            // Set here so the picker handlers start with changes allowed, whether or not the space
            // group list has emitted yet.
            canChangeLattice=canChangeSG=true;
            
            // Skip(1) drops the value present at subscription, so only later selections write
            // Crystal.Lattice, wrapped in isLatticeCrystalUpdate to suppress the echo.
            RUIDisposables.Add(this.WhenAnyValue(x => x.SelectedLattices)
                .Skip(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(x =>
                {
                    isLatticeCrystalUpdate = true;

                    Crystal.Lattice = x is Lattice lattice ? lattice : null;

                    isLatticeCrystalUpdate = false;

                    // Acts only when a space group is selected, the list is not being rebuilt, and
                    // a concrete lattice was chosen. A selected group with Lattice Cubic survives
                    // choosing Cubic, but choosing Hexagonal clears it; choosing no lattice keeps
                    // it.
                    if (SelectedSG is SpaceGroupInfo sg && canChangeSG && x is Lattice lat)
                        switch (sg.Lattice)
                        {
                            case var spL when spL == lat:
                                return;
                            default:
                                canChangeLattice = false;
                                SelectedSG = null;
                                canChangeLattice = true;
                                return;
                        }
                }));
            
            
            // Skip(1) again ignores the initial value; isSGCrystalUpdate is held for the whole
            // handler so the crystal sync above ignores the SpaceGroup write.
            RUIDisposables.Add(this.WhenAnyValue(x => x.SelectedSG)
                .Skip(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(x =>
                {
                    isSGCrystalUpdate = true;
                    
                    // With no lattice picked, the crystal's lattice follows the space group, or
                    // becomes null when the group is cleared; a picked lattice is left as it is.
                    if (SelectedLattices is null)
                        Crystal.Lattice = x is SpaceGroupInfo sg ? sg.Lattice : null;

                    // Focus targets are captured by index before the Wyckoff lists change and
                    // restored after, so each atom keeps its target; both loops rely on the atom
                    // count not changing in between.
                    var beforeFocusTarget = Crystal.Atoms.Select(x => x.GetFocusTarget()).ToList();
                    for (var i = 0; i < Crystal.Atoms.Count; i++)
                    {
                            Crystal.Atoms[i].SetWyckoffList((x as SpaceGroupInfo?)?.WyckoffInfos,false); //Keep false
                    }

                    for (var i = 0; i < Crystal.Atoms.Count; i++)
                        Crystal.Atoms[i].SetFocusTarget(beforeFocusTarget[i]);
                    
                    
                    // Assigned only after every atom has the new Wyckoff list.
                    Crystal.SpaceGroup = x as SpaceGroupInfo?;
                    
                    isSGCrystalUpdate=false;
                }));
            
            
            // Watches IsChanged, CanSave, the crystal and isSendToSave together, skips the initial
            // tuple and throttles on the task pool. Only the last tuple of a 5000 ms quiet period
            // passes, and only if the crystal is both changed and savable.
            RUIDisposables.Add(this.SubscribeAsyncConcat(
                ReactiveUI.Primitives.LinqExtensions.Throttle(this.WhenAnyValueUnsafe(x => x.Crystal.IsChanged,  x => x.Crystal.CanSave,x=>x.Crystal,x=>x.isSendToSave)
                    .Skip(1),
                    TimeSpan.FromMilliseconds(5000),RxSchedulers.TaskpoolScheduler)
                    .Where(x=>x.Property1 && x.Property2).Select(x=>x.Property3),async x=>
                {
                    // The loop runs another save whenever a request arrived while the previous
                    // save was awaited, so the latest state is the one saved last.
                    while (true)
                    {
                        lock (lockSendToSave)
                        {
                            // A save is already running, so this request only flags it, and the
                            // running loop will go round again.
                            if (isSendToSave)
                            {
                                hasOtherChanges = true; 
                                return;
                            }
                            isSendToSave = true;
                        }
                        // Cleared before the save, so only requests that arrive during this await
                        // cause another round.
                        lock (lockSendToSave) hasOtherChanges = false;
                        try
                        {
                            await _saveDBCrystalFromPropertiers.Invoke(Crystal);
                        }
                        finally
                        {
                            // The finally block releases the flag even if the delegate throws; the
                            // exception then leaves the handler, and the steps after the loop do
                            // not run.
                            lock(lockSendToSave)isSendToSave=false;
                        }
                        if(!hasOtherChanges)
                            break;
                    }
                    lock(lockSendToSave)isSendToSave=false;
                    // Reached only after a save round that saw no new request; the crystal is told
                    // it was saved under its DBCrystalId, and the reflection lists are refilled.
                    Crystal.AfterSavedOrNotInDB(Crystal.DBCrystalId);
                    UpdateReflectionsXY();
                }));
            
            // Each property changes on the main thread and is disposed with the other
            // subscriptions.
            RUIDisposables.Add(_isAEnable = ChangeIsAEnable.ToProperty(this, x => x.IsAEnable, scheduler: RxSchedulers.MainThreadScheduler));
            RUIDisposables.Add(_isBEnable = ChangeIsBEnable.ToProperty(this, x => x.IsBEnable, scheduler: RxSchedulers.MainThreadScheduler));
            RUIDisposables.Add(_isCEnable = ChangeIsCEnable.ToProperty(this, x => x.IsCEnable, scheduler: RxSchedulers.MainThreadScheduler));

            RUIDisposables.Add(_isAlphaEnable = ChangeIsAlphaEnable.ToProperty(this, x => x.IsAlphaEnable, scheduler: RxSchedulers.MainThreadScheduler));
            RUIDisposables.Add(_isBetaEnable = ChangeIsBetaEnable.ToProperty(this, x => x.IsBetaEnable, scheduler: RxSchedulers.MainThreadScheduler));
            RUIDisposables.Add(_isGammaEnable = ChangeIsGammaEnable.ToProperty(this, x => x.IsGammaEnable, scheduler: RxSchedulers.MainThreadScheduler));
            
            
            // Runs for the initial selection and every change, and reads SelectedSG at that
            // moment; only a lattice change triggers it.
            RUIDisposables.Add(this.WhenAnyValue(x => x.SelectedLattices)
                .Subscribe(x =>ChangeEnableLatticeParameters(x as Lattice?,SelectedSG as SpaceGroupInfo?)));
            
            
            // Any change to the six constants re-applies the lattice constraints; values written
            // by VerifyLatticeConstrains itself are filtered out here.
            RUIDisposables.Add(this.WhenAnyValue(x=> x.Crystal.A,x=> x.Crystal.B,x=> x.Crystal.C,
                    x => x.Crystal.Beta, x => x.Crystal.Alpha, x => x.Crystal.Gamma)
                .Where(x => !isChanginLatticeConstrain)
                .Subscribe(x =>
                {
                    VerifyLatticeConstrains();
                }));


            // Each new selection disposes the previous editor. Only a selection of exactly one
            // non-null atom gets a new AtomToShowViewModel; an empty list, several atoms or null
            // leave SelectedAtom null.
            var atomIsSelected=Observable.Merge(this.WhenAnyValueUnsafe(x => x.SelectedAtoms),changeSelectedAtoms);
            RUIDisposables.Add(atomIsSelected.Subscribe(x =>
                {
                    SelectedAtom?.Dispose();
                    if (x is not {Count: 1} || x[0] is null)
                    {
                        SelectedAtom = null;
                        return;
                    }

                    SelectedAtom = new AtomToShowViewModel(x[0]);
                }));

            // Edits in the atom editor make the crystal re-check its IsChanged flag, which feeds
            // the autosave stream above; the initial value and a null editor are ignored.
            RUIDisposables.Add(this.WhenAnyValue(x => x.SelectedAtom, x => x.SelectedAtom!.IsChanged)
                .Skip(1).Where(x => x.Property1 is not null).Subscribe(_ =>
                {
                    Crystal.VerifyIsChanged();
                }));

            // Same for CanSave, so an invalid atom edit can block the autosave.
            RUIDisposables.Add(this.WhenAnyValue(x => x.SelectedAtom, x => x.SelectedAtom!.CanSave)
                .Skip(1).Where(x => x.Property1 is not null).Subscribe(_ =>
                {
                    Crystal.VerifyCanSave();
                }));
            
            // Also sends the initial -1 once it reaches the main thread; nothing is sent while
            // InteractionInvoke is null.
            RUIDisposables.Add(this.WhenAnyValue(x=>x.ToSelectAtomFromIndex).ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(x=>InteractionInvoke?.Invoke('S',x)));
        }


        /// <summary>
        /// The atom editor is otherwise disposed only when a new selection replaces it, so closing
        /// disposes the current one before the base cleanup.
        /// </summary>
        public override void IsClosing()
        {
            SelectedAtom?.Dispose();
            base.IsClosing();
        }

        /// <summary>
        /// Sets which of the six constants the user may edit for a lattice, then calls
        /// VerifyLatticeConstrains so the locked ones take their derived values.
        /// </summary>
        private void ChangeEnableLatticeParameters(Lattice? lattice, SpaceGroupInfo? sg)
        {
            switch (lattice)
            {
                case Lattice.Cubic:
                {
                    ChangeIsAEnable.OnNext(true);
                    ChangeIsBEnable.OnNext(false);
                    ChangeIsCEnable.OnNext(false);
                    ChangeIsAlphaEnable.OnNext(false);
                    ChangeIsBetaEnable.OnNext(false);
                    ChangeIsGammaEnable.OnNext(false);
                    break;
                }
                // Only a and c are editable; b and the angles are derived, with gamma fixed at
                // 120.
                case Lattice.Hexagonal:
                {
                    ChangeIsAEnable.OnNext(true);
                    ChangeIsBEnable.OnNext(false);
                    ChangeIsCEnable.OnNext(true);
                    ChangeIsAlphaEnable.OnNext(false);
                    ChangeIsBetaEnable.OnNext(false);
                    ChangeIsGammaEnable.OnNext(false);
                    break;
                }
                // Only a and alpha are editable; VerifyLatticeConstrains copies a into b and c,
                // and alpha into beta and gamma.
                case Lattice.Trigonal:
                {
                    ChangeIsAEnable.OnNext(true);
                    ChangeIsBEnable.OnNext(false);
                    ChangeIsCEnable.OnNext(false);
                    ChangeIsAlphaEnable.OnNext(true);
                    ChangeIsBetaEnable.OnNext(false);
                    ChangeIsGammaEnable.OnNext(false);
                    break;
                }
                case Lattice.Tetragonal:
                {
                    ChangeIsAEnable.OnNext(true);
                    ChangeIsBEnable.OnNext(false);
                    ChangeIsCEnable.OnNext(true);
                    ChangeIsAlphaEnable.OnNext(false);
                    ChangeIsBetaEnable.OnNext(false);
                    ChangeIsGammaEnable.OnNext(false);
                    break;
                }
                case Lattice.Orthorhombic:
                {
                    ChangeIsAEnable.OnNext(true);
                    ChangeIsBEnable.OnNext(true);
                    ChangeIsCEnable.OnNext(true);
                    ChangeIsAlphaEnable.OnNext(false);
                    ChangeIsBetaEnable.OnNext(false);
                    ChangeIsGammaEnable.OnNext(false);
                    break;
                }
                // AxisChoice picks the free angle: 0 frees beta, 1 frees gamma and 2 frees alpha.
                // Without a space group the choice is 0, and any other value leaves the angle
                // flags as they were.
                case Lattice.Monoclinic:
                {
                    byte codeChoice =0;

                    if (sg != null)
                        codeChoice = sg.Value.AxisChoice();
                    
                    ChangeIsAEnable.OnNext(true);
                    ChangeIsBEnable.OnNext(true);
                    ChangeIsCEnable.OnNext(true);
                    
                    switch (codeChoice)
                    {
                        case 0:
                            ChangeIsAlphaEnable.OnNext(false);
                            ChangeIsBetaEnable.OnNext(true);
                            ChangeIsGammaEnable.OnNext(false);
                            break;
                        case 1:
                            ChangeIsAlphaEnable.OnNext(false);
                            ChangeIsBetaEnable.OnNext(false);
                            ChangeIsGammaEnable.OnNext(true);
                            break;
                        case 2:
                            ChangeIsAlphaEnable.OnNext(true);
                            ChangeIsBetaEnable.OnNext(false);
                            ChangeIsGammaEnable.OnNext(false);
                            break;
                    }
                    
                    break;
                }
                // Triclinic, no lattice and any unlisted value make all six constants editable.
                case Lattice.Triclinic:
                default:
                {
                    ChangeIsAEnable.OnNext(true);
                    ChangeIsBEnable.OnNext(true);
                    ChangeIsCEnable.OnNext(true);
                    ChangeIsAlphaEnable.OnNext(true);
                    ChangeIsBetaEnable.OnNext(true);
                    ChangeIsGammaEnable.OnNext(true);
                    break;
                }
            }
            
            VerifyLatticeConstrains();
        }

        /// <summary>
        /// Writes to the crystal in VerifyLatticeConstrains fire the constants subscription; this
        /// flag stops that from re-entering.
        /// </summary>
        private bool isChanginLatticeConstrain=false;
        /// <summary>
        /// Reads the picker, not Crystal.Lattice. Each write is made only when the value differs,
        /// so unchanged constants raise no notifications.
        /// </summary>
        private void VerifyLatticeConstrains()
        {
            if (isChanginLatticeConstrain) return;
            isChanginLatticeConstrain = true;
                
            switch ((Lattice?)SelectedLattices)
                {
                    // For example, a = 5.4 and b = 5.0 become a = b = c = 5.4, with all angles at
                    // 90.
                    case Lattice.Cubic:
                    {
                        
                        if (Crystal!.B != Crystal.A)
                            Crystal.B = Crystal.A;
                        if (Crystal.C != Crystal.A)
                            Crystal.C = Crystal.A;
                        
                        if (Crystal.Alpha != 90)
                            Crystal.Alpha = 90;
                        if (Crystal.Beta != 90)
                            Crystal.Beta = 90;
                        if (Crystal.Gamma != 90)
                            Crystal.Gamma = 90;
                        break;
                    }
                    // All three edges follow a and both other angles follow alpha, so alpha = 80
                    // gives alpha = beta = gamma = 80.
                    case Lattice.Trigonal:
                    {
                        if (Crystal!.B != Crystal.A)
                            Crystal.B = Crystal.A;
                        
                        if (Crystal.C != Crystal.A)
                            Crystal.C = Crystal.A;
                        
                        if (Crystal.Beta != Crystal.Alpha)
                            Crystal.Beta = Crystal.Alpha;
                        
                        if (Crystal.Gamma != Crystal.Alpha)
                            Crystal.Gamma = Crystal.Alpha;
                        break;
                    }
                    case Lattice.Hexagonal:
                    {
                        if (Crystal!.B != Crystal.A)
                            Crystal.B = Crystal.A;
                        
                        if (Crystal.Alpha != 90)
                            Crystal.Alpha = 90;
                        if (Crystal.Beta != 90)
                            Crystal.Beta = 90;
                        if (Crystal.Gamma != 120)
                            Crystal.Gamma = 120;
                        break;
                    }
                    case Lattice.Tetragonal:
                    {
                        if (Crystal!.B != Crystal.A)
                            Crystal.B = Crystal.A;

                        if (Crystal.Alpha != 90)
                            Crystal.Alpha = 90;
                        if (Crystal.Beta != 90)
                            Crystal.Beta = 90;
                        if (Crystal.Gamma != 90)
                            Crystal.Gamma = 90;
                        break;
                    }
                    case Lattice.Orthorhombic:
                    {
                        if (Crystal!.Alpha != 90)
                            Crystal.Alpha = 90;
                        if (Crystal.Beta != 90)
                            Crystal.Beta = 90;
                        if (Crystal.Gamma != 90)
                            Crystal.Gamma = 90;
                        break;
                    }
                    // A null SelectedSG gives choice 0; each case fixes the two angles that are
                    // not free at 90.
                    case Lattice.Monoclinic:
                    {
                        var codeChoice = ((SpaceGroupInfo?)SelectedSG)?.AxisChoice() ?? 0;
                        
                        switch (codeChoice)
                        {
                            case 0:
                                if (Crystal!.Alpha != 90)
                                    Crystal.Alpha = 90;
                                if (Crystal.Gamma != 90)
                                    Crystal.Gamma = 90;
                                break;
                            case 1:
                                if (Crystal!.Alpha != 90)
                                    Crystal.Alpha = 90;
                                if (Crystal.Beta != 90)
                                    Crystal.Beta = 90;
                                break;
                            case 2:
                                if (Crystal!.Beta != 90)
                                    Crystal.Beta = 90;
                                if (Crystal.Gamma != 90)
                                    Crystal.Gamma = 90;
                                break;
                        }
                        break;
                    }
                    // Triclinic and no lattice impose no constraint.
                    default:
                    {
                        break;
                    }
                }

                isChanginLatticeConstrain = false;
        }
        
        /// <summary>
        /// The first call sets the reactive property. Later calls go through the subject, so each
        /// call emits, even with the same list, and rebuilds the atom editor.
        /// </summary>
        public void SetSelectedAtoms(IReadOnlyList<AtomToShow> value)
        {
            if(SelectedAtoms is null)
                SelectedAtoms = value;
            else
                changeSelectedAtoms.OnNext(value);
        }

        /// <summary>
        /// Appends an empty atom with the current space group's Wyckoff list, then passes its index
        /// to the view for selection.
        /// </summary>
        private void AddAtom()
        {
            var atomAdded=new AtomToShow(new DBAtom(), Crystal.SpaceGroup?.WyckoffInfos, 
                UIThreadServices);

            Crystal.Atoms.Add(atomAdded);
            
            int toSelect = -1; 
            toSelect = Crystal.Atoms.IndexOf(atomAdded);

            ToSelectAtomFromIndex = toSelect;
        }
        
        /// <summary>
        /// Removes every atom of the selection; a null or empty selection does nothing.
        /// </summary>
        private void DeleteAtoms()
        {
            if (SelectedAtoms is null || SelectedAtoms.Count == 0)
                return;

            Crystal.Atoms.RemoveMany(SelectedAtoms);
        }

        /// <summary>
        /// The refill is queued on the UI thread and not awaited, so callers go on before the lists
        /// change. Reflections are ordered by D, largest first.
        /// </summary>
        private void UpdateReflectionsXY()
        {
            UIThreadServices.RunOnUIThreadAsync(()=>
            {
                ReflectionsXY.Clear();
                ReflectionsXY.AddRange(_crystalToShow.GetAllIntensityFromReflectionsLockSlim());
                Reflections.Clear();
                Reflections.AddRange(_crystalToShow.GetReflectionsLockSlim().OrderByDescending(x => x.D));
            });
        }
        
    }
}
