/*
 * Wraps a DBAtom as an editable, bindable view model for one atom of a crystal. Each UI property
 * mirrors a field of the wrapped atom, writes edits back to it, validates them, and raises change
 * and error notifications through the UI thread service. SetDBAtom swaps the atom and copies its
 * values into the UI properties under the isChangingDBCrystal flag, so they are only validated and
 * not written back; multiplicity and site symmetry are then recomputed. The Wyckoff letter and the
 * coordinates are kept consistent in both directions: a coordinate edit looks the letter up from
 * the position, and a letter edit snaps the coordinates onto that site, with two flags stopping
 * the updates from recursing. CanSave is true when no validation error is stored, and IsChanged
 * marks edits until SavedToDB.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using BaseLibrary;
using BaseLibrary.Collections;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Numbers;
using BaseLibrary.Text;
using Pelrenia.Basic;
using Pelrenia.CIF;
using Pelrenia.Objects.Atoms;

namespace Brivirel.Models.Crystals;

public class AtomToShow : INotifyPropertyChanged, INotifyDataErrorInfo {

	/// <summary>
	/// Error messages per property name. A key is present only while that property has at least one
	/// failing rule, so HasErrors and CanSave just test for any key.
	/// </summary>
	private readonly IDictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
	/// <summary>
	/// Rules per property, built in ConstuctValidations. A rule fails when its Condition returns
	/// true, and its ErrorCode is the message stored.
	/// </summary>
	private readonly IDictionary<string, List<(Func<bool> Condition, string ErrorCode)>> _validations = new Dictionary<string, List<(Func<bool> Condition, string ErrorCode)>>();
	private IUIThreadServices uiThreadServices;
	private IWyckoffServices wyckoffServices;
	private WyckoffInfo[] wyckoffInfos;
	/// <summary>
	/// Set while DBAtomChanged copies a new atom into the UI properties. The setters then only
	/// validate, instead of writing back to the atom or marking it changed.
	/// </summary>
	private bool isChangingDBCrystal = false;
	/// <summary>
	/// Set while ProcessWyckLetter writes WyckUI, so the WyckUI setter does not snap coordinates
	/// back onto the site it just derived from them.
	/// </summary>
	private bool isWyckoffLetterProcess = false;
	/// <summary>
	/// Set while ProcessWyckPositions writes snapped coordinates, so the coordinate setters do not
	/// look the letter up again from the position.
	/// </summary>
	private bool isWyckoffPositionProcess = false;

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
	private bool _hasDBCrystal;
	private bool _isChanged = false;
	private bool _canSave;

	/// <summary>
	/// Private, so the atom is replaced only through SetDBAtom. Any new reference triggers
	/// DBAtomChanged to refill the UI properties.
	/// </summary>
	private DBAtom dBAtom {
		get => _dBAtom;
		set {
			if (_dBAtom == value) {
				return;
			}

			_dBAtom = value;
			DBAtomChanged(value);
		}
	}


	/// <summary>
	/// Editable properties share one pattern: store the value, stop if there is no atom, only
	/// validate during an atom swap, and otherwise write to the atom and call SetChanged.
	/// </summary>
	public string AtomUI {
		get => _atom;
		set {
			if (_atom == value) {
				return;
			}
			_atom = value;
			if (dBAtom == null) {
				return;
			}
			if (isChangingDBCrystal) {
				ValidateAndCanSave();
				return;
			}
			dBAtom.Type = value;
			SetChanged();
		}
	}

	public string LabelUI {
		get => _label;
		set {
			if (_label == value) {
				return;
			}
			_label = value;
			if (dBAtom == null) {
				return;
			}
			if (isChangingDBCrystal) {
				ValidateAndCanSave();
				return;
			}
			dBAtom.Label = value;
			SetChanged();
		}
	}

	public string WyckUI {
		get => _wyck;
		set {
			if (_wyck == value) {
				return;
			}
			_wyck = value;
			if (dBAtom == null) {
				return;
			}
			if (isChangingDBCrystal) {
				ValidateAndCanSave();
				return;
			}
			// NUL characters are stripped. Input of at most one character becomes the atom's
			// letter, with blank mapped to '\0'. Longer input leaves the atom's letter untouched
			// and is reported by validation.
			var letter = value.Trim('\0');
			if (letter?.Length <= 1) {
				dBAtom.Wyckoff = letter.IsNullOrWhiteSpace() ? '\0' : letter[0];
				// Coordinates are snapped unless this write came from ProcessWyckLetter. In that
				// case the flag is cleared here.
				if (!isWyckoffLetterProcess) {
					ProcessWyckPositions();
				} else {
					isWyckoffLetterProcess = false;
				}
			}


			// Uses GetWyckLetterFromString, so a non-letter or multi-character entry gives
			// multiplicity 0 and empty symmetry.
			ProcessMultSymm(GetWyckLetterFromString(value));
			SetChanged();
		}
	}

	/// <summary>
	/// Derived from the Wyckoff letter by ProcessMultSymm and read-only from outside.
	/// </summary>
	public int MultUI {
		get => _mult;
		private set {
			if (_mult == value) {
				return;
			}
			_mult = value;
			RaisePropertyChanged();
		}
	}

	public string SymmetryUI {
		get => _symmetry;
		private set {
			if (_symmetry == value) {
				return;
			}
			_symmetry = value;
			RaisePropertyChanged();
		}
	}

	public double XUI {
		get => _x;
		set {
			if (_x == value) {
				return;
			}
			_x = value;
			if (dBAtom == null) {
				return;
			}
			if (isChangingDBCrystal) {
				ValidateAndCanSave();
				return;
			}
			dBAtom.X = value;
			// A coordinate edit re-derives the Wyckoff letter from the new position, unless the
			// edit itself came from snapping to a site.
			if (!isWyckoffPositionProcess) {
				ProcessWyckLetter();
			}
			SetChanged();
		}
	}

	public double YUI {
		get => _y;
		set {
			if (_y == value) {
				return;
			}
			_y = value;
			if (dBAtom == null) {
				return;
			}
			if (isChangingDBCrystal) {
				ValidateAndCanSave();
				return;
			}
			dBAtom.Y = value;
			if (!isWyckoffPositionProcess) {
				ProcessWyckLetter();
			}
			SetChanged();
		}
	}

	public double ZUI {
		get => _z;
		set {
			if (_z == value) {
				return;
			}
			_z = value;
			if (dBAtom == null) {
				return;
			}
			if (isChangingDBCrystal) {
				ValidateAndCanSave();
				return;
			}
			dBAtom.Z = value;
			if (!isWyckoffPositionProcess) {
				ProcessWyckLetter();
			}
			SetChanged();
		}
	}

	public double OccupationUI {
		get => _occupation;
		set {
			if (_occupation == value) {
				return;
			}
			_occupation = value;
			if (dBAtom == null) {
				return;
			}
			if (isChangingDBCrystal) {
				ValidateAndCanSave();
				return;
			}
			dBAtom.Occ = value;
			SetChanged();
		}
	}

	public double UisoUI {
		get => _uiso;
		set {
			if (_uiso == value) {
				return;
			}
			_uiso = value;
			if (dBAtom == null) {
				return;
			}
			if (isChangingDBCrystal) {
				ValidateAndCanSave();
				return;
			}
			dBAtom.Uiso = value;
			SetChanged();
		}
	}

	/// <summary>
	/// PropertyChanged is raised even when the value does not change.
	/// </summary>
	public bool IsChanged {
		get => _isChanged;
		private set {
			if (_isChanged != value) {
				_isChanged = value;
			}
			RaisePropertyChanged();
		}
	}

	/// <summary>
	/// Recomputed from all stored errors after every validation, not only those of the property
	/// just checked.
	/// </summary>
	public bool CanSave {
		get => _canSave;
		private set {
			if (_canSave == value) {
				return;
			}
			_canSave = value;
			RaisePropertyChanged();
		}
	}

	public bool HasDBCrystal {
		get => _hasDBCrystal;
		set {
			if (_hasDBCrystal == value) {
				return;
			}

			_hasDBCrystal = value;
			RaisePropertyChanged();
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;
	public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;


	public AtomToShow(DBAtom dBAtom, WyckoffInfo[] wyckoffInfos, IUIThreadServices uiThreadServices = null, IWyckoffServices wickoffServices = null) {
		// A service that is not passed in is resolved from the container; if that also gives null,
		// the constructor throws.
		this.uiThreadServices = uiThreadServices ?? Locator.ConstantContainer.Resolve<IUIThreadServices>() ?? throw new ArgumentNullException(nameof(uiThreadServices));
		this.wyckoffServices = (wickoffServices ?? Locator.ConstantContainer.Resolve<IWyckoffServices>() ?? throw new ArgumentNullException(nameof(wickoffServices)));
		this.wyckoffInfos = wyckoffInfos;

		// The rules must exist before SetDBAtom, because it validates every property.
		ConstuctValidations();



		SetDBAtom(dBAtom);
	}

	/// <summary>
	/// Copies the new atom's values, or defaults for null, into the UI properties while
	/// isChangingDBCrystal is set. A Wyckoff value of '\0' is shown as an empty string. The flag is
	/// cleared before multiplicity and symmetry are derived from the copied letter.
	/// </summary>
	private void DBAtomChanged(DBAtom x) {
		isChangingDBCrystal = true;

		if (dBAtom == null) {
			AtomUI = string.Empty;
			LabelUI = string.Empty;
			WyckUI = string.Empty;
			XUI = 0;
			YUI = 0;
			ZUI = 0;
			OccupationUI = 0;
			UisoUI = 0;
			HasDBCrystal = false;
		} else {
			AtomUI = x.Type;
			LabelUI = x.Label;
			WyckUI = x.Wyckoff == '\0' ? string.Empty : x.Wyckoff.ToString();
			XUI = x.X;
			YUI = x.Y;
			ZUI = x.Z;
			OccupationUI = x.Occ;
			UisoUI = x.Uiso;
			HasDBCrystal = true;
		}

		isChangingDBCrystal = false;

		ProcessMultSymm(GetWyckLetterFromString(WyckUI));
	}


	/// <summary>
	/// After the swap every property is validated to set CanSave, and IsChanged is cleared because
	/// the loaded values hold no edits.
	/// </summary>
	public void SetDBAtom(DBAtom dBAtom) {
		this.dBAtom = dBAtom;
		VerifyAllValidations();
		IsChanged = false;
	}

	public DBAtom GetDBAtom() => dBAtom;

	/// <summary>
	/// Replaces the Wyckoff table. With processWyck, the letter is re-derived from the current
	/// coordinates; otherwise the existing letter is only looked up again for multiplicity and
	/// symmetry.
	/// </summary>
	public void SetWyckoffList(WyckoffInfo[] wyckoffInfos, bool processWyck) {
		this.wyckoffInfos = wyckoffInfos;
		if (processWyck) {
			ProcessWyckLetter();
		} else {
			ProcessMultSymm(GetWyckLetterFromString(WyckUI));
		}
	}

	/// <summary>
	/// When no site matches the position, WyckUI becomes empty and '\0' is written to the atom. The
	/// flag is reset here as well, because the setter returns early when the value is unchanged or
	/// there is no atom.
	/// </summary>
	private void ProcessWyckLetter() {
		isWyckoffLetterProcess = true;
		var info = GetWyckoffInfoFromPosition(true);
		var letter = info == null ? '\0' : info.Letter;
		WyckUI = letter == '\0' ? string.Empty : letter.ToString();
		isWyckoffLetterProcess = false;
		ProcessMultSymm(letter);
	}

	/// <summary>
	/// Returns '\0' unless exactly one letter remains after removing NUL characters. For example,
	/// "b" gives 'b', while "2" or "ab" gives '\0'.
	/// </summary>
	private char GetWyckLetterFromString(string str) {
		str = str.Trim('\0');
		if (string.IsNullOrWhiteSpace(str) || str.Length != 1) {
			return '\0';
		}
		var letter = str[0];
		if (!char.IsLetter(letter)) {
			return '\0';
		}
		return letter;
	}

	/// <summary>
	/// With mustFindFromPosition, the service matches the current coordinates to a site; otherwise
	/// the single-character WyckUI is looked up in the table. Returns null when no table is set.
	/// </summary>
	private WyckoffInfo GetWyckoffInfoFromPosition(bool mustFindFromPosition) {
		if (wyckoffInfos == null) {
			return null;
		}
		WyckoffInfo info = null;
		if (mustFindFromPosition) {
			info = wyckoffServices.GetWyckoffInfo(wyckoffInfos, XUI, YUI, ZUI);
		} else {
			info = WyckUI.IsNullOrWhiteSpace() || WyckUI.Length != 1 ? null : wyckoffInfos.FirstOrDefault(x => x.Letter == WyckUI[0]);
		}
		return info;
	}

	/// <summary>
	/// The first table entry with the letter wins. A letter absent from the table, including '\0',
	/// gives multiplicity 0 and empty symmetry.
	/// </summary>
	private void ProcessMultSymm(char letter) {
		WyckoffInfo info = null;
		if (info == null) {
			info = wyckoffInfos?.FirstOrDefault(x => x.Letter == letter);
		}
		MultUI = info?.Multiplicity ?? 0;
		SymmetryUI = info?.Symmetry ?? string.Empty;
	}

	/// <summary>
	/// The service computes a position from the site of the current letter and the current
	/// coordinates. Each value is bounded by BoundAtomPosition and then written through the
	/// setters. The flag set meanwhile stops them re-deriving the letter, and finally resets it
	/// even if a setter throws.
	/// </summary>
	private void ProcessWyckPositions() {
		if (wyckoffInfos != null) {
			var info = WyckUI.IsNullOrWhiteSpace() || WyckUI.Length != 1 ? null : wyckoffInfos.FirstOrDefault(x => x.Letter == WyckUI[0]);
			if (info != null) {
				var (x, y, z) = wyckoffServices.CalculePosition(info, XUI, YUI, ZUI);
				x = AtomMethods.BoundAtomPosition(x);
				y = AtomMethods.BoundAtomPosition(y);
				z = AtomMethods.BoundAtomPosition(z);
				isWyckoffPositionProcess = true;
				try {
					XUI = x;
					YUI = y;
					ZUI = z;
				} finally {
					isWyckoffPositionProcess = false;
				}
			}
		}
	}

	/// <summary>
	/// CallerMemberName supplies the calling property's name, so only that property's rules run and
	/// only it is notified.
	/// </summary>
	private void SetChanged([CallerMemberName] string propertyName = null) {
		ValidateAndCanSave(propertyName);
		IsChanged = true;
		RaisePropertyChanged(propertyName);
	}

	public void SavedToDB() {
		IsChanged = false;
	}

	public void VerifyCanSave() {
		VerifyAllValidations();
	}

	/// <summary>
	/// Every rule requires an atom, so nothing fails without one. Label has no rules. The list of
	/// allowed letters in the Wyckoff message is built here from the table at construction, while
	/// its condition reads the current table. X, Y and Z must lie in [0, 1): for example 1.0 or NaN
	/// fails.
	/// </summary>
	private void ConstuctValidations() {
		_validations.Add(nameof(AtomUI), new List<(Func<bool>, string)>(2) {
			(() => dBAtom != null && string.IsNullOrWhiteSpace(AtomUI), "Required"),
			(() => dBAtom != null && !string.IsNullOrWhiteSpace(AtomUI) && !Atoms.CheckAtomNameFormat(AtomUI), "Unrecognized atom name format"),
        });
		_validations.Add(nameof(WyckUI), new List<(Func<bool>, string)>(3) {
			(() => dBAtom != null && WyckUI?.Length > 1, "Wyckoff must have only one character"),
			(() => dBAtom != null && WyckUI?.Length == 1 && !char.IsLetter(WyckUI[0]), "Wyckoff must be a letter"),
			(() => dBAtom != null && !string.IsNullOrWhiteSpace(WyckUI) && WyckUI.Length == 1 && wyckoffInfos != null && !wyckoffInfos.Any(x => x.Letter == WyckUI[0]), $"Unrecognized Wyckoff letter to selected space group{(wyckoffInfos == null ? string.Empty : ": [" + string.Join(", ", wyckoffInfos.Select(x => x.Letter)) + "]")}"),
        });
		_validations.Add(nameof(XUI), new List<(Func<bool>, string)>(1) {
			(() => dBAtom != null && (XUI < 0 || XUI >= 1 || XUI.IsNaN()), "Coordinate position must be >=0 and <1"),
        });
		_validations.Add(nameof(YUI), new List<(Func<bool>, string)>(1) {
			(() => dBAtom != null && (YUI < 0 || YUI >= 1 || YUI.IsNaN()), "Coordinate position must be >=0 and <1"),
        });
		_validations.Add(nameof(ZUI), new List<(Func<bool>, string)>(1) {
			(() => dBAtom != null && (ZUI < 0 || ZUI >= 1 || ZUI.IsNaN()), "Coordinate position must be >=0 and <1"),
        });
		_validations.Add(nameof(OccupationUI), new List<(Func<bool>, string)>(1) {
			(() => dBAtom != null && (OccupationUI < 0 || OccupationUI.IsNaN()), "Occupation must be >=0"),
        });
		_validations.Add(nameof(UisoUI), new List<(Func<bool>, string)>(1) {
			(() => dBAtom != null && (UisoUI < 0 || UisoUI > 10 || UisoUI.IsNaN()), "Uiso position must be >0 and <10"),
        });
	}

	/// <summary>
	/// Returns null for a property without rules; otherwise it returns the messages of every
	/// failing rule, which may be an empty list.
	/// </summary>
	private List<string> GetError(string par) {
		if (string.IsNullOrEmpty(par) || !_validations.ContainsKey(par)) {
			return null;
		}
		return _validations[par].Where(x => x.Condition()).Select(x => x.ErrorCode).ToList();
	}

	public bool HasErrors => _errors.Any();

	/// <summary>
	/// A blank name returns every stored message across all properties.
	/// </summary>
	public IEnumerable GetErrors(string propertyName) {
		if (string.IsNullOrWhiteSpace(propertyName)) {
			return _errors.SelectMany(x => x.Value);
		}
		if (_errors.ContainsKey(propertyName) && _errors[propertyName].Any()) {
			return _errors[propertyName];
		}
		return new List<string>();
	}



	protected void ValidateAndCanSave([CallerMemberName] string propertyName = null) {
		Validate(propertyName);
		CanSave = !_errors.Any();
	}

	/// <summary>
	/// Replaces the property's stored errors with a fresh evaluation and drops the key when nothing
	/// fails. ErrorsChanged is then raised on the UI thread.
	/// </summary>
	protected void Validate([CallerMemberName] string propertyName = null) {
		if (!string.IsNullOrWhiteSpace(propertyName)) {

			if (_errors.ContainsKey(propertyName)) {
				_errors.Remove(propertyName);
			}

			var val = GetError(propertyName);
			if (val?.Count > 0) {
				_errors.Add(propertyName, val);
			}

			uiThreadServices.RunOnUIThreadAsync(() => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName)));
		}
	}

	/// <summary>
	/// Validates every property that has rules, then recomputes CanSave once.
	/// </summary>
	private void VerifyAllValidations() {
		_validations.Foreach(x => Validate(x.Key));
		CanSave = !_errors.Any();
	}

	/// <summary>
	/// The event is raised asynchronously through the UI thread service, so the handler null check
	/// is repeated inside the callback that runs later.
	/// </summary>
	protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null) {
		if (PropertyChanged != null) {
			try {
				uiThreadServices.RunOnUIThreadAsync(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
			} catch (Exception) {
				throw;
			}
		}
	}
}
