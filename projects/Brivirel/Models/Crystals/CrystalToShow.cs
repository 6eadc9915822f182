/*
 * Wraps one crystal entry for a data-bound editor, serving it either from a lightweight list entry
 * (an array of DBCrystalToShowInList plus an index) or from a full DBCrystal record. While the
 * index is non-negative, the identifier, symmetry and inclusion-date getters read the list entry.
 * The first setter that writes creates a record through the dBCrystal property, whose setter
 * copies the list entry into it, ends list mode, rebuilds Atoms and Reflections, and revalidates.
 * Each property setter marks the object changed, reruns that property's rules from _validations,
 * stores failing messages in _errors and recomputes CanSave. Property and error notifications are
 * posted through IUIThreadServices, and Reflections is guarded by a reader-writer lock whose
 * readers return array snapshots.
 */
using BaseLibrary;
using BaseLibrary.Collections;
using BaseLibrary.Numbers;
using Pelrenia.CIF;
using Pelrenia.Crystallography;
using static Pelrenia.Crystallography.Symbols;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using DynamicData;
using System.Threading;

namespace Brivirel.Models.Crystals
{
    /// <summary>
    /// HasErrors, GetErrors and ErrorsChanged all report what Validate last stored in _errors for
    /// each property.
    /// </summary>
    public class CrystalToShow : INotifyPropertyChanged, INotifyDataErrorInfo
    {

        private IUIThreadServices uiThreadServices;

        /// <summary>
        /// Used only for the HasAnyData check in ValidateAndCanSave.
        /// </summary>
        private ICrystalServices crystalServices;

        private DBCrystalToShowInList[]? dbCrystalsToShow;
        private DBCrystal? _dBCrystal;
        /// <summary>
        /// The only way the record is swapped. Any assignment of a different instance runs
        /// SettedDBCystal, including the implicit one done by ??= in the public setters. Assigning
        /// the same instance does nothing. Assigning null only stores it, because SettedDBCystal
        /// returns on null.
        /// </summary>
        private DBCrystal? dBCrystal
        {
            set
            {
                if (_dBCrystal == value)
                    return;
                _dBCrystal = value;
                SettedDBCystal();
            }
            get
            {
                return _dBCrystal;
            }
        }
        /// <summary>
        /// Null once list mode has ended (array dropped) or while the index is negative. The
        /// constructor's index is used unchecked, so it must lie within the array.
        /// </summary>
        private DBCrystalToShowInList? dBCrystalToShow
        {
            get
            {
                if (dbCrystalsToShow == null || _dbIndex < 0)
                    return null;
                return dbCrystalsToShow[_dbIndex];
            }
        }

        /// <summary>
        /// -1 means record mode. SettedDBCystal sets it back to -1 after copying the entry.
        /// </summary>
        private int _dbIndex = -1;
        /// <summary>
        /// Fixed at construction (the list index in list mode) and copied into each record assigned
        /// later.
        /// </summary>
        public int IDDictionary { get; }

        /// <summary>
        /// Prefers the list entry's id, then the record's id, and yields 0 when neither exists.
        /// </summary>
        public int DBCrystalId => dBCrystalToShow?.DBCrystalId ?? (dBCrystal?.DBCrystalId ?? 0);

        public string? Database
        {
            get => dBCrystalToShow.HasValue ? dBCrystalToShow.Value.Database : dBCrystal?.Database;
            // Reads come from the list entry in list mode, but writes always go to the record.
            // Example: the entry holds Database "X" and "Y" is written. The ??= assigns a new
            // DBCrystal, so SettedDBCystal copies "X" and the other entry fields and sets the
            // index to -1. Database is then overwritten with "Y" and SetChanged runs.
            set
            {
                if (dBCrystal?.Database == value)
                    return;
                (dBCrystal ??= new DBCrystal()).Database = value;
                // SetChanged receives the caller's name through CallerMemberName, so it validates
                // and raises the property being set.
                SetChanged();
            }
        }
        public string? Code
        {
            get => dBCrystalToShow.HasValue ? dBCrystalToShow.Value.Code : dBCrystal?.DataBaseCode;
            set
            {
                if (dBCrystal?.DataBaseCode == value)
                    return;
                (dBCrystal ??= new DBCrystal()).DataBaseCode = value;
                SetChanged();
            }
        }
        public string? CIF
        {
            get
            {
                // Read only from the record, so it is null throughout list mode.
                return dBCrystal?.CIFFile;
            }
            set
            {
                if (dBCrystal?.CIFFile == value)
                    return;
                (dBCrystal ??= new DBCrystal()).CIFFile = value;
                SetChanged();
            }
        }
        /// <summary>
        /// Mirror of the record's DBReflections, filled by SettedDBCystal and AfterSavedOrNotInDB.
        /// The LockSlim helpers below take reflectionslockSlim around each change and each read.
        /// </summary>
        public ObservableCollection<DBReflection> Reflections { get; } = [];
        private System.Threading.ReaderWriterLockSlim reflectionslockSlim = new System.Threading.ReaderWriterLockSlim();
        public string? Observation
        {
            get
            {
                return dBCrystal?.Observation;
            }
            set
            {
                if (dBCrystal?.Observation == value)
                    return;
                (dBCrystal ??= new DBCrystal()).Observation = value;
                SetChanged();
            }
        }
        public string? ChemicalName
        {
            get => dBCrystalToShow.HasValue ? dBCrystalToShow.Value.ChemicalName : dBCrystal?.ChemicalName;
            set
            {
                if (dBCrystal?.ChemicalName == value)
                    return;
                (dBCrystal ??= new DBCrystal()).ChemicalName = value;
                SetChanged();
            }
        }
        public string? MineralName
        {
            get => dBCrystalToShow.HasValue ? dBCrystalToShow.Value.MineralName : dBCrystal?.MineralName;
            set
            {
                if (dBCrystal?.MineralName == value)
                    return;
                (dBCrystal ??= new DBCrystal()).MineralName = value;
                SetChanged();
            }
        }

        public string? ChemicalFormula
        {
            get
            {
                return dBCrystalToShow.HasValue ? dBCrystalToShow.Value.ChemicalFormula : dBCrystal?.ChemicalFormula;
            }
            set
            {
                if (dBCrystal?.ChemicalFormula == value)
                    return;
                (dBCrystal ??= new DBCrystal()).ChemicalFormula = value;
                SetChanged();
            }
        }
        public DateOnly? DBIncluded
        {
            get
            {
                // Record mode: DateOnly.MinValue stands for "not yet included" and is shown as
                // null.
                if (dBCrystalToShow is null)
                    return dBCrystal is null || dBCrystal.DBIncluded == DateOnly.MinValue ? null : dBCrystal.DBIncluded;
                // In list mode the entry exists here, so its date is returned as is, even when it
                // is MinValue.
                return dBCrystalToShow.HasValue ? dBCrystalToShow.Value.DBIncluded : null;
            }
        }

        public DateOnly? DBUpdated
        {
            get
            {
                // Has no list-mode branch, so it stays null until a record exists. MinValue is
                // also mapped to null.
                return dBCrystal?.DBUpdated == DateOnly.MinValue ? null : (dBCrystal?.DBUpdated);
            }
        }
        public string? Journal
        {
            get => dBCrystal?.Reference?.Journal;
            // The reference setters create both the record and its DBReference on first write.
            // Writing Journal on an empty wrapper therefore leaves a reference with only Journal
            // filled.
            set
            {
                if (dBCrystal?.Reference?.Journal == value)
                    return;
                (dBCrystal ??= new DBCrystal()).Reference ??= new DBReference();
                dBCrystal.Reference.Journal = value;
                SetChanged();
            }
        }
        public string? Title
        {
            get => dBCrystal?.Reference?.Title;
            set
            {
                if (dBCrystal?.Reference?.Title == value)
                    return;
                (dBCrystal ??= new DBCrystal()).Reference ??= new DBReference();
                dBCrystal.Reference.Title = value;
                SetChanged();
            }
        }
        public string? Authors
        {
            get => dBCrystal?.Reference?.Authors;
            set
            {
                if (dBCrystal?.Reference?.Authors == value)
                    return;
                (dBCrystal ??= new DBCrystal()).Reference ??= new DBReference();
                dBCrystal.Reference.Authors = value;
                SetChanged();
            }
        }
        public int Year
        {
            get
            {
                // Reads 0 when there is no record or no reference. The Year rule rejects only
                // negatives, so 0 passes.
                return dBCrystal?.Reference?.Year ?? 0;
            }
            set
            {
                if (dBCrystal?.Reference?.Year == value)
                    return;
                (dBCrystal ??= new DBCrystal()).Reference ??= new DBReference();
                dBCrystal.Reference.Year = value;
                SetChanged();
            }
        }
        public int Volume
        {
            get
            {
                return dBCrystal?.Reference?.Volume ?? 0;
            }
            set
            {
                if (dBCrystal?.Reference?.Volume == value)
                    return;
                (dBCrystal ??= new DBCrystal()).Reference ??= new DBReference();
                dBCrystal.Reference.Volume = value;
                SetChanged();
            }
        }
        public int PageStart
        {
            get
            {
                return dBCrystal?.Reference?.PageStart ?? 0;
            }
            set
            {
                if (dBCrystal?.Reference?.PageStart == value)
                    return;
                (dBCrystal ??= new DBCrystal()).Reference ??= new DBReference();
                dBCrystal.Reference.PageStart = value;
                SetChanged();
            }
        }
        public SpaceGroupInfo? SpaceGroup
        {
            get
            {
                // Record mode: a missing record or crystallographic block makes the lifted
                // comparison false, so null is returned.
                if (dBCrystalToShow == null)
                {
                    if (dBCrystal?.DBCrystallographic?.SpaceGroupIndex >= 0)
                        return Symbols.SpaceGroups[dBCrystal.DBCrystallographic.SpaceGroupIndex];
                    return null;
                }
                // The setter stores null as -1, so any negative index reads back as null.
                if (dBCrystalToShow.Value.SpaceGroupIndex < 0)
                    return null;
                return Symbols.SpaceGroups[dBCrystalToShow.Value.SpaceGroupIndex];
            }
            set
            {
                // Skips the write when nothing would change: the same index, or null while the
                // stored index is already negative. With no record or block the comparisons are
                // false, so the value is written and the objects are created.
                if ((value != null && dBCrystal?.DBCrystallographic?.SpaceGroupIndex == value.Value.Index) ||
                    (value == null && dBCrystal?.DBCrystallographic?.SpaceGroupIndex < 0))
                    return;
                (dBCrystal ??= new DBCrystal()).DBCrystallographic ??= new DBCrystallographic();
                dBCrystal.DBCrystallographic.SpaceGroupIndex = value == null ? -1 : value.Value.Index;
                SetChanged();
            }
        }
        public Lattice? Lattice
        {
            get
            {
                // An explicit LatticeIndex wins. In list mode it comes from the entry; in record
                // mode it comes from the crystallographic block, defaulting to -1.
                int e = dBCrystalToShow == null ? dBCrystal?.DBCrystallographic?.LatticeIndex ?? -1 : dBCrystalToShow.Value.LatticeIndex;
                if (e >= 0)
                    return (Lattice)(byte)e;
                // With no explicit lattice, the getter falls back to the space group's own
                // lattice, so Lattice is non-null whenever SpaceGroup is. Example: LatticeIndex -1
                // with a valid space group returns that group's Lattice.
                var r = SpaceGroup;
                if (r == null)
                    return null;
                return r.Value.Lattice;
            }
            set
            {
                // Compares against the stored index only, not the fallback. Setting the lattice
                // the space group already implies therefore still stores it explicitly and marks
                // the object changed.
                if ((value != null && dBCrystal?.DBCrystallographic?.LatticeIndex == (int)value.Value) ||
                    (value == null && dBCrystal?.DBCrystallographic?.LatticeIndex < 0))
                    return;
                (dBCrystal ??= new DBCrystal()).DBCrystallographic ??= new DBCrystallographic();
                dBCrystal.DBCrystallographic.LatticeIndex = value == null ? -1 : (int)value.Value;
                SetChanged();
            }
        }
        public double A
        {
            get
            {
                // Cell parameters live only in the record; without one they read 0, which the
                // length and angle rules report as invalid.
                return dBCrystal?.DBCrystallographic?.A ?? 0L;
            }
            set
            {
                if (dBCrystal?.DBCrystallographic?.A == value)
                    return;
                (dBCrystal ??= new DBCrystal()).DBCrystallographic ??= new DBCrystallographic();
                dBCrystal.DBCrystallographic.A = value;
                SetChanged();
            }
        }
        public double B
        {
            get
            {
                return dBCrystal?.DBCrystallographic?.B ?? 0L;
            }
            set
            {
                if (dBCrystal?.DBCrystallographic?.B == value)
                    return;
                (dBCrystal ??= new DBCrystal()).DBCrystallographic ??= new DBCrystallographic();
                dBCrystal.DBCrystallographic.B = value;
                SetChanged();
            }
        }
        public double C
        {
            get
            {
                return dBCrystal?.DBCrystallographic?.C ?? 0L;
            }
            set
            {
                if (dBCrystal?.DBCrystallographic?.C == value)
                    return;
                (dBCrystal ??= new DBCrystal()).DBCrystallographic ??= new DBCrystallographic();
                dBCrystal.DBCrystallographic.C = value;
                SetChanged();
            }
        }
        public double Alpha
        {
            get
            {
                return dBCrystal?.DBCrystallographic?.Alpha ?? 0L;
            }
            set
            {
                if (dBCrystal?.DBCrystallographic?.Alpha == value)
                    return;
                (dBCrystal ??= new DBCrystal()).DBCrystallographic ??= new DBCrystallographic();
                dBCrystal.DBCrystallographic.Alpha = value;
                SetChanged();
            }
        }
        public double Beta
        {
            get
            {
                return dBCrystal?.DBCrystallographic?.Beta ?? 0L;
            }
            set
            {
                if (dBCrystal?.DBCrystallographic?.Beta == value)
                    return;
                (dBCrystal ??= new DBCrystal()).DBCrystallographic ??= new DBCrystallographic();
                dBCrystal.DBCrystallographic.Beta = value;
                SetChanged();
            }
        }
        public double Gamma
        {
            get
            {
                return dBCrystal?.DBCrystallographic?.Gamma ?? 0L;
            }
            set
            {
                if (dBCrystal?.DBCrystallographic?.Gamma == value)
                    return;
                (dBCrystal ??= new DBCrystal()).DBCrystallographic ??= new DBCrystallographic();
                dBCrystal.DBCrystallographic.Gamma = value;
                SetChanged();
            }
        }

        /// <summary>
        /// Volume and density have no setter here and change only through the record, which is why
        /// AfterSavedOrNotInDB raises them explicitly.
        /// </summary>
        public double CellVolume
        {
            get
            {
                return dBCrystal?.DBCrystallographic?.Volume ?? 0L;
            }
        }

        public double Density
        {
            get
            {
                return dBCrystal?.DBCrystallographic?.Density ?? 0L;
            }
        }

        /// <summary>
        /// Editable atom views built from the record's DBAtoms by SettedDBCystal. Add and remove
        /// events on this collection are mirrored back into that list by DBAtoms_CollectionChanged.
        /// </summary>
        private ObservableCollection<AtomToShow> _atoms = [];
        public ObservableCollection<AtomToShow> Atoms
        {
            get { return _atoms; }
            set { _atoms = value; }
        }

        public bool IsChanged
        {
            get { return _isChanged; }
            private set
            {
                if (_isChanged != value)
                {
                    _isChanged = value;
                }
                // Raised on every assignment, even when the value is unchanged.
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set by ValidateAndCanSave and VerifyAllValidations, which use different conditions. Like
        /// IsChanged, it notifies on every assignment.
        /// </summary>
        public bool CanSave
        {
            get { return _canSave; }
            private set
            {
                if (_canSave != value)
                {
                    _canSave = value;
                }
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Maps a property name to the messages of its currently failing rules. A key is present
        /// only when at least one rule failed at that property's last Validate.
        /// </summary>
        private readonly IDictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        /// <summary>
        /// Summary texts set as a side effect of the identifier, space-group/lattice and atom
        /// rules. An empty string means no error.
        /// </summary>
        public string ErrorSGLattice
        {
            get { return _errorSGLattice; }
            set
            {
                if (_errorSGLattice == value)
                    return;
                _errorSGLattice = value;
                RaisePropertyChanged();
            }
        }
        public string ErrorOneIdentifier
        {
            get { return _errorOneIdentifier; }
            set
            {
                if (_errorOneIdentifier == value)
                    return;
                _errorOneIdentifier = value;
                RaisePropertyChanged();
            }
        }
        public string ErrorAtoms
        {
            get { return _errorAtoms; }
            set
            {
                if (_errorAtoms == value)
                    return;
                _errorAtoms = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Maps a property name to its rules. Each rule pairs a predicate that returns true when
        /// the value is invalid with the message to report. Filled once by Validations.
        /// </summary>
        private readonly IDictionary<string, List<(Func<bool>, string)>> _validations = new Dictionary<string, List<(Func<bool>, string)>> { };
        private bool _isChanged;
        private bool _canSave;

        private string _errorSGLattice;
        private string _errorOneIdentifier;
        private string _errorAtoms;

        /// <summary>
        /// List-mode constructor: no record exists yet and IDDictionary is the list index. Atoms is
        /// not linked to any record yet, because DBAtoms_CollectionChanged is first attached in
        /// SettedDBCystal.
        /// </summary>
        public CrystalToShow(
            DBCrystalToShowInList[] dBCrystalsToShow,
            int dbIndex,
            ICrystalServices crystalServices,
            IUIThreadServices threadServices)
        {
            this.dbCrystalsToShow = dBCrystalsToShow ?? throw new ArgumentNullException(nameof(dBCrystalsToShow));
            this._dbIndex = dbIndex;
            this.IDDictionary = dbIndex;
            // Rules are registered here but do not run until a setter or verify call.
            Validations();
            this.crystalServices = crystalServices;
            this.uiThreadServices = threadServices ?? throw new ArgumentNullException(nameof(threadServices));
        }
        public CrystalToShow(DBCrystal dBCrystal,
            int idDictionary,
            ICrystalServices crystalServices,
            IUIThreadServices threadServices)
        {
            this.IDDictionary = idDictionary;
            this.crystalServices = crystalServices ?? throw new ArgumentNullException(nameof(crystalServices));
            // Assigning through the property runs SettedDBCystal, which copies IDDictionary into
            // the record, loads Reflections and Atoms, and attaches the atom handler. Its
            // notifications are skipped because nobody has subscribed yet.
            this.dBCrystal = dBCrystal;
            this.uiThreadServices = threadServices ?? throw new ArgumentNullException(nameof(threadServices));
            // Rules are registered only after the record is set. The validation pass inside
            // SettedDBCystal therefore finds an empty rule table and sets CanSave from the atoms
            // alone.
            Validations();
        }

        public DBCrystal? GetDBCrystal()
        {
            return dBCrystal;
        }

        public void SetDBCrystal(DBCrystal? value)
        {
            // Goes through the private setter, so a different instance triggers the full reload in
            // SettedDBCystal and ends list mode. Passing the current instance does nothing.
            dBCrystal = value;
        }
        /// <summary>
        /// Call after a save, or when the record is known not to be in the database. A positive id
        /// replaces the record's id; 0 or a negative id keeps the old one. Atoms and the object are
        /// then marked as saved.
        /// </summary>
        public void AfterSavedOrNotInDB(int DBIndex)
        {
            if (dBCrystal == null)
                return;
            if (DBIndex > 0 && dBCrystal.DBCrystalId != DBIndex)
                dBCrystal.DBCrystalId = DBIndex;
            Atoms.Foreach(x => x.SavedToDB());
            IsChanged = false;
            // Example: a record whose DBIncluded is MinValue gets today's date there and DBUpdated
            // is untouched. A later call sets DBUpdated instead.
            if (dBCrystal.DBIncluded == DateOnly.MinValue)
                dBCrystal.DBIncluded = DateOnly.FromDateTime(DateTime.Now);
            else
                dBCrystal.DBUpdated = DateOnly.FromDateTime(DateTime.Now);
            // Reflections are reloaded from the record so the view matches it. A null or empty
            // list leaves the collection empty.
            ReflectionsClearLockSlim();
            if (dBCrystal.DBReflections?.Count > 0)
                ReflectionsAddRangeLockSlim(dBCrystal.DBReflections);
            // Only these five are raised here; other properties are not re-announced.
            RaisePropertyChanged(nameof(CellVolume));
            RaisePropertyChanged(nameof(Density));
            RaisePropertyChanged(nameof(ChemicalFormula));
            RaisePropertyChanged(nameof(DBIncluded));
            RaisePropertyChanged(nameof(DBUpdated));
        }
        private void ReflectionsClearLockSlim()
        {
            reflectionslockSlim.EnterWriteLock();
            try
            {
                // Removes items one at a time from the end while holding the write lock, so
                // observers get individual remove events.
                while (Reflections.Count > 0)
                    Reflections.RemoveLast();
            }
            finally
            {
                reflectionslockSlim.ExitWriteLock();
            }
        }

        private void ReflectionsAddRangeLockSlim(IEnumerable<DBReflection> reflections)
        {
            reflectionslockSlim.EnterWriteLock();
            try
            {
                Reflections.AddRange(reflections);
            }
            finally
            {
                reflectionslockSlim.ExitWriteLock();
            }
        }
        public IEnumerable<(double X, double Y)> GetAllIntensityFromReflectionsLockSlim()
        {
            reflectionslockSlim.EnterReadLock();
            try
            {
                // Returns (D, Intensity) pairs as (X, Y). ToArray runs inside the lock, so the
                // caller gets a snapshot that stays valid after the read lock is released; a lazy
                // query would be enumerated outside it.
                return Reflections.Select(x => (x.D, x.Intensity)).ToArray();
            }
            finally
            {
                reflectionslockSlim.ExitReadLock();
            }
        }

        public DBReflection[] GetReflectionsLockSlim()
        {
            reflectionslockSlim.EnterReadLock();
            try
            {
                // Array snapshot taken under the read lock.
                return Reflections.ToArray();
            }
            finally
            {
                reflectionslockSlim.ExitReadLock();
            }
        }

        public void VerifyIsChanged()
        {
            // Once IsChanged is true it is not recomputed. Otherwise it becomes true if any atom
            // reports changes.
            if (!IsChanged)
                IsChanged = Atoms.Any(x => x.IsChanged);
        }
        public void VerifyCanSave()
        {
            // Atoms refresh their own CanSave first, so the aggregate in VerifyAllValidations sees
            // current values.
            Atoms.Foreach(x => x.VerifyCanSave());
            VerifyAllValidations();
        }

        private void SettedDBCystal()
        {
            if (dBCrystal == null)
                return;
            // List mode ends here. The entry's identifiers, symmetry indices, id and inclusion
            // date are copied into the record, the index goes to -1 and the array is dropped. From
            // then on every getter reads the record.
            if (dbCrystalsToShow != null)
            {
                if (_dbIndex >= 0)
                {
                    dBCrystal.Database = dbCrystalsToShow[_dbIndex].Database;
                    dBCrystal.DataBaseCode = dbCrystalsToShow[_dbIndex].Code;
                    (dBCrystal.DBCrystallographic ??= new DBCrystallographic()).SpaceGroupIndex = dbCrystalsToShow[_dbIndex].SpaceGroupIndex;
                    dBCrystal.DBCrystallographic.LatticeIndex = dbCrystalsToShow[_dbIndex].LatticeIndex;
                    dBCrystal.ChemicalName = dbCrystalsToShow[_dbIndex].ChemicalName;
                    dBCrystal.ChemicalFormula = dbCrystalsToShow[_dbIndex].ChemicalFormula;
                    dBCrystal.MineralName = dbCrystalsToShow[_dbIndex].MineralName;
                    dBCrystal.DBCrystalId = dbCrystalsToShow[_dbIndex].DBCrystalId;
                    dBCrystal.DBIncluded = dbCrystalsToShow[_dbIndex].DBIncluded;
                    _dbIndex = -1;
                }
                // Atoms added while in list mode are carried into the record so the rebuild below keeps them.
                foreach (var atom in Atoms)
                    if (atom.GetDBAtom() is DBAtom dba)
                        ((dBCrystal.DBCrystallographic ??= new DBCrystallographic()).DBAtoms ??= []).Add(dba);
                dbCrystalsToShow = null;
            }
            // After this step the record always carries this wrapper's IDDictionary.
            if (dBCrystal.IDDictionary == 0 || dBCrystal.IDDictionary != IDDictionary)
                dBCrystal.IDDictionary = IDDictionary;
            // Reflections are rebuilt from the record's DBReflections under the write lock.
            ReflectionsClearLockSlim();
            ReflectionsAddRangeLockSlim(dBCrystal.DBReflections);
            // The handler is detached while Atoms is rebuilt. Clearing and re-adding then neither
            // removes atoms from DBAtoms, appends duplicates, nor marks the object changed. It is
            // attached again afterwards, which is also the first attachment for list-mode objects.
            Atoms.CollectionChanged -= DBAtoms_CollectionChanged;
            Atoms.Clear();
            // Each atom view gets the current space group's Wyckoff information, read from the
            // record at this point. A missing DBAtoms list leaves Atoms empty.
            for (int i = 0; i < dBCrystal?.DBCrystallographic?.DBAtoms?.Count; i++)
                Atoms.Add(new AtomToShow(dBCrystal.DBCrystallographic.DBAtoms[i], SpaceGroup?.WyckoffInfos, null, null));
            Atoms.CollectionChanged += DBAtoms_CollectionChanged;
            RaisePropertyChanged(nameof(Atoms));
            // Raises every bound property, because the getters may now read from a different
            // source.
            RaiseAllProperties();
            // Reruns every rule, which also resets CanSave from the errors and the atoms.
            VerifyAllValidations();
        }

        /// <summary>
        /// Does nothing when there are no subscribers. Otherwise it posts the event to the UI
        /// thread without waiting, so handlers may run after the caller continues.
        /// </summary>
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            if (PropertyChanged != null)
            {
                try
                {
                    uiThreadServices.RunOnUIThreadAsync(() =>
                    {
                        var args = new PropertyChangedEventArgs(propertyName);
                        PropertyChanged?.Invoke(this, args);
                    });
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        private void SetChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            // Order matters: errors and CanSave are updated before IsChanged and the property
            // notification go out, so handlers see current errors.
            ValidateAndCanSave(propertyName);
            IsChanged = true;
            RaisePropertyChanged(propertyName);
        }
        /// <summary>
        /// Keeps the record's DBAtoms in step with Atoms for Add and Remove only. Other actions
        /// such as Reset or Replace are not mirrored. An added atom creates the record and
        /// crystallographic block if missing, then verifies its own CanSave.
        /// </summary>
        private void DBAtoms_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                        for (int i = 0; i < e.NewItems.Count; i++)
                            if (e.NewItems[i] is AtomToShow obj && obj.GetDBAtom() is DBAtom dba)
                            {
                                (dBCrystal ??= new DBCrystal()).DBCrystallographic ??= new DBCrystallographic();
                                (dBCrystal.DBCrystallographic.DBAtoms ??= []).Add(dba);
                                obj.VerifyCanSave();
                            }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removal matches the DBAtom instances held by the removed views; absent ones
                    // are ignored.
                    for (int i = 0; i < e.OldItems?.Count; i++)
                        if (e.OldItems[i] is AtomToShow obj && obj.GetDBAtom() is DBAtom dba)
                            dBCrystal?.DBCrystallographic?.DBAtoms?.Remove(dba);
                    break;
            }
            // Every event, whatever its action, validates the Atoms rule and sets IsChanged.
            SetChanged(nameof(Atoms));
        }

        private void RaiseAllProperties()
        {
            RaisePropertyChanged(nameof(IDDictionary));
            RaisePropertyChanged(nameof(Database));
            RaisePropertyChanged(nameof(Code));
            RaisePropertyChanged(nameof(CIF));
            RaisePropertyChanged(nameof(Reflections));
            RaisePropertyChanged(nameof(Observation));
            RaisePropertyChanged(nameof(ChemicalName));
            RaisePropertyChanged(nameof(MineralName));
            RaisePropertyChanged(nameof(ChemicalFormula));
            RaisePropertyChanged(nameof(DBIncluded));
            RaisePropertyChanged(nameof(DBUpdated));
            RaisePropertyChanged(nameof(Journal));
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(Authors));
            RaisePropertyChanged(nameof(Year));
            RaisePropertyChanged(nameof(Volume));
            RaisePropertyChanged(nameof(PageStart));
            RaisePropertyChanged(nameof(SpaceGroup));
            RaisePropertyChanged(nameof(Lattice));
            RaisePropertyChanged(nameof(A));
            RaisePropertyChanged(nameof(B));
            RaisePropertyChanged(nameof(C));
            RaisePropertyChanged(nameof(Alpha));
            RaisePropertyChanged(nameof(Beta));
            RaisePropertyChanged(nameof(Gamma));
            RaisePropertyChanged(nameof(CellVolume));
            RaisePropertyChanged(nameof(Density));
            RaisePropertyChanged(nameof(Atoms));
        }
        /// <summary>
        /// Public entry point that reruns every rule and recomputes CanSave.
        /// </summary>
        public void VerifyValidations()
        {
            VerifyAllValidations();
        }
        private void Validations()
        {
            // Identifier rule shared by the five identifier properties. It first reruns validation
            // for any of them that still holds stored errors, then sets ErrorOneIdentifier. It
            // returns false, so it never adds to _errors or lowers CanSave; its result shows only
            // through ErrorOneIdentifier.
            Func<bool> v = () =>
            {
                if (_errors.ContainsKey(nameof(Database)))
                    ValidateAndCanSave(nameof(Database));
                if (_errors.ContainsKey(nameof(Code)))
                    ValidateAndCanSave(nameof(Code));
                if (_errors.ContainsKey(nameof(ChemicalFormula)))
                    ValidateAndCanSave(nameof(ChemicalFormula));
                if (_errors.ContainsKey(nameof(ChemicalName)))
                    ValidateAndCanSave(nameof(ChemicalName));
                if (_errors.ContainsKey(nameof(MineralName)))
                    ValidateAndCanSave(nameof(MineralName));
                // Passes when both Database and Code are filled, or when any one name or the
                // formula is. Example: Database set, Code blank and no names gives the error; only
                // MineralName set clears it.
                if ((string.IsNullOrWhiteSpace(Database) || string.IsNullOrWhiteSpace(Code)) &&
                    string.IsNullOrWhiteSpace(ChemicalFormula) && string.IsNullOrWhiteSpace(ChemicalName) &&
                    string.IsNullOrWhiteSpace(MineralName))
                    ErrorOneIdentifier = "Must have an identifier";
                else
                    ErrorOneIdentifier = string.Empty;
                return false;
            };
            _validations.Add(nameof(Database), [(v, "Must have an identifier")]);
            _validations.Add(nameof(Code), [(v, "Must have an identifier")]);
            _validations.Add(nameof(ChemicalFormula), [(v, "Must have an identifier")]);
            _validations.Add(nameof(ChemicalName), [(v, "Must have an identifier")]);
            _validations.Add(nameof(MineralName), [(v, "Must have an identifier")]);
            // Shared space-group/lattice rule. When either property still holds an error, it is
            // revalidated first so the pair stays consistent. Recursion stops because Validate
            // removes a key before rerunning its rules: Validate(SpaceGroup) removes SpaceGroup
            // and runs this rule, which revalidates Lattice, and that inner run finds neither key.
            Func<bool> SGL = () =>
            {
                if (_errors.ContainsKey(nameof(SpaceGroup)))
                    ValidateAndCanSave(nameof(SpaceGroup));
                if (_errors.ContainsKey(nameof(Lattice)))
                    ValidateAndCanSave(nameof(Lattice));
                // Because Lattice falls back to the space group, this is true only when neither is
                // set.
                var v = SpaceGroup is null && Lattice is null;
                if (v)
                    ErrorSGLattice = "Lattice or Space Group is required";
                else
                    ErrorSGLattice = string.Empty;
                return v;
            };
            _validations.Add(nameof(SpaceGroup), [(SGL, "Lattice or Space Group is required")]);
            _validations.Add(nameof(Lattice), [(SGL, "Lattice or Space Group is required")]);
            // NaN fails every comparison, so it is tested separately. Example: A = 0 or NaN is
            // reported; A = 5.4 passes.
            _validations.Add(nameof(A), [(() => A <= 0 || NumbersMethods.IsNaN(A), "Length lattice parameters must be greater than zero")]);
            _validations.Add(nameof(B), [(() => B <= 0 || NumbersMethods.IsNaN(B), "Length lattice parameters must be greater than zero")]);
            _validations.Add(nameof(C), [(() => C <= 0 || NumbersMethods.IsNaN(C), "Length lattice parameters must be greater than zero")]);
            // Angles must lie strictly between 0 and 180: 90 passes, while 0 and 180 fail.
            _validations.Add(nameof(Alpha), [(() => Alpha <= 0 || Alpha >= 180 || NumbersMethods.IsNaN(Alpha), "Lattice angle parameters must be >0 and <180")]);
            _validations.Add(nameof(Beta), [(() => Beta <= 0 || Beta >= 180 || NumbersMethods.IsNaN(Beta), "Lattice angle parameters must be >0 and <180")]);
            _validations.Add(nameof(Gamma), [(() => Gamma <= 0 || Gamma >= 180 || NumbersMethods.IsNaN(Gamma), "Lattice angle parameters must be >0 and <180")]);
            // Fails on an empty atom list and keeps ErrorAtoms in step.
            _validations.Add(nameof(Atoms), [(() =>
            {
                var v = Atoms.Count == 0;
                if (v)
                    ErrorAtoms = "Must have at least one atom";
                else
                    ErrorAtoms = string.Empty;
                return v;
            }, "Must have at least one atom")]);
            // 0, the value read when there is no reference, passes.
            _validations.Add(nameof(Year), [(() => Year < 0, "Year must be positive")]);
        }
        private List<string>? GetError(string par)
        {
            if (string.IsNullOrEmpty(par) || !_validations.ContainsKey(par))
                return null;
            // Runs each rule for the property and keeps the messages of those that report invalid.
            // Returns null for an empty or unknown name and an empty list when all rules pass.
            // Rules may also set the Error* properties.
            return _validations[par].Where(x => x.Item1()).Select(x => x.Item2).ToList();
        }
        /// <summary>
        /// True while any property has a stored error list; Validate never stores an empty one.
        /// </summary>
        public bool HasErrors => _errors.Any();

        public IEnumerable GetErrors(string propertyName)
        {
            // A null or blank name returns every stored message across all properties.
            if (string.IsNullOrWhiteSpace(propertyName))
                return _errors.SelectMany(x => x.Value);
            if (_errors.ContainsKey(propertyName) && _errors[propertyName].Any())
                return _errors[propertyName];
            // A fresh empty list when the property has no errors.
            return new List<string>();
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;
        /// <summary>
        /// Used for single-property changes. It revalidates one property and recomputes CanSave;
        /// with no record, CanSave is false.
        /// </summary>
        protected void ValidateAndCanSave([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            Validate(propertyName);
            // On this path CanSave requires no stored errors and HasAnyData; VerifyAllValidations
            // also requires the atoms.
            CanSave = !_errors.Any() && dBCrystal != null && crystalServices.HasAnyData(dBCrystal);
        }
        /// <summary>
        /// Replaces the property's stored errors with a fresh evaluation. ErrorsChanged is posted
        /// to the UI thread each time, even when nothing changed. Blank names are ignored.
        /// </summary>
        protected void Validate([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            if (!string.IsNullOrWhiteSpace(propertyName))
            {
                if (_errors.ContainsKey(propertyName))
                    _errors.Remove(propertyName);
                var errors = GetError(propertyName);
                if (errors?.Count > 0)
                    _errors.Add(propertyName, errors);
                uiThreadServices.RunOnUIThreadAsync(() => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName)));
            }
        }
        private void VerifyAllValidations()
        {
            // Validates every registered property, raising ErrorsChanged once per key.
            _validations.Foreach(x => Validate(x.Key));
            // Example: with no stored errors but one atom whose CanSave is false, CanSave becomes
            // false.
            CanSave = !_errors.Any() && Atoms.Count > 0 && !Atoms.Any(x => !x.CanSave);
        }
    }
}
