using Pelrenia.CIF;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

using BaseLibrary;
using BaseLibrary.Collections;
using BaseLibrary.Numbers;

using Pelrenia.Crystallography;
using static Pelrenia.Crystallography.Symbols;
using Pelrenia.Objects.Atoms;

using DynamicData;

using Brivirel.Models.Crystals;

namespace Brivirel.ViewModels.Crystals;

/// <summary>
/// View model for crystal data displayed in UI controls.
/// </summary>
public class CrystalToShow : ValidatableObservableModel, ITrackedCrystal
{
    public ObservableCollection<DBReflection> Reflections { get; } = new();

    private ICrystalServices crystalServices;
    private DBCrystalToShowInList[]? dbCrystalsToShow;
    private DBCrystal? _dBCrystal;
    private DBCrystal? dBCrystal
    {
        get => _dBCrystal;
        set
        {
            if (_dBCrystal == value)
                return;
            _dBCrystal = value;
            SettedDBCystal();
        }
    }
    /// <summary>
    /// Row view used only while the instance still wraps a list entry. It is null once a full
    /// record has been set, or when the index is negative.
    /// </summary>
    private DBCrystalToShowInList? dBCrystalToShow => dbCrystalsToShow is null || _dbIndex < 0 ? (DBCrystalToShowInList?)null : dbCrystalsToShow[_dbIndex];
    private int _dbIndex = -1;
    /// <summary>
    /// Gets the ID from database.
    /// </summary>
    public int IDDictionary { get; }
    /// <summary>
    /// Gets the database crystal identifier.
    /// </summary>
    public int DBCrystalId
        => dBCrystalToShow is null
            ? dBCrystal is null
                ? 0
                : dBCrystal.DBCrystalId
            : dBCrystalToShow.Value.DBCrystalId;

    /// <summary>
    /// Gets or sets the crystal database location.
    /// </summary>
    public string? Database
    {
        // Getters read the list row first. Setters always write to the record, creating one on
        // first write, so an edit before a record is loaded lands in a fresh empty record.
        get => dBCrystalToShow?.Database ?? dBCrystal?.Database;
        set
        {
            // Equal values are ignored, so re-binding the same value does not mark the record as
            // changed.
            if (dBCrystal?.Database == value)
                return;
            (dBCrystal ??= new()).Database = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the crystal database code.
    /// </summary>
    public string? Code
    {
        get => dBCrystalToShow?.Code ?? dBCrystal?.DataBaseCode;
        set
        {
            if (dBCrystal?.DataBaseCode == value)
                return;
            (dBCrystal ??= new()).DataBaseCode = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the complete CIF document as string.
    /// </summary>
    public string? CIF
    {
        get => dBCrystal?.CIFFile;
        set
        {
            if (dBCrystal?.CIFFile == value)
                return;
            (dBCrystal ??= new()).CIFFile = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the user comments about this structure.
    /// </summary>
    public string? Observation
    {
        get => dBCrystal?.Observation;
        set
        {
            if (dBCrystal?.Observation == value)
                return;
            (dBCrystal ??= new()).Observation = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the chemical component name of the crystal completed and incomplete.
    /// </summary>
    /// <remarks>
    /// 1) dolomite: Ca<sub>0.5</sub>Mg<sub>0.5</sub>CO<sub>3</sub>;
    /// 2) dolomite: Ca<sub>0.5</sub>Mg<sub>0.5</sub>.
    /// </remarks>
    public string? ChemicalName
    {
        get => dBCrystalToShow?.ChemicalName ?? dBCrystal?.ChemicalName;
        set
        {
            if (dBCrystal?.ChemicalName == value)
                return;
            (dBCrystal ??= new()).ChemicalName = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the mineral Name of the crystal.
    /// </summary>
    public string? MineralName
    {
        get => dBCrystalToShow?.MineralName ?? dBCrystal?.MineralName;
        set
        {
            if (dBCrystal?.MineralName == value)
                return;
            (dBCrystal ??= new()).MineralName = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the chemical formula without charge of the crystal.
    /// </summary>
    public string? ChemicalFormula
    {
        get => dBCrystalToShow?.ChemicalFormula ?? dBCrystal?.ChemicalFormula;
        set
        {
            if (dBCrystal?.ChemicalFormula == value)
                return;
            (dBCrystal ??= new()).ChemicalFormula = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets the chemical formula display.
    /// </summary>
    public string ChemicalFormulaDisplay
        => FormulaElectronegativityOrderer.Order(ChemicalFormula);

    /// <summary>
    /// Gets the data included.
    /// </summary>
    public DateOnly? DBIncluded => dBCrystalToShow is not null ? dBCrystalToShow.Value.DBIncluded : dBCrystal is null || dBCrystal.DBIncluded == DateOnly.MinValue ? (DateOnly?)null : dBCrystal.DBIncluded;

    /// <summary>
    /// Gets the data updated, not null only if it has another value than the minimum date.
    /// </summary>
    public DateOnly? DBUpdated => dBCrystal is null || dBCrystal.DBUpdated == DateOnly.MinValue ? (DateOnly?)null : dBCrystal.DBUpdated;

    /// <summary>
    /// Gets or sets the journal.
    /// </summary>
    /// <value>The journal.</value>
    public string? Journal
    {
        get => dBCrystal?.Reference?.Journal;
        set
        {
            if (dBCrystal?.Reference?.Journal == value)
                return;
            (dBCrystal ??= new()).Reference ??= new();
            dBCrystal.Reference.Journal = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    /// <value>The title.</value>
    public string? Title
    {
        get => dBCrystal?.Reference?.Title;
        set
        {
            if (dBCrystal?.Reference?.Title == value)
                return;
            (dBCrystal ??= new()).Reference ??= new();
            dBCrystal.Reference.Title = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the authors.
    /// </summary>
    /// <value>The authors.</value>
    public string? Authors
    {
        get => dBCrystal?.Reference?.Authors;
        set
        {
            if (dBCrystal?.Reference?.Authors == value)
                return;
            (dBCrystal ??= new()).Reference ??= new();
            dBCrystal.Reference.Authors = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the year.
    /// </summary>
    /// <value>The year.</value>
    public int Year
    {
        // A missing reference reads as 0, and the setter below creates the reference on first
        // write.
        get => dBCrystal?.Reference is null ? 0 : dBCrystal.Reference.Year;
        set
        {
            if (dBCrystal?.Reference?.Year == value)
                return;
            (dBCrystal ??= new()).Reference ??= new();
            dBCrystal.Reference.Year = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the volume.
    /// </summary>
    /// <value>The volume.</value>
    public int Volume
    {
        get => dBCrystal?.Reference is null ? 0 : dBCrystal.Reference.Volume;
        set
        {
            if (dBCrystal?.Reference?.Volume == value)
                return;
            (dBCrystal ??= new()).Reference ??= new();
            dBCrystal.Reference.Volume = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the page start.
    /// </summary>
    /// <value>The page start.</value>
    public int PageStart
    {
        get => dBCrystal?.Reference is null ? 0 : dBCrystal.Reference.PageStart;
        set
        {
            if (dBCrystal?.Reference?.PageStart == value)
                return;
            (dBCrystal ??= new()).Reference ??= new();
            dBCrystal.Reference.PageStart = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the space group.
    /// </summary>
    /// <value>The space group.</value>
    public SpaceGroupInfo? SpaceGroup
    {
        get
        {
            // A negative index means "no space group". Without a list row, a missing
            // crystallographic part also yields null, because the lifted comparison is false.
            if (dBCrystalToShow is null)
                return dBCrystal?.DBCrystallographic?.SpaceGroupIndex >= 0
                    ? Symbols.SpaceGroups[dBCrystal.DBCrystallographic.SpaceGroupIndex]
                    : (SpaceGroupInfo?)null;

            return dBCrystalToShow.Value.SpaceGroupIndex >= 0
                ? Symbols.SpaceGroups[dBCrystalToShow.Value.SpaceGroupIndex]
                : (SpaceGroupInfo?)null;
        }
        set
        {
            // No-op when the stored index already matches. Clearing is stored as -1.
            if (value is not null && dBCrystal?.DBCrystallographic?.SpaceGroupIndex == value.Value.Index
                    || value is null && dBCrystal?.DBCrystallographic?.SpaceGroupIndex < 0)
                return;
            (dBCrystal ??= new()).DBCrystallographic ??= new();
            dBCrystal.DBCrystallographic.SpaceGroupIndex = value is null ? -1 : value.Value.Index;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the lattice.
    /// </summary>
    /// <value>The lattice.</value>
    public Lattice? Lattice
    {
        get
        {
            // An index below zero, or an absent one, falls back to the lattice implied by the
            // space group. Clearing the explicit lattice can therefore still leave a displayed
            // Lattice.
            int index = dBCrystalToShow?.LatticeIndex ?? dBCrystal?.DBCrystallographic?.LatticeIndex ?? -1;

            return index >= 0
                ? (Symbols.Lattice?)index
                : SpaceGroup?.Lattice;
        }
        set
        {
            // The raw enum value is compared and stored as an int, with -1 meaning none.
            if (value is not null && dBCrystal?.DBCrystallographic?.LatticeIndex == (int)value.Value
                    || value is null && dBCrystal?.DBCrystallographic?.LatticeIndex < 0)
                return;
            (dBCrystal ??= new()).DBCrystallographic ??= new();
            dBCrystal.DBCrystallographic.LatticeIndex = value is null ? -1 : (int)value.Value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the a.
    /// </summary>
    /// <value>The a.</value>
    public double A
    {
        // Cell parameters read 0 when there is no record or crystallographic part. The validators
        // then report them as invalid, since they must be above 0.
        get => dBCrystal is null ? 0 : dBCrystal.DBCrystallographic is null ? 0 : dBCrystal.DBCrystallographic.A;
        set
        {
            if (dBCrystal?.DBCrystallographic?.A == value)
                return;
            (dBCrystal ??= new()).DBCrystallographic ??= new();
            dBCrystal.DBCrystallographic.A = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the b.
    /// </summary>
    /// <value>The b.</value>
    public double B
    {
        get => dBCrystal is null ? 0 : dBCrystal.DBCrystallographic is null ? 0 : dBCrystal.DBCrystallographic.B;
        set
        {
            if (dBCrystal?.DBCrystallographic?.B == value)
                return;
            (dBCrystal ??= new()).DBCrystallographic ??= new();
            dBCrystal.DBCrystallographic.B = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the c.
    /// </summary>
    /// <value>The c.</value>
    public double C
    {
        get => dBCrystal is null ? 0 : dBCrystal.DBCrystallographic is null ? 0 : dBCrystal.DBCrystallographic.C;
        set
        {
            if (dBCrystal?.DBCrystallographic?.C == value)
                return;
            (dBCrystal ??= new()).DBCrystallographic ??= new();
            dBCrystal.DBCrystallographic.C = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the alpha.
    /// </summary>
    /// <value>The alpha.</value>
    public double Alpha
    {
        get => dBCrystal is null ? 0 : dBCrystal.DBCrystallographic is null ? 0 : dBCrystal.DBCrystallographic.Alpha;
        set
        {
            if (dBCrystal?.DBCrystallographic?.Alpha == value)
                return;
            (dBCrystal ??= new()).DBCrystallographic ??= new();
            dBCrystal.DBCrystallographic.Alpha = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the beta.
    /// </summary>
    /// <value>The beta.</value>
    public double Beta
    {
        get => dBCrystal is null ? 0 : dBCrystal.DBCrystallographic is null ? 0 : dBCrystal.DBCrystallographic.Beta;
        set
        {
            if (dBCrystal?.DBCrystallographic?.Beta == value)
                return;
            (dBCrystal ??= new()).DBCrystallographic ??= new();
            dBCrystal.DBCrystallographic.Beta = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets or sets the gamma.
    /// </summary>
    /// <value>The gamma.</value>
    public double Gamma
    {
        get => dBCrystal is null ? 0 : dBCrystal.DBCrystallographic is null ? 0 : dBCrystal.DBCrystallographic.Gamma;
        set
        {
            if (dBCrystal?.DBCrystallographic?.Gamma == value)
                return;
            (dBCrystal ??= new()).DBCrystallographic ??= new();
            dBCrystal.DBCrystallographic.Gamma = value;
            SetChanged();
        }
    }

    /// <summary>
    /// Gets the Unit cell volume (Å³).
    /// </summary>
    public double CellVolume
        => dBCrystal is null ? 0 : dBCrystal.DBCrystallographic is null ? 0 : dBCrystal.DBCrystallographic.Volume;

    /// <summary>
    /// Gets the crystal density (g/cm³).
    /// </summary>
    public double Density
        => dBCrystal is null ? 0 : dBCrystal.DBCrystallographic is null ? 0 : dBCrystal.DBCrystallographic.Density;

    private ObservableCollection<AtomToShow> _atoms = new();

    /// <summary>
    /// Gets the atoms.
    /// </summary>
    /// <value>The atoms.</value>
    public ObservableCollection<AtomToShow> Atoms
    {
        // Replacing the collection neither rewires DBAtoms_CollectionChanged nor raises a change
        // notification; only the original instance is subscribed.
        get => _atoms; set
        {
            _atoms = value;
        }
    }

    private bool _isChanged;

    /// <summary>
    /// Gets or sets a value indicating whether this instance is changed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is changed; otherwise, <c>false</c>.
    /// </value>
    public bool IsChanged
    {
        get => _isChanged;
        private set
        {
            // The notification is raised even when the value did not change.
            if (_isChanged != value)
                _isChanged = value;
            RaisePropertyChanged();
        }
    }

    private bool _canSave;

    /// <summary>
    /// Gets or sets a value indicating whether this instance can save.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance can save; otherwise, <c>false</c>.
    /// </value>
    public bool CanSave
    {
        get => _canSave;
        private set
        {
            if (_canSave != value)
                _canSave = value;
            RaisePropertyChanged();
        }
    }

    private string _errorSGLattice;
    /// <summary>
    /// Gets or sets the Space Group or Lattice at least one needs to be defined.
    /// </summary>
    public string ErrorSGLattice
    {
        get => _errorSGLattice;
        set
        {
            if (_errorSGLattice == value)
                return;
            _errorSGLattice = value;
            RaisePropertyChanged();
        }
    }

    private string _errorOneIdentifier;
    /// <summary>
    /// Gets or sets the chemical name or mineral or formula or complete or incomplete database identification code as DATABASE:CODE at least one needs to be filled.
    /// </summary>
    public string ErrorOneIdentifier
    {
        get => _errorOneIdentifier;
        set
        {
            if (_errorOneIdentifier == value)
                return;
            _errorOneIdentifier = value;
            RaisePropertyChanged();
        }
    }

    private string _errorAtoms;
    /// <summary>
    /// Gets or sets the atoms need to be defined.
    /// </summary>
    public string ErrorAtoms
    {
        get => _errorAtoms;
        set
        {
            if (_errorAtoms == value)
                return;
            _errorAtoms = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CrystalToShow"/> class.
    /// </summary>
    /// <param name="crystalServices">The crystal services.</param>
    /// <param name="dBCrystalsToShow">The d b crystals to show.</param>
    /// <param name="dbIndex">Index of the database.</param>
    /// <param name="threadServices">The thread services.</param>
    public CrystalToShow(DBCrystalToShowInList[] dBCrystalsToShow, int dbIndex, ICrystalServices crystalServices, IUIThreadServices threadServices)
        : base(threadServices ?? throw new ArgumentNullException(nameof(threadServices)))
    {
        // A null crystalServices is not rejected here, unlike in the other constructor. It is
        // assigned after Validations, which only registers rules.
        dbCrystalsToShow = dBCrystalsToShow ?? throw new ArgumentNullException(nameof(dBCrystalsToShow));
        _dbIndex = dbIndex;
        IDDictionary = dbIndex;
        Validations();
        this.crystalServices = crystalServices;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CrystalToShow"/> class.
    /// </summary>
    /// <param name="crystalServices">The crystal services.</param>
    /// <param name="dBCrystal">The d b crystal.</param>
    /// <param name="idDictionary">The identifier dictionary.</param>
    /// <param name="threadServices">The thread services.</param>
    public CrystalToShow(DBCrystal dBCrystal, int idDictionary, ICrystalServices crystalServices, IUIThreadServices threadServices)
        : base(threadServices ?? throw new ArgumentNullException(nameof(threadServices)))
    {
        IDDictionary = idDictionary;
        this.crystalServices = crystalServices ?? throw new ArgumentNullException(nameof(crystalServices));
        // Assigning through the property runs SettedDBCystal, which loads atoms and reflections
        // and validates. That is why crystalServices is set before this line.
        this.dBCrystal = dBCrystal;
        Validations();
    }

    /// <summary>
    /// Gets the d b crystal.
    /// </summary>
    /// <returns>DBCrystal.</returns>
    public DBCrystal? GetDBCrystal() => dBCrystal;

    /// <summary>
    /// Sets the d b crystal.
    /// </summary>
    /// <param name="value">The value.</param>
    public void SetDBCrystal(DBCrystal? value)
    {
        dBCrystal = value;
    }

    /// <summary>
    /// Gets the cell parameters.
    /// </summary>
    /// <returns>(double, double, double, double, double, double).</returns>
    public (double, double, double, double, double, double) GetCellParameters() => (A, B, C, Alpha, Beta, Gamma);

    /// <summary>
    /// Afters the saved.
    /// </summary>
    /// <param name="DBIndex">Index of the d b.</param>
    public void AfterSavedOrNotInDB(int DBIndex)
    {
        // DBIndex values of 0 or below leave the stored id untouched, which allows the "not in DB"
        // case.
        if (dBCrystal is null)
            return;
        if (DBIndex > 0)
            if (dBCrystal.DBCrystalId != DBIndex)
                dBCrystal.DBCrystalId = DBIndex;
        Atoms.Foreach(x => x.SavedToDB());
        IsChanged = false;

        // The first save stamps DBIncluded; later saves stamp only DBUpdated, using the local
        // date.
        if (dBCrystal.DBIncluded == DateOnly.MinValue)
            dBCrystal.DBIncluded = DateOnly.FromDateTime(DateTime.Now);
        else
            dBCrystal.DBUpdated = DateOnly.FromDateTime(DateTime.Now);

        // Reflections are reloaded from the record because saving may have replaced its reflection
        // list.
        ReflectionsClearLockSlim();
        if (dBCrystal.DBReflections?.Count > 0)
            ReflectionsAddRangeLockSlim(dBCrystal.DBReflections);

        // Volume and density are refreshed because only the saved record holds them; they have no
        // setters here.
        RaisePropertyChanged(nameof(CellVolume));
        RaisePropertyChanged(nameof(Density));
        RaisePropertyChanged(nameof(ChemicalFormula));
        RaisePropertyChanged(nameof(DBIncluded));
        RaisePropertyChanged(nameof(DBUpdated));
    }

    /// <summary>
    /// The write lock guards Reflections for callers on other threads. Readers get array copies, so
    /// enumeration happens outside the lock.
    /// </summary>
    private readonly ReaderWriterLockSlim reflectionslockSlim = new();
    private void ReflectionsClearLockSlim()
    {
        reflectionslockSlim.EnterWriteLock();
        try
        {
            // Items are removed one by one from the end instead of calling Clear, which raises
            // Remove notifications rather than a single Reset.
            while (Reflections.Count > 0)
                Reflections.RemoveLast();
        }
        finally
        {
            reflectionslockSlim.ExitWriteLock();
        }
    }
    private void ReflectionsAddLockSlim(DBReflection reflection)
    {
        reflectionslockSlim.EnterWriteLock();
        try
        {
            Reflections.Add(reflection);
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

    public IEnumerable<(double D, double Intensity)> GetAllIntensityFromReflectionsLockSlim()
    {
        reflectionslockSlim.EnterReadLock();
        try
        {
            // ToArray is needed: a lazy Select would enumerate after the read lock had been
            // released.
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
            return [.. Reflections];
        }
        finally
        {
            reflectionslockSlim.ExitReadLock();
        }
    }

    /// <summary>
    /// Verifies the is changed.
    /// </summary>
    public void VerifyIsChanged()
    {
        // Once set, IsChanged stays true; only AfterSavedOrNotInDB resets it.
        if (!IsChanged)
            IsChanged = Atoms.Any(x => x.IsChanged);
    }

    /// <summary>
    /// Verifies the can save of the atoms and all validations.
    /// </summary>
    public void VerifyCanSave()
    {
        // Atoms are verified first so that ApplyCanSaveOnVerifyAll sees their current CanSave.
        Atoms.Foreach(x => x.VerifyCanSave());
        VerifyAllValidations();
    }

    /// <summary>
    /// Fires whenever a different record is assigned. If the instance was built from a list row,
    /// the row's summary fields are copied onto the record and the row is dropped, so from then on
    /// every getter reads the full record only. Without clearing _dbIndex and dbCrystalsToShow the
    /// getters would keep preferring the stale row values over later edits.
    /// </summary>
    private void SettedDBCystal()
    {
        if (dBCrystal is null)
            return;

        if (dbCrystalsToShow is not null)
        {
            if (_dbIndex >= 0)
            {
                dBCrystal.Database = dbCrystalsToShow[_dbIndex].Database;
                dBCrystal.DataBaseCode = dbCrystalsToShow[_dbIndex].Code;
                (dBCrystal.DBCrystallographic ??= new()).SpaceGroupIndex = dbCrystalsToShow[_dbIndex].SpaceGroupIndex;
                dBCrystal.DBCrystallographic.LatticeIndex = dbCrystalsToShow[_dbIndex].LatticeIndex;
                dBCrystal.ChemicalName = dbCrystalsToShow[_dbIndex].ChemicalName;
                dBCrystal.ChemicalFormula = dbCrystalsToShow[_dbIndex].ChemicalFormula;
                dBCrystal.MineralName = dbCrystalsToShow[_dbIndex].MineralName;
                dBCrystal.DBCrystalId = dbCrystalsToShow[_dbIndex].DBCrystalId;
                dBCrystal.DBIncluded = dbCrystalsToShow[_dbIndex].DBIncluded;
                // Setting the index to -1 makes dBCrystalToShow null even before the array is
                // released; both must be cleared for the getters to fall through to dBCrystal.
                _dbIndex = -1;
            }
            // Atoms added while in list mode are carried into the record so the rebuild below keeps them.
            foreach (var atom in Atoms)
                if (atom.GetDBAtom() is DBAtom dba)
                    ((dBCrystal.DBCrystallographic ??= new()).DBAtoms ??= []).Add(dba);
            dbCrystalsToShow = null;
        }
        // The record always carries this view model's IDDictionary, overwriting zero or any other
        // value.
        if (dBCrystal.IDDictionary == 0 || dBCrystal.IDDictionary != IDDictionary)
            dBCrystal.IDDictionary = IDDictionary;

        ReflectionsClearLockSlim();
        ReflectionsAddRangeLockSlim(dBCrystal.DBReflections);
        // The handler is detached while the atom list is rebuilt from the record. Otherwise each
        // Add would push the same DBAtom back into DBAtoms (duplicating it) and mark the instance
        // as changed during a plain load.
        Atoms.CollectionChanged -= DBAtoms_CollectionChanged;
        Atoms.Clear();
        // The loop runs zero times when the record, its crystallographic part or its atom list is
        // null, because the lifted comparison with null is false.
        for (int i = 0; i < dBCrystal?.DBCrystallographic?.DBAtoms?.Count; i++)
        {
            var dBAtom = dBCrystal.DBCrystallographic.DBAtoms[i];
            // Wyckoff data comes from the space group, so the record's space group must already be
            // set, which the copy above guarantees for list-built instances.
            var atomToShow = new AtomToShow(dBAtom, SpaceGroup?.WyckoffInfos, null, null);
            atomToShow.SetCellParametersProvider(GetCellParameters);
            Atoms.Add(atomToShow);
        }

        // The handler is reattached so that later user edits to Atoms keep DBAtoms in step and set
        // IsChanged.
        Atoms.CollectionChanged += DBAtoms_CollectionChanged;
        RaisePropertyChanged(nameof(Atoms));
        RaiseAllProperties();
        VerifyAllValidations();
    }

    /// <summary>
    /// Sets the changed.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    private void SetChanged([CallerMemberName] string propertyName = null!)
    {
        // Validation runs before IsChanged so that CanSave reflects the new value when listeners
        // react to the change.
        ValidateAndCanSave(propertyName);
        IsChanged = true;
        RaisePropertyChanged(propertyName);
    }

    /// <summary>
    /// Handles the CollectionChanged event of the DBAtoms control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
    private void DBAtoms_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                if (e.NewItems is not null)
                    for (int i = 0; i < e.NewItems?.Count; i++)
                        if (e.NewItems[i] as AtomToShow is AtomToShow newAtomToShow
                                && newAtomToShow.GetDBAtom() is DBAtom newDBAtom)
                        {
                            // An added atom creates the record and crystallographic part if they
                            // are missing, so the atom is never lost.
                            var crystal = dBCrystal ??= new();
                            var crystallographic = crystal.DBCrystallographic ??= new();
                            (crystallographic.DBAtoms ??= []).Add(newDBAtom);
                            newAtomToShow.SetCellParametersProvider(GetCellParameters);
                            newAtomToShow.VerifyCanSave();
                        }
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                for (int i = 0; i < e.OldItems?.Count; i++)
                    if (e.OldItems[i] as AtomToShow is AtomToShow oldAtomToShow
                            && oldAtomToShow.GetDBAtom() is DBAtom oldDBAtom)
                        dBCrystal?.DBCrystallographic?.DBAtoms?.Remove(oldDBAtom);
                break;
            default:
                break;
        }
        // Every collection action, including Reset or Move, counts as a change.
        SetChanged(nameof(Atoms));
    }

    /// <summary>
    /// Sets that all properties were changed.
    /// </summary>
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
    public void VerifyValidations()
    {
        VerifyAllValidations();
    }
    private void Validations()
    {
        // The five identifier fields share one rule, so editing any of them revalidates them all.
        _validations.Add(nameof(Database), [(HaveChemicalIdentifier, "Must have an identifier")]);
        _validations.Add(nameof(Code), [(HaveChemicalIdentifier, "Must have an identifier")]);
        _validations.Add(nameof(ChemicalFormula), [(HaveChemicalIdentifier, "Must have an identifier")]);
        _validations.Add(nameof(ChemicalName), [(HaveChemicalIdentifier, "Must have an identifier")]);
        _validations.Add(nameof(MineralName), [(HaveChemicalIdentifier, "Must have an identifier")]);
        _validations.Add(nameof(SpaceGroup), [(HaveSpaceGroupLattice, "Lattice or Space Group is required")]);
        _validations.Add(nameof(Lattice), [(HaveSpaceGroupLattice, "Lattice or Space Group is required")]);
        // Predicates return true when the value is invalid; NaN is caught explicitly because
        // comparisons with NaN are false.
        _validations.Add(nameof(A), [(() => A <= 0 || A.IsNaN(), "Length lattice parameters must be greater than zero")]);
        _validations.Add(nameof(B), [(() => B <= 0 || B.IsNaN(), "Length lattice parameters must be greater than zero")]);
        _validations.Add(nameof(C), [(() => C <= 0 || C.IsNaN(), "Length lattice parameters must be greater than zero")]);
        _validations.Add(nameof(Alpha), [(() => Alpha <= 0 || Alpha >= 180 || Alpha.IsNaN(), "Lattice angle parameters must be >0 and <180")]);
        _validations.Add(nameof(Beta), [(() => Beta <= 0 || Beta >= 180 || Beta.IsNaN(), "Lattice angle parameters must be >0 and <180")]);
        _validations.Add(nameof(Gamma), [(() => Gamma <= 0 || Gamma >= 180 || Gamma.IsNaN(), "Lattice angle parameters must be >0 and <180")]);
        _validations.Add(nameof(Atoms), [(HasNoAtoms, "Must have at least one atom")]);
        _validations.Add(nameof(Year), [(() => Year < 0, "Year must be positive")]);
    }
    /// <summary>
    /// Re-validates the sibling fields that still hold an error, so fixing one field clears the
    /// error shown on the others. The valid condition is either both Database and Code, or any one
    /// of formula, chemical name or mineral name. The result is always false, so this rule never
    /// adds an error to a field; it only sets ErrorOneIdentifier, which the view shows.
    /// </summary>
    private bool HaveChemicalIdentifier()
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

        bool hasErrors =
                (string.IsNullOrWhiteSpace(Database) || string.IsNullOrWhiteSpace(Code))
                    && string.IsNullOrWhiteSpace(ChemicalFormula) && string.IsNullOrWhiteSpace(ChemicalName) && string.IsNullOrWhiteSpace(MineralName);
        if (hasErrors)
        {
            ErrorOneIdentifier = "Must have an identifier";
        }
        else
        {
            ErrorOneIdentifier = string.Empty;
        }
        return false;
    }
    private bool HaveSpaceGroupLattice()
    {
        // Clearing an error on SpaceGroup or Lattice also clears it on the other, since either one
        // satisfies the rule.
        if (_errors.ContainsKey(nameof(SpaceGroup)))
            ValidateAndCanSave(nameof(SpaceGroup));
        if (_errors.ContainsKey(nameof(Lattice)))
            ValidateAndCanSave(nameof(Lattice));
        bool result = SpaceGroup is null && Lattice is null;
        if (result)
        {
            ErrorSGLattice = "Lattice or Space Group is required";
            return result;
        }
        ErrorSGLattice = string.Empty;
        return result;
    }
    private bool HasNoAtoms()
    {
        bool result = Atoms.Count == 0;
        if (result)
        {
            ErrorAtoms = "Must have at least one atom";
            return result;
        }
        ErrorAtoms = string.Empty;
        return result;
    }
    protected override void ApplyCanSaveOnValidate()
    {
        // After a single-field validation, CanSave requires no outstanding errors and the
        // services' data check.
        CanSave = !HasErrors && dBCrystal is not null && crystalServices.HasAnyData(dBCrystal);
    }
    protected override void ApplyCanSaveOnVerifyAll()
    {
        // The full check requires no errors, at least one atom and every atom saveable.
        CanSave = !HasErrors && Atoms.Count > 0 && !Atoms.Any(x => !x.CanSave);
    }
}
