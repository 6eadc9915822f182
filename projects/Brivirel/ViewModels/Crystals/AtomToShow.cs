/*
 * Wraps one DBAtom as an editable row: each ...UI property keeps its own backing field and,
 * outside a reload, copies a user edit into the DBAtom, revalidates it and sets IsChanged.
 * SetDBAtom loads an atom's values into the fields under the isChangingDBCrystal flag, so those
 * assignments only store and validate instead of writing back. The Wyckoff letter and the x, y, z
 * coordinates drive each other through IWyckoffServices: a new letter moves the atom onto that
 * site, and new coordinates look up the matching letter. Two flags stop each of those updates from
 * triggering the other in turn. Multiplicity and site symmetry are read from the current Wyckoff
 * list for the letter, and switching between isotropic and anisotropic mode converts Uiso and the
 * six U terms using the cell parameters from SetCellParametersProvider.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using BaseLibrary;
using BaseLibrary.Numbers;
using BaseLibrary.Text;
using Pelrenia.Basic;
using Pelrenia.CIF;
using Pelrenia.Objects.Atoms;
using Pelrenia.Objects.Crystallography;

namespace Brivirel.ViewModels.Crystals;

/// <summary>
/// CanSave follows the base's HasErrors through ApplyCanSaveOnValidate; IsChanged is set by any
/// edit that reaches SetChanged and cleared by SetDBAtom and SavedToDB.
/// </summary>
public class AtomToShow : ValidatableObservableModel
{
    /// <summary>
    /// Resolved once in the constructor; it finds the Wyckoff site for a position and computes the
    /// position for a site.
    /// </summary>
    private IWyckoffServices wyckoffServices;
    /// <summary>
    /// Sites of the current space group, replaced by SetWyckoffList; while null, no lookup runs,
    /// MultUI stays 0, SymmetryUI stays empty and the letter-in-list validation is skipped.
    /// </summary>
    private WyckoffInfo[]? wyckoffInfos;
    /// <summary>
    /// True only while DBAtomChanged copies an atom into the fields; setters then store and
    /// validate but write nothing back and don't mark the row changed.
    /// </summary>
    private bool isChangingDBCrystal;
    /// <summary>
    /// Null until SetCellParametersProvider is called; while null, TryGetCell fails and the
    /// iso/aniso conversions leave all values as they are.
    /// </summary>
    private Func<(double a, double b, double c, double alpha, double beta, double gamma)>? cellParametersProvider;

    /// <summary>
    /// If letter wyck was set internally by process position
    /// </summary>
    private bool isWyckoffLetterProcess;

    /// <summary>
    /// If position was set internally by process letter wyck
    /// </summary>
    private bool isWyckoffPositionProcess;

    /// <summary>
    /// Assigning a different atom reloads every field through DBAtomChanged; assigning the same one
    /// does nothing here.
    /// </summary>
    private DBAtom dBAtom
    {
        get => _dBAtom;
        set
        {
            if (_dBAtom == value)
                return;

            _dBAtom = value;
            DBAtomChanged(value);
        }
    }

    private DBAtom _dBAtom;
    private string _atom;
    private string _label;
    private string _wyck;
    private int _mult;
    private string _symmetry;
    private double _x;
    private double _y;
    private double _z;
    private double _occupation;
    private double _uiso;
    private bool _isAnisotropic;
    private double _u11;
    private double _u22;
    private double _u33;
    private double _u12;
    private double _u13;
    private double _u23;
    private bool _hasDBCrystal;
    private bool _isChanged;
    private bool _canSave;

    /// <summary>
    /// Every editable property follows the same steps: return on an equal value, store the field,
    /// stop if there is no DBAtom, only validate during a reload, otherwise copy into the DBAtom
    /// and call SetChanged.
    /// </summary>
    public string AtomUI
    {
        get => _atom;
        set
        {
            if (_atom == value)
                return;

            _atom = value;

            // Without a DBAtom the value is only kept locally, with no validation and no
            // notification.
            if (dBAtom is null)
                return;

            // During a reload the DBAtom already holds this value, so writing it back and marking
            // the row changed are skipped.
            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            dBAtom.Type = value;

            SetChanged();
        }
    }

    public string LabelUI
    {
        get => _label;
        set
        {
            if (_label == value)
                return;

            _label = value;

            if (dBAtom is null)
                return;

            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            dBAtom.Label = value;

            SetChanged();
        }
    }

    /// <summary>
    /// Besides storing the letter, a user edit moves the atom onto the chosen site and refreshes
    /// multiplicity and symmetry.
    /// </summary>
    public string WyckUI
    {
        get => _wyck;
        set
        {
            if (_wyck == value)
                return;

            _wyck = value;

            if (dBAtom is null)
                return;

            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            // NUL characters are stripped first; for example "\0b" becomes "b" and is stored as
            // 'b', while "" or " " store '\0' as no site.
            string trimmed = value.Trim('\0');

            // Values longer than one character, such as "ab", never reach the DBAtom; they stay in
            // the field for the validation to flag, and ProcessMultSymm below receives '\0'.
            if (trimmed.Length <= 1)
            {
                dBAtom.Wyckoff = trimmed.IsNullOrWhiteSpace() ? '\0' : trimmed[0];

                // When ProcessWyckLetter set this letter from the coordinates, moving the atom
                // again is skipped and the flag is cleared here; otherwise the coordinates are
                // snapped to the new site.
                if (!isWyckoffLetterProcess)
                    ProcessWyckPositions();
                else
                    isWyckoffLetterProcess = false;
            }

            // The untrimmed value is passed because GetWyckLetterFromString strips NUL itself.
            ProcessMultSymm(GetWyckLetterFromString(value));

            SetChanged();
        }
    }

    /// <summary>
    /// Only ProcessMultSymm assigns this; 0 means no site was found for the letter.
    /// </summary>
    public int MultUI
    {
        get => _mult;
        private set
        {
            if (_mult == value)
                return;

            _mult = value;
            RaisePropertyChanged(nameof(MultUI));
        }
    }

    public string SymmetryUI
    {
        get => _symmetry;
        private set
        {
            if (_symmetry == value)
                return;

            _symmetry = value;
            RaisePropertyChanged(nameof(SymmetryUI));
        }
    }

    /// <summary>
    /// A user edit of a coordinate writes it to the DBAtom and then looks up the Wyckoff site that
    /// matches the new position.
    /// </summary>
    public double XUI
    {
        get => _x;
        set
        {
            if (_x == value)
                return;

            _x = value;

            if (dBAtom is null)
                return;

            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            dBAtom.X = value;

            // Coordinates assigned by ProcessWyckPositions carry the position flag, so the letter
            // isn't looked up again and the letter and position updates don't call each other
            // without end.
            if (!isWyckoffPositionProcess)
                ProcessWyckLetter();

            SetChanged();
        }
    }

    public double YUI
    {
        get => _y;
        set
        {
            if (_y == value)
                return;

            _y = value;

            if (dBAtom is null)
                return;

            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            dBAtom.Y = value;

            // Same letter lookup as XUI, skipped while ProcessWyckPositions is assigning
            // coordinates.
            if (!isWyckoffPositionProcess)
                ProcessWyckLetter();

            SetChanged();
        }
    }

    public double ZUI
    {
        get => _z;
        set
        {
            if (_z == value)
                return;

            _z = value;

            if (dBAtom is null)
                return;

            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            dBAtom.Z = value;

            // Same letter lookup as XUI, skipped while ProcessWyckPositions is assigning
            // coordinates.
            if (!isWyckoffPositionProcess)
                ProcessWyckLetter();

            SetChanged();
        }
    }

    public double OccupationUI
    {
        get => _occupation;
        set
        {
            if (_occupation == value)
                return;

            _occupation = value;

            if (dBAtom is null)
                return;

            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            dBAtom.Occ = value;

            SetChanged();
        }
    }

    /// <summary>
    /// Isotropic displacement parameter (Uiso)
    /// </summary>
    public double UisoUI
    {
        get => _uiso;
        set
        {
            if (_uiso == value)
                return;

            _uiso = value;

            if (dBAtom is null)
                return;

            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            dBAtom.Uiso = value;

            SetChanged();
        }
    }

    /// <summary>
    /// Whether the atom uses anisotropic displacement parameters (Uani terms)
    /// </summary>
    public bool IsAnisotropicUI
    {
        get => _isAnisotropic;
        set
        {
            if (_isAnisotropic == value)
                return;

            // The field is updated before converting, so ApplyUanisToDBAtom below writes or clears
            // the terms according to the new mode.
            _isAnisotropic = value;

            if (dBAtom is null)
                return;

            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            // Turning the mode on derives the U terms from Uiso, and turning it off derives Uiso
            // from the U terms; without usable cell parameters the existing values are kept.
            if (value)
                ConvertIsoToAnisoEquivalent();
            else
                ConvertAnisoToIsoEquivalent();

            ApplyUanisToDBAtom();
            // The Cell getters depend on the mode, so all six must be re-read even when no U value
            // changed.
            RaiseUanisCellsChanged();
            SetChanged();
            // The U validations read _isAnisotropic, so every property is re-checked, not only
            // this one.
            VerifyAllValidations();
        }
    }

    /// <summary>
    /// Anisotropic displacement parameter U11 (only relevant when IsAnisotropic is true)
    /// </summary>
    public double U11UI
    {
        get => _u11;
        set
        {
            if (_u11 == value)
                return;

            _u11 = value;

            if (dBAtom is null)
                return;

            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            // In isotropic mode the value is only kept locally; ApplyUanisToDBAtom copies it over
            // once anisotropic mode is switched on.
            if (_isAnisotropic)
                dBAtom.U11 = value;

            // U11Cell shows this value rounded to six decimals, for example 0.01234567 as
            // 0.012346, or null in isotropic mode.
            RaisePropertyChanged(nameof(U11Cell));
            SetChanged();
        }
    }

    /// <summary>
    /// Anisotropic displacement parameter U22 (only relevant when IsAnisotropic is true)
    /// </summary>
    public double U22UI
    {
        get => _u22;
        set
        {
            if (_u22 == value)
                return;

            _u22 = value;

            if (dBAtom is null)
                return;

            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            if (_isAnisotropic)
                dBAtom.U22 = value;

            RaisePropertyChanged(nameof(U22Cell));
            SetChanged();
        }
    }

    /// <summary>
    /// Anisotropic displacement parameter U33 (only relevant when IsAnisotropic is true)
    /// </summary>
    public double U33UI
    {
        get => _u33;
        set
        {
            if (_u33 == value)
                return;

            _u33 = value;

            if (dBAtom is null)
                return;

            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            if (_isAnisotropic)
                dBAtom.U33 = value;

            RaisePropertyChanged(nameof(U33Cell));
            SetChanged();
        }
    }

    /// <summary>
    /// Anisotropic displacement parameter U12 (only relevant when IsAnisotropic is true)
    /// </summary>
    public double U12UI
    {
        get => _u12;
        set
        {
            if (_u12 == value)
                return;

            _u12 = value;

            if (dBAtom is null)
                return;

            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            if (_isAnisotropic)
                dBAtom.U12 = value;

            RaisePropertyChanged(nameof(U12Cell));
            SetChanged();
        }
    }

    /// <summary>
    /// Anisotropic displacement parameter U13 (only relevant when IsAnisotropic is true)
    /// </summary>
    public double U13UI
    {
        get => _u13;
        set
        {
            if (_u13 == value)
                return;

            _u13 = value;

            if (dBAtom is null)
                return;

            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            if (_isAnisotropic)
                dBAtom.U13 = value;

            RaisePropertyChanged(nameof(U13Cell));
            SetChanged();
        }
    }

    /// <summary>
    /// Anisotropic displacement parameter U23 (only relevant when IsAnisotropic is true)
    /// </summary>
    public double U23UI
    {
        get => _u23;
        set
        {
            if (_u23 == value)
                return;

            _u23 = value;

            if (dBAtom is null)
                return;

            if (isChangingDBCrystal)
            {
                ValidateAndCanSave();
                return;
            }

            if (_isAnisotropic)
                dBAtom.U23 = value;

            RaisePropertyChanged(nameof(U23Cell));
            SetChanged();
        }
    }

    /// <summary>
    /// Anisotropic displacement parameter U11 value (only relevant when IsAnisotropic is true)
    /// </summary>
    public double? U11Cell => IsAnisotropicUI ? Math.Round(_u11, 6) : null;

    /// <summary>
    /// Anisotropic displacement parameter U22 value (only relevant when IsAnisotropic is true)
    /// </summary>
    public double? U22Cell => IsAnisotropicUI ? Math.Round(_u22, 6) : null;

    /// <summary>
    /// Anisotropic displacement parameter U33 value (only relevant when IsAnisotropic is true)
    /// </summary>
    public double? U33Cell => IsAnisotropicUI ? Math.Round(_u33, 6) : null;

    /// <summary>
    /// Anisotropic displacement parameter U12 value (only relevant when IsAnisotropic is true)
    /// </summary>
    public double? U12Cell => IsAnisotropicUI ? Math.Round(_u12, 6) : null;

    /// <summary>
    /// Anisotropic displacement parameter U13 value (only relevant when IsAnisotropic is true)
    /// </summary>
    public double? U13Cell => IsAnisotropicUI ? Math.Round(_u13, 6) : null;

    /// <summary>
    /// Anisotropic displacement parameter U23 value (only relevant when IsAnisotropic is true)
    /// </summary>
    public double? U23Cell => IsAnisotropicUI ? Math.Round(_u23, 6) : null;

    public bool IsChanged
    {
        get => _isChanged;

        private set
        {
            // The notification below is raised on every assignment, even when the value stays the
            // same.
            if (_isChanged != value)
                _isChanged = value;

            RaisePropertyChanged(nameof(IsChanged));
        }
    }

    public bool CanSave
    {
        get => _canSave;

        private set
        {
            if (_canSave == value)
                return;

            _canSave = value;
            RaisePropertyChanged(nameof(CanSave));
        }
    }

    /// <summary>
    /// Set only by DBAtomChanged: false after loading null, true after loading an atom.
    /// </summary>
    public bool HasDBCrystal
    {
        get => _hasDBCrystal;
        set
        {
            if (_hasDBCrystal == value)
                return;

            _hasDBCrystal = value;
            RaisePropertyChanged(nameof(HasDBCrystal));
        }
    }

    /// <summary>
    /// Each service falls back to the locator's registration; if neither is available,
    /// ArgumentNullException is thrown.
    /// </summary>
    public AtomToShow(
        DBAtom dBAtom,
        WyckoffInfo[]? wyckoffInfos,
        IUIThreadServices? uiThreadServices = null,
        IWyckoffServices? wickoffServices = null
        )
        : base(uiThreadServices ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IUIThreadServices>() ?? throw new ArgumentNullException(nameof(uiThreadServices)))
    {
        wyckoffServices = wickoffServices
            ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IWyckoffServices>()
            ?? throw new ArgumentNullException(nameof(wickoffServices));

        this.wyckoffInfos = wyckoffInfos;

        // Validations must be registered before SetDBAtom, because it runs VerifyAllValidations.
        ConstuctValidations();
        // Goes through the dBAtom setter, so the fields are filled from the atom and IsChanged
        // starts false.
        SetDBAtom(dBAtom);
    }

    /// <summary>
    /// The parameter equals the dBAtom field, because the setter assigns the field before calling
    /// this.
    /// </summary>
    private void DBAtomChanged(DBAtom? x)
    {
        // Guards the setters below: they store and validate, but don't write back into the atom or
        // call SetChanged.
        isChangingDBCrystal = true;

        // With no atom the setters return before validation, so the fields are only reset.
        if (dBAtom is null)
        {
            AtomUI = string.Empty;
            LabelUI = string.Empty;
            WyckUI = string.Empty;
            XUI = 0;
            YUI = 0;
            ZUI = 0;
            OccupationUI = 0;
            UisoUI = 0;
            U11UI = 0;
            U22UI = 0;
            U33UI = 0;
            U12UI = 0;
            U13UI = 0;
            U23UI = 0;
            IsAnisotropicUI = false;
            HasDBCrystal = false;
        }
        else
        {
            AtomUI = x!.Type;
            LabelUI = x.Label;
            // The atom stores '\0' for no site, shown here as an empty string.
            WyckUI = x.Wyckoff == 0 ? string.Empty : x.Wyckoff.ToString();
            XUI = x.X;
            YUI = x.Y;
            ZUI = x.Z;
            OccupationUI = x.Occ;
            UisoUI = x.Uiso;
            // Missing U terms load as 0.
            U11UI = x.U11.GetValueOrDefault();
            U22UI = x.U22.GetValueOrDefault();
            U33UI = x.U33.GetValueOrDefault();
            U12UI = x.U12.GetValueOrDefault();
            U13UI = x.U13.GetValueOrDefault();
            U23UI = x.U23.GetValueOrDefault();
            // Assigned after the U terms; during the reload this setter neither converts nor
            // clears them, so the loaded values stay as read.
            IsAnisotropicUI = x.HasUanis;
            HasDBCrystal = true;
        }

        // Cleared before ProcessMultSymm so multiplicity and symmetry follow the loaded letter;
        // during the reload the WyckUI setter returned before computing them.
        isChangingDBCrystal = false;

        ProcessMultSymm(GetWyckLetterFromString(WyckUI));
    }

    /// <summary>
    /// Writes the current U11/U22/U33/U12/U13/U23 properties from the viewmodel into the backing DBAtom.
    /// When IsAnisotropic is false, the anisotropic terms are cleared (set to null).
    /// </summary>
    private void ApplyUanisToDBAtom()
    {
        // Clearing the atom's terms in isotropic mode keeps _u11 to _u23 here, so if no cell is
        // usable when anisotropic mode returns, the previous terms are written back.
        if (dBAtom is null)
            return;

        if (_isAnisotropic)
        {
            dBAtom.U11 = _u11;
            dBAtom.U22 = _u22;
            dBAtom.U33 = _u33;
            dBAtom.U12 = _u12;
            dBAtom.U13 = _u13;
            dBAtom.U23 = _u23;
        }
        else
        {
            dBAtom.U11 = null;
            dBAtom.U22 = null;
            dBAtom.U33 = null;
            dBAtom.U12 = null;
            dBAtom.U13 = null;
            dBAtom.U23 = null;
        }
    }

    /// <summary>
    /// Raises PropertyChanged for all Uani "Cell" properties so the UI grid header updates.
    /// </summary>
    private void RaiseUanisCellsChanged()
    {
        RaisePropertyChanged(nameof(U11Cell));
        RaisePropertyChanged(nameof(U22Cell));
        RaisePropertyChanged(nameof(U33Cell));
        RaisePropertyChanged(nameof(U12Cell));
        RaisePropertyChanged(nameof(U13Cell));
        RaisePropertyChanged(nameof(U23Cell));
    }

    /// <summary>
    /// When transitioning from isotropic to anisotropic, compute the equivalent Uani terms
    /// from the current Uiso value and unit cell dimensions.
    /// </summary>
    private void ConvertIsoToAnisoEquivalent()
    {
        // Without a usable cell the U fields keep their previous values.
        if (!TryGetCell(out double a, out double b, out double c, out double alpha, out double beta, out double gamma))
            return;

        (double u11, double u22, double u33, double u12, double u13, double u23) =
            AnisotropicDisplacementConverter.UisoToUanis(_uiso, a, b, c, alpha, beta, gamma);

        // The fields are set directly, bypassing the setters, so nothing is written to the atom or
        // marked changed per term; the caller writes all six through ApplyUanisToDBAtom and calls
        // SetChanged once.
        _u11 = u11;
        _u22 = u22;
        _u33 = u33;
        _u12 = u12;
        _u13 = u13;
        _u23 = u23;

        RaisePropertyChanged(nameof(U11UI));
        RaisePropertyChanged(nameof(U22UI));
        RaisePropertyChanged(nameof(U33UI));
        RaisePropertyChanged(nameof(U12UI));
        RaisePropertyChanged(nameof(U13UI));
        RaisePropertyChanged(nameof(U23UI));
    }

    /// <summary>
    /// When transitioning from anisotropic to isotropic, compute the equivalent Uiso from the
    /// current Uani terms and unit cell dimensions, and assign it to UisoUI.
    /// </summary>
    private void ConvertAnisoToIsoEquivalent()
    {
        if (!TryGetCell(out double a, out double b, out double c, out double alpha, out double beta, out double gamma))
            return;

        // Written to the field, bypassing the UisoUI setter; the atom is updated here, and the
        // caller handles SetChanged and validation.
        _uiso = AnisotropicDisplacementConverter.UanisToUiso(_u11, _u22, _u33, _u12, _u13, _u23, a, b, c, alpha, beta, gamma);

        if (dBAtom is not null)
            dBAtom.Uiso = _uiso;

        RaisePropertyChanged(nameof(UisoUI));
    }

    /// <summary>
    /// Retrieves the current unit cell parameters via the injected provider.
    /// Returns false if the provider is unavailable or the cell is not ready.
    /// </summary>
    private bool TryGetCell(out double a, out double b, out double c, out double alpha, out double beta, out double gamma)
    {
        // Outputs are zeroed first so the out parameters are assigned even when there is no
        // provider.
        a = b = c = alpha = beta = gamma = 0;

        if (cellParametersProvider is null)
            return false;

        (a, b, c, alpha, beta, gamma) = cellParametersProvider();

        // Accepts positive, non-NaN lengths and angles strictly between 0 and 180; for example 5,
        // 5, 5, 90, 90, 90 passes, while gamma = 180 or a = 0 fails.
        return !(a <= 0 || b <= 0 || c <= 0 || a.IsNaN() || b.IsNaN() || c.IsNaN()
            || alpha <= 0 || alpha >= 180 || beta <= 0 || beta >= 180 || gamma <= 0 || gamma >= 180
            || alpha.IsNaN() || beta.IsNaN() || gamma.IsNaN());
    }

    /// <summary>
    /// The function is called at each conversion, so it supplies the cell as it is at that moment,
    /// not as it was when it was set.
    /// </summary>
    public void SetCellParametersProvider(Func<(double a, double b, double c, double alpha, double beta, double gamma)> provider)
    {
        cellParametersProvider = provider;
    }

    /// <summary>
    /// Even when the same atom is passed and the fields aren't reloaded, validation reruns and
    /// IsChanged is cleared.
    /// </summary>
    public void SetDBAtom(DBAtom? dBAtom)
    {
        this.dBAtom = dBAtom;
        VerifyAllValidations();
        IsChanged = false;
    }

    public DBAtom GetDBAtom()
    {
        return dBAtom;
    }

    /// <summary>
    /// The Wyckoff site the atom is pinned to (its letter), which the properties page keeps across a
    /// change of the space group's Wyckoff list.
    /// </summary>
    public string GetFocusTarget() => WyckUI;

    /// <summary>
    /// Puts a letter from <see cref="GetFocusTarget"/> back as the atom's site without moving the
    /// atom; nothing happens when it stands already.
    /// </summary>
    public void SetFocusTarget(string letter)
    {
        if (WyckUI == letter)
            return;

        // The flag makes WyckUI skip ProcessWyckPositions, so x, y and z stay; it is cleared again
        // afterwards because the setter leaves it set when there is no atom or the value is longer
        // than one character.
        isWyckoffLetterProcess = true;
        WyckUI = letter;
        isWyckoffLetterProcess = false;
    }

    /// <summary>
    /// With processWyck true, the letter is derived again from the coordinates against the new
    /// list, which may change WyckUI and mark the row changed; with false, the letter is kept and
    /// only multiplicity and symmetry are refreshed.
    /// </summary>
    public void SetWyckoffList(WyckoffInfo[]? wyckoffInfos, bool processWyck)
    {
        this.wyckoffInfos = wyckoffInfos;

        if (processWyck)
            ProcessWyckLetter();
        else
            ProcessMultSymm(GetWyckLetterFromString(WyckUI));
    }

    private void ProcessWyckLetter()
    {
        // Set before assigning WyckUI so that the setter doesn't move the atom back onto the site
        // it was just looked up from.
        isWyckoffLetterProcess = true;

        WyckoffInfo? wyckFromPosition = GetWyckoffInfoFromPosition(true);

        // No matching site gives '\0', which empties WyckUI and zeroes the multiplicity.
        char letter = wyckFromPosition is null ? '\0' : wyckFromPosition.Letter;
        WyckUI = letter == '\0' ? string.Empty : letter.ToString();
        // Cleared here too, because WyckUI's setter returns early when the letter is unchanged and
        // would leave the flag set.
        isWyckoffLetterProcess = false;

        // Refreshes multiplicity and symmetry even when WyckUI's setter returned early, because
        // the letter was unchanged or there is no atom.
        ProcessMultSymm(letter);
    }

    /// <summary>
    /// Returns a letter only for a single letter after NUL trimming: "a" gives 'a', while "", "ab"
    /// and "3" give '\0'.
    /// </summary>
    private char GetWyckLetterFromString(string str)
    {
        str = str.Trim('\0');

        if (string.IsNullOrWhiteSpace(str) || str.Length != 1)
            return '\0';

        char letter = str[0];

        return char.IsLetter(letter) ? letter : '\0';
    }

    /// <summary>
    /// With true the coordinates are matched by the service; with false the current WyckUI letter
    /// is looked up in the list. A null list gives null either way.
    /// </summary>
    private WyckoffInfo? GetWyckoffInfoFromPosition(bool mustFindFromPosition)
    {
        if (wyckoffInfos is null)
            return null;

        WyckoffInfo? wyckFound = null;

        if (mustFindFromPosition)
            wyckFound = wyckoffServices.GetWyckoffInfo(wyckoffInfos, XUI, YUI, ZUI);
        else
            wyckFound = WyckUI.IsNullOrWhiteSpace() || WyckUI.Length != 1 ? null : wyckoffInfos.FirstOrDefault(x => x.Letter == WyckUI[0]);

        return wyckFound;
    }

    /// <summary>
    /// Uses the first entry with the letter; '\0' or a letter not in the list gives multiplicity 0
    /// and an empty symmetry.
    /// </summary>
    private void ProcessMultSymm(char letter)
    {
        WyckoffInfo? wyckFound =
            null
            ?? wyckoffInfos?.FirstOrDefault(x => x.Letter == letter);

        MultUI = wyckFound?.Multiplicity ?? 0;
        SymmetryUI = wyckFound?.Symmetry ?? string.Empty;
    }

    /// <summary>
    /// Only a single-character letter present in the list moves the atom; otherwise the coordinates
    /// stay as they are.
    /// </summary>
    private void ProcessWyckPositions()
    {
        if (wyckoffInfos != null)
        {
            WyckoffInfo? wyckFound = WyckUI.IsNullOrWhiteSpace() || WyckUI.Length != 1
                ? null
                : wyckoffInfos.FirstOrDefault(x => x.Letter == WyckUI[0]);

            if (wyckFound is not null)
            {
                var (nx, ny, nz) = wyckoffServices.CalculePosition(wyckFound, XUI, YUI, ZUI);

                // Each coordinate from the service goes through AtomMethods.BoundAtomPosition
                // before it is assigned.
                nx = AtomMethods.BoundAtomPosition(nx);
                ny = AtomMethods.BoundAtomPosition(ny);
                nz = AtomMethods.BoundAtomPosition(nz);

                // With the flag set, the three coordinate setters skip ProcessWyckLetter, so
                // assigning the site's position doesn't look the letter up again.
                isWyckoffPositionProcess = true;

                try
                {
                    // Keep the model aligned with the Wyckoff-specific position
                    // after changing the atom symmetry letter.
                    XUI = nx;
                    YUI = ny;
                    ZUI = nz;
                }
                finally
                {
                    // The finally block clears the flag even if a setter throws, so later
                    // coordinate edits still update the letter.
                    isWyckoffPositionProcess = false;
                }
            }
        }
    }

    /// <summary>
    /// CallerMemberName supplies the calling property's name, for example "XUI", so that property
    /// is the one validated and notified.
    /// </summary>
    private void SetChanged([CallerMemberName] string? propertyName = null)
    {
        ValidateAndCanSave(propertyName);
        IsChanged = true;
        RaisePropertyChanged(propertyName);
    }

    /// <summary>
    /// Marks the atom as saved to the backing DBAtom, clearing the changed flag.
    /// </summary>
    public void SavedToDB()
    {
        IsChanged = false;
    }

    /// <summary>
    /// Re-validates all fields and updates the save-enabled state.
    /// </summary>
    public void VerifyCanSave()
    {
        VerifyAllValidations();
    }

    /// <summary>
    /// Each property maps to pairs of an error predicate and a message; every predicate starts with
    /// dBAtom is not null, so a row without an atom shows no errors.
    /// </summary>
    private void ConstuctValidations()
    {
        _validations.Add(nameof(AtomUI),
        [
            (() => dBAtom is not null && string.IsNullOrWhiteSpace(AtomUI), "Required"),
            (() => dBAtom is not null && !string.IsNullOrWhiteSpace(AtomUI) && !Atoms.CheckAtomNameFormat(AtomUI), "Unrecognized atom name format")
        ]);

        // The letter list in the last message is built once, here, from the list held at
        // construction, while the predicate reads the current list on each check.
        _validations.Add(nameof(WyckUI),
        [
            (() => dBAtom is not null && WyckUI?.Length > 1, $"Wyckoff must have only one character"),
            (() => dBAtom is not null && WyckUI?.Length == 1 && !char.IsLetter(WyckUI[0]), $"Wyckoff must be a letter"),
            (() => dBAtom is not null && !WyckUI.IsNullOrWhiteSpace() && WyckUI.Length == 1 && wyckoffInfos is not null && !wyckoffInfos.Any(x => x.Letter == WyckUI[0]),
            $"Unrecognized Wyckoff letter to selected space group{(wyckoffInfos is null ? string.Empty : ": [" + string.Join(", ", wyckoffInfos.Select(x => x.Letter)) + "]")}")
        ]);

        // Fractional coordinates must lie in [0, 1): 0.5 passes, while 1.0, -0.1 and NaN fail.
        _validations.Add(nameof(XUI),
        [
            (() => dBAtom is not null && (XUI < 0 || XUI >= 1 || XUI.IsNaN()), "Coordinate position must be >=0 and <1")
        ]);

        _validations.Add(nameof(YUI),
        [
            (() => dBAtom is not null && (YUI < 0 || YUI >= 1 || YUI.IsNaN()), "Coordinate position must be >=0 and <1")
        ]);

        _validations.Add(nameof(ZUI),
        [
            (() => dBAtom is not null && (ZUI < 0 || ZUI >= 1 || ZUI.IsNaN()), "Coordinate position must be >=0 and <1")
        ]);

        // Occupation has only a lower limit here.
        _validations.Add(nameof(OccupationUI),
        [
            (() => dBAtom is not null && (OccupationUI < 0 || OccupationUI.IsNaN()), "Occupation must be >=0")
        ]);

        _validations.Add(nameof(UisoUI),
        [
            (() => dBAtom is not null && (UisoUI < 0 || UisoUI > 10 || UisoUI.IsNaN()), "Uiso position must be >0 and <10")
        ]);

        // U terms are checked only in anisotropic mode: the diagonal terms must lie in [0, 10] and
        // the off-diagonal terms in [-10, 10].
        _validations.Add(nameof(U11UI),
        [
            (() => dBAtom is not null && _isAnisotropic && (U11UI < 0 || U11UI > 10 || U11UI.IsNaN()), "U11 must be >=0 and <=10")
        ]);

        _validations.Add(nameof(U22UI),
        [
            (() => dBAtom is not null && _isAnisotropic && (U22UI < 0 || U22UI > 10 || U22UI.IsNaN()), "U22 must be >=0 and <=10")
        ]);

        _validations.Add(nameof(U33UI),
        [
            (() => dBAtom is not null && _isAnisotropic && (U33UI < 0 || U33UI > 10 || U33UI.IsNaN()), "U33 must be >=0 and <=10")
        ]);

        _validations.Add(nameof(U12UI),
        [
            (() => dBAtom is not null && _isAnisotropic && (U12UI < -10 || U12UI > 10 || U12UI.IsNaN()), "U12 must be within [-10, 10]")
        ]);

        _validations.Add(nameof(U13UI),
        [
            (() => dBAtom is not null && _isAnisotropic && (U13UI < -10 || U13UI > 10 || U13UI.IsNaN()), "U13 must be within [-10, 10]")
        ]);

        _validations.Add(nameof(U23UI),
        [
            (() => dBAtom is not null && _isAnisotropic && (U23UI < -10 || U23UI > 10 || U23UI.IsNaN()), "U23 must be within [-10, 10]")
        ]);
    }

    /// <summary>
    /// Maps the base's HasErrors onto CanSave, so any failing predicate disables saving.
    /// </summary>
    protected override void ApplyCanSaveOnValidate()
    {
        CanSave = !HasErrors;
    }
}
