/*
 * Takes either a DBCrystal or a CIF file path and either adds the crystal to a pending-save list
 * or records an error. CompleteCrystalToAddDb hands CreateProcessTask to the task queue. That step
 * parses the CIF when only a path is given and builds the cell. It fills missing data through
 * ICrystalServices, then enqueues the crystal with its path and warning text in CrystalsToSave, or
 * puts an error text in MessageError. After the queued call returns, accumulated errors go out as
 * one DBFinish progress report, and callers collect accepted crystals later with
 * DrainCrystalsToSave.
 */
namespace Brivirel.Business.Library;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Numbers;
using BaseLibrary.Text;
using Brivirel.Models.Crystals;
using Pelrenia.Analysis;
using Pelrenia.CIF;
using Pelrenia.Objects;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Results;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

public class LibraryMyCrystalsBusiness : ILibraryMyCrystalsBusiness {
  private IProgress<DBCrystalProgressArgument> notifier;
  private IFileServices? _fileServices;
  private ITaskQueue? _tasksProcess;
  private ICrystalServices? _crystalServices;
  protected readonly PelreniaTextServices pelreniaTextServices = new PelreniaTextServices();
  /// <summary>
  /// Each entry holds the crystal, the CIF path it came from (null when none was given) and its
  /// warning text, which may be empty or null.
  /// </summary>
  public ConcurrentQueue<Tuple<DBCrystal, string, string>> CrystalsToSave { get; } = [];
  private readonly object _crystalsToSaveLock = new object();
  /// <summary>
  /// Shared by all calls: errors from every processed crystal accumulate here until a
  /// CompleteCrystalToAddDb call drains them, so one report can carry messages produced by other
  /// calls.
  /// </summary>
  private ConcurrentQueue<string> MessageError = [];

  #region Constructor

  public LibraryMyCrystalsBusiness(IFileServices? fileServices = null, ICrystalServices? crystalServices = null, ITaskQueue? tasksProcess = null) {
    // Each dependency comes from the argument, otherwise from Locator.ConstantContainer; if both
    // yield null the constructor throws ArgumentNullException naming that parameter.
    _fileServices = fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>() ?? throw new ArgumentNullException(nameof(fileServices));
    _crystalServices = crystalServices ?? Locator.ConstantContainer.Resolve<ICrystalServices>() ?? throw new ArgumentNullException(nameof(crystalServices));
    _tasksProcess = tasksProcess ?? Locator.ConstantContainer.Resolve<ITaskQueue>() ?? throw new ArgumentNullException(nameof(tasksProcess));
  }

  #endregion Constructor

  #region Interface ILibraryMyCrystalsBusiness.Notifications

  public void SetProgressNotification(IProgress<DBCrystalProgressArgument>? progressNotifier) {
    notifier = progressNotifier;
  }
  #endregion Interface ILibraryMyCrystalsBusiness.Notifications

  #region Interface ILibraryMyCrystalsBusiness.CrystalsToSave

  public Tuple<DBCrystal, string, string>[] DrainCrystalsToSave() {
    // Copying and clearing under the lock keeps a crystal added by CreateProcessTask between
    // ToArray and Clear from being lost.
    lock (_crystalsToSaveLock) {
      if (CrystalsToSave.IsEmpty) {
        return Array.Empty<Tuple<DBCrystal, string, string>>();
      }

      Tuple<DBCrystal, string, string>[] result = CrystalsToSave.ToArray();
      CrystalsToSave.Clear();
      return result;
    }
  }

  public bool ContainsCrystalToSave(DBCrystal crystal) {
    if (crystal is null) {
      return false;
    }

    lock (_crystalsToSaveLock) {
      // Matching is by IDDictionary, not by reference, so a different object with the same
      // IDDictionary counts as already queued.
      return CrystalsToSave.Any(x => x.Item1.IDDictionary == crystal.IDDictionary);
    }
  }

  #endregion Interface ILibraryMyCrystalsBusiness.CrystalsToSave

  #region Interface ILibraryMyCrystalsBusiness.MycrystalOperations

  public async Task CompleteCrystalToAddDb(DBCrystal crystalInfo) {
    await CompleteCrystalToAddDb(crystalInfo, null).ConfigureAwait(false);
  }

  public async Task CompleteCrystalToAddDb(string? cifFilePath) {
    await CompleteCrystalToAddDb(null, cifFilePath).ConfigureAwait(false);
  }

  public async Task CompleteCrystalToAddDb(DBCrystal crystalInfo, string? cifFilePath) {
    try {
      // Exceptions from Enqueue reach the caller unchanged, and in that case no error report is
      // sent.
      await _tasksProcess.Enqueue(
        new Action(() => {
          CreateProcessTask(crystalInfo, cifFilePath);
        })
      ).ConfigureAwait(continueOnCapturedContext: false);
    }
    catch (Exception) {
      throw;
    }

    if (!MessageError.IsEmpty) {
      DBCrystalProgressArgument notification = new DBCrystalProgressArgument(new Queue<DBCrystal>(), new Queue<string>(), new Queue<string>(), DBCrystalProgressArgument.DBOperations.DBFinish);
      // Every pending message goes into one notification whose crystal queue and second string
      // queue stay empty.
      while (MessageError.Count > 0) {
        if (MessageError.TryDequeue(out string message)) {
          notification.Messages.Enqueue(message);
        }
      }

      // Nothing is reported if SetProgressNotification was never called or was given null.
      notifier?.Report(notification);
    }
  }

  #endregion Interface ILibraryCrystalBusiness.MycrystalOperations

  #region Private methods

  private void CreateProcessTask(DBCrystal? crystalInfo, string? cifFilePath) {
    string? inputCifText = null;
    // A file is read only when no crystal was passed; a blank file ends processing without any
    // message.
    if (crystalInfo is null && cifFilePath is not null && !string.IsNullOrWhiteSpace(cifFilePath)) {
      inputCifText = _fileServices.Text.ReadTXT(cifFilePath);
      if (string.IsNullOrWhiteSpace(inputCifText)) {
        return;
      }

      List<DBCrystal> lcrystals = [];
      // GetCrystalInfoFromCIF fills lcrystals and returns the problems found; any problem rejects
      // the file, otherwise only the first parsed crystal is used.
      List<string>? olist = CifMethods.GetCrystalInfoFromCIF(inputCifText, lcrystals);
      string message = string.Empty;
      if (olist?.Count > 0) {
        message += $"PROBLEM importing cell from file \"{Path.GetFileName(cifFilePath)}\":" + "\r\n";
        // Problems "a" and "b" in x.cif give the header line, then " * a" and " * b" on separate
        // lines, with no line break after the last.
        for (int i = 0; olist?.Count > i; i++) {
          message += " * " + olist[i] + (i < (olist?.Count ?? 0) - 1 ? "\r\n" : string.Empty);
        }

        MessageError.Enqueue(message);
        return;
      }
      else if (lcrystals?.Count > 0) {
        crystalInfo = lcrystals[0];
      }
    }
    else {
      // When a crystal is passed, its stored CIFFile text stands in for file content; with neither
      // a crystal nor a path this is null.
      inputCifText = crystalInfo is not null ? crystalInfo.CIFFile : null;
    }

    string? message1 = null;
    string? message2 = null;
    string? name = null;

    // Verifica se o info é nulo
    if (crystalInfo is null) {
      // With both path and text blank no message is queued, so the call is dropped silently.
      if (!string.IsNullOrWhiteSpace(cifFilePath) || !inputCifText.IsNullOrWhiteSpace()) {
        if (!string.IsNullOrWhiteSpace(cifFilePath is not null ? Path.GetFileName(cifFilePath) : null)) {
          message1 = $"The Cif \"{Path.GetFileName(cifFilePath)}\" don't have adequate information. Not included in database";
        }
        else {
          message1 = "The crystal have no information. Not included in database";
        }
      }

      if (!message1.IsNullOrWhiteSpace()) {
        MessageError.Enqueue(message1);
      }

      return;
    }

    // pega o nome do cristal
    name = CifMethods.GetCrystalName(crystalInfo);

    // CIF text feeds declared volume and density only when a path was given; a crystal passed
    // without a path is completed from computed values alone.
    string? cifText = string.IsNullOrWhiteSpace(cifFilePath) ? null : inputCifText;
    // For incomplete crystallographic data the warning is written first and CompleteInformation
    // still runs to fill what it can, but its returned problem text is ignored; only its density
    // alert is kept.
    if (!_crystalServices.HasCompleteCrystallographicInfo(crystalInfo.DBCrystallographic)) {
      message2 = message2.IsNullOrWhiteSpace() ? string.Empty : message2 + "\r\n";
      if (!cifFilePath.IsNullOrWhiteSpace() && !inputCifText.IsNullOrWhiteSpace()) {
        if (!string.IsNullOrWhiteSpace(cifFilePath is not null ? Path.GetFileName(cifFilePath) : null)) {
          message2 += $"The {(cifFilePath.IsNullOrWhiteSpace() ? "crystal" : ($"Cif \"{Path.GetFileName(cifFilePath)}\""))} don't have adquate information.";
        }

      }
      else {
        message2 += $"the {(!name.IsNullOrWhiteSpace() ? ("\"" + name + "\"") : "crystal")} entry don't have adequateinformations.";
      }

      string? densityAlert;
      CompleteInformation(crystalInfo, cifText, out densityAlert);
      message2 = AppendAlert(message2, densityAlert);
    }
    else {
      // If cif text is OK the verification is not necessary
      string? densityAlert;
      // Here a warning is added only when CompleteInformation reports a problem, such as a failed
      // cell build.
      string? result2 = CompleteInformation(crystalInfo, cifText, out densityAlert);
      message2 = AppendAlert(message2, densityAlert);
      if (!result2.IsNullOrWhiteSpace()) {
        message2 = message2.IsNullOrWhiteSpace() ? string.Empty : message2 + "\r\n";
        if (!string.IsNullOrWhiteSpace(cifFilePath)) {
          message2 += $"The Cif \"{Path.GetFileName(cifFilePath)}\" don't have complete Crystallographic informations.";
        }
        else {
          message2 += $"The {(!name.IsNullOrWhiteSpace() ? ("\"" + name + "\"") : "crystal")} entry don't have complete Crystallographic informations.";
        }
      }
    }

    // VerifyCrystalAndTryCorrectIt is reached only when HasAnyData is true. An accepted crystal
    // carries the warnings gathered above; a rejected one drops them and queues an error instead.
    if (_crystalServices.HasAnyData(crystalInfo) && _crystalServices.VerifyCrystalAndTryCorrectIt(crystalInfo)) {
      lock (_crystalsToSaveLock) {
        CrystalsToSave.Enqueue(Tuple.Create(crystalInfo, cifFilePath!, message2!));
      }
    }
    else {
      // The name is read again because verification has run since the first read.
      name = CifMethods.GetCrystalName(crystalInfo);
      string message = "the \"" + name + "\"" + $" entry don't have adequate information." + (crystalInfo.DBCrystalId > 0 ? "Not updated in database" : "Not included in database");
      MessageError.Enqueue(message);
      return;
    }
  }

  /// <summary>
  /// Returns a problem text or null; densityAlert is set only after a cell has been built, so every
  /// early exit leaves it null.
  /// </summary>
  private string? CompleteInformation(DBCrystal crystalInfo, string? cifText, out string? densityAlert) {
    densityAlert = null;
    string defMessage = "Not have crystallographic information";
    if (crystalInfo.DBCrystallographic == null) {
      return defMessage;
    }

    ResultsPhase resultPha = new ResultsPhase();
    // Any non-blank text from CreateCell counts as failure and is returned as the problem.
    string? result = _crystalServices.CreateCell(crystalInfo, out Cell cell, ref resultPha, 0.88, 100.0, false);
    if (!result.IsNullOrWhiteSpace()) {
      return result;
    }

    {
      if (cell is null)
        return defMessage;
    }

    _crystalServices.CompleteCrystalInfoFromCell(crystalInfo, cell, resultPha);
    double? declaredDensity = CifMethods.TryGetDeclaredDensity(cifText, out double declared) ? declared : null;
    densityAlert = DensityAlert(crystalInfo, resultPha, declaredDensity);
    result = GetVolume(crystalInfo.DBCrystallographic, resultPha, cifText, declaredDensity);

    // GetVolume returns null on every path, so reaching this point yields null; problem texts come
    // only from the early exits.
    return !result.IsNullOrWhiteSpace() ? result : null;
  }

  // Compares the computed cell density with the declared one. An alert text
  // is returned instead of refusing the entry.
  private static string? DensityAlert(DBCrystal crystalInfo, ResultsPhase resultPha, double? declaredDensity) {
    ResultsCell? cell = resultPha.Cell;
    // The audit needs both a computed volume and a computed density.
    if (cell is null || !cell.Volume.HasValue || !cell.Density.HasValue) {
      return null;
    }

    // Z falls back to 0 without crystallographic data; each finding becomes its Message and Hint
    // joined by a space, and findings are separated by line breaks.
    IReadOnlyList<PlausibilityFinding> findings = DensityConsistency.Audit(
      CifMethods.GetCrystalName(crystalInfo),
      crystalInfo.ChemicalFormula,
      crystalInfo.DBCrystallographic?.Z ?? 0,
      cell.Volume.Value,
      cell.Density.Value,
      declaredDensity);

    return findings.Count == 0
      ? null
      : string.Join("\r\n", findings.Select(f => f.Message + " " + f.Hint));
  }

  private static string? AppendAlert(string? alert, string? addition) {
    if (addition.IsNullOrWhiteSpace()) {
      return alert;
    }

    // ("A", "B") gives "A\r\nB", (null, "B") gives "B", and a blank addition returns alert
    // unchanged.
    return !alert.IsNullOrWhiteSpace() ? alert + "\r\n" + addition : addition;
  }

  private static string? GetVolume(DBCrystallographic crystal, ResultsPhase resultPha, string? cifText, double? declaredDensity) {
    bool defnew = true;
    if (!string.IsNullOrWhiteSpace(cifText)) {
      Match match = RegExCif.Volume.Match(cifText);
      // A volume declared in the CIF wins; if the regex matches but the number does not parse,
      // defnew stays true and the computed volume is used.
      if (match.Success && CifMethods.GetValueNumber(match.Groups["Value"].Value, out double v)) {
        crystal.Volume = v;
        defnew = false;
      }
    }

    if (defnew && resultPha.Cell?.Volume is not null) {
      // A computed 123.45678 is stored as 123.457.
      crystal.Volume = Math.Round(resultPha.Cell.Volume.Value, 3);
    }

    // Keep the declared density when there is one; otherwise fall back to
    // the recomputed one.
    if (declaredDensity is not null || resultPha.Cell?.Density is not null) {
      // Without a declared density the computed one is rounded to five decimals, so 2.3456789
      // becomes 2.34568; with neither value Density is left as it was.
      crystal.Density = declaredDensity ?? Math.Round(resultPha.Cell.Density.Value, 5);
    }

    return null;
  }
  #endregion Private methods

}
