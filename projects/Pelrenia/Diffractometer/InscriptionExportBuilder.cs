/*
 * Turns a DiffractometerSetup into a list of .fpa export entries. The setup is validated first and
 * any error aborts the build; then the instrument entries (radiation lines, monochromator angle or
 * synchrotron polarization, filters) are written here, and the entries from FpaExportBuilder,
 * computed with a point calculator chosen by goniometer mode, are appended after them. A setting
 * the engine cannot hold is not dropped silently: it becomes a comment entry placed in the
 * experimental section. Build and BuildInstrument share one path and differ only in whether
 * profile entries are kept.
 */
using BaseLibrary.Math;

using Pelrenia.Basic;

namespace Pelrenia.Diffractometer;

/// <summary>Builds the setup entries of an <c>.fpa</c> file. It reproduces the setup only: the measured profile,
/// the observed experiment and the fit are not written into the file, so the file on its own is not enough to
/// fit the observation, and the calculated profile in it is only as good as the transcription of the settings.</summary>
public sealed class InscriptionExportBuilder : IInscriptionExportBuilder
{
  /// <summary>
  /// Used both by setup validation and by the BeamContext that supplies the wavelengths, so both
  /// see the same line values; a RadiationListWavelengthTable is used when the constructor gets
  /// null.
  /// </summary>
  private readonly IWavelengthTable wavelengthTable;

  public InscriptionExportBuilder(IWavelengthTable? wavelengthTable = null)
  {
    this.wavelengthTable = wavelengthTable ?? new RadiationListWavelengthTable();
  }

  public FpaExport Build(DiffractometerSetup setup)
  {
    return Build(setup, includeProfile: true);
  }

  public FpaExport BuildInstrument(DiffractometerSetup setup)
  {
    return Build(setup, includeProfile: false);
  }

  private FpaExport Build(DiffractometerSetup setup, bool includeProfile)
  {
    ArgumentNullException.ThrowIfNull(setup);

    // Only Error severity blocks the export; warnings pass through. All error messages are joined
    // with spaces into a single ArgumentException.
    var errors = SetupValidator.Validate(setup, this.wavelengthTable).Where(i => i.Severity == ValidationSeverity.Error).Select(i => i.Message).ToList();
    if (errors.Count > 0)
    {
      throw new ArgumentException(string.Join(" ", errors), nameof(setup));
    }

    var beam = new BeamContext(setup, this.wavelengthTable);

    var entries = new List<FpaExportEntry>();
    // The instrument entries are added before FpaExportBuilder's, and instrumentWritten: true
    // tells that builder they have been.
    Instrument(setup, beam, entries);
    // Transmission modes get TransmissionPointCalculator; every other mode gets PointCalculator.
    var calculator = SetupValidator.IsTransmissionMode(setup.Goniometer.Mode)
      ? (IPointCalculator)new TransmissionPointCalculator(setup, beam)
      : new PointCalculator(setup, beam);
    var export = FpaExportBuilder.Build(setup, calculator, AreaDetectorCalculator.TryCreate(setup, beam), instrumentWritten: true);

    // With includeProfile false, entries whose IsProfile is set are dropped; the instrument
    // entries above are kept either way.
    entries.AddRange(includeProfile ? export.Entries : export.Entries.Where(entry => !entry.IsProfile));
    return new FpaExport { Entries = entries };
  }

  private static void Instrument(DiffractometerSetup setup, BeamContext beam, List<FpaExportEntry> entries)
  {
    var incident = setup.IncidentOptics;
    var diffracted = setup.DiffractedOptics;

    // A synchrotron source replaces the tube's characteristic lines; the slit and filter handling
    // below runs for both sources.
    if (beam.Synchrotron is { } synchrotron)
    {
      Synchrotron(synchrotron, beam, incident, diffracted, entries);
    }
    else
    {
      Tube(beam, incident, diffracted, entries);
    }

    // An anti-scatter slit always produces a comment; a second one follows only for a fixed
    // divergence slit when the resolver reports that the anti-scatter slit limits the aperture.
    if (incident.AntiScatterSlit is { } antiScatterSlit)
    {
      Comment(entries, $"Incident anti-scatter slit ({FpaExportBuilder.Number(antiScatterSlit.ApertureDeg)} deg): the language has no object for it, so it is not written.");

      if (incident.DivergenceSlit is FixedDivergenceSlit fixedDivergence)
      {
        var aperture = EffectiveIncidentAperture.Resolve(fixedDivergence.ApertureDeg, fixedDivergence.DistanceToAxisMm, antiScatterSlit);
        if (aperture.LimitedByAntiScatter)
        {
          Comment(entries, $"The equatorial divergence written is the effective one, {FpaExportBuilder.Number(aperture.ApertureDeg)} deg: this slit is narrower than the divergence slit ({FpaExportBuilder.Number(aperture.DivergenceSlitApertureDeg)} deg) and has no entry of its own.");
        }
      }
    }

    // The flag carries from the incident filter to the diffracted one. If the incident filter is
    // skipped for an unknown element or zero thickness, Filter returns false and the diffracted
    // filter can still be written.
    var wroteFilter = false;
    if (incident.Filter is { } incidentFilter)
    {
      wroteFilter = Filter(entries, incidentFilter, "Incident", wroteFilter);
    }

    if (diffracted.Filter is { } diffractedFilter)
    {
      Filter(entries, diffractedFilter, "Diffracted", wroteFilter);
    }
  }

  /// <summary>
  /// Returns true once a Filter object exists in the entries, written now or earlier, so the caller
  /// can pass it on as alreadyWritten.
  /// </summary>
  private static bool Filter(List<FpaExportEntry> entries, KBetaFilter filter, string beam, bool alreadyWritten)
  {
    // The engine takes one Filter, so the second filter cannot be written; a filter of zero thickness or of an
    // element the engine cannot measure changes nothing, so it is left out rather than written as a no-op.
    var label = $"{beam} beam K-beta filter ({filter.Material}, {FpaExportBuilder.Number(filter.ThicknessMm)} mm)";
    // Checked before the element and thickness, so a second filter is always reported as the one
    // the engine cannot take.
    if (alreadyWritten)
    {
      Comment(entries, label + ": the engine takes one Filter, so this one is not written.");
      return true;
    }

    if (!ElementDensity.TryGet(filter.Material, out _))
    {
      Comment(entries, label + ": the engine has no density for " + filter.Material + ", so no Filter is written.");
      return false;
    }

    // The negated comparison also rejects a NaN thickness.
    if (!(filter.ThicknessMm > 0))
    {
      Comment(entries, label + ": a filter of zero thickness changes nothing, so no Filter is written.");
      return false;
    }

    // The beam label is lower-cased for the entry comment, "Incident" becoming "incident beam
    // K-beta filter".
    entries.Add(FpaObjectCatalog.Entry("Filter", beam.ToLowerInvariant() + " beam K-beta filter, element and thickness (mm); add stepintensity to refine the K edge step",
      Text("element", "\"" + CanonicalSymbol(filter.Material) + "\""), Value("thickness", filter.ThicknessMm)));
    return true;
  }

  private static void Tube(BeamContext beam, IncidentOptics incident, DiffractedOptics diffracted, List<FpaExportEntry> entries)
  {
    var lines = beam.Lines;
    // A monochromator on either side suppresses the K-beta line below, while the note about
    // deleting K-alpha2 concerns only the incident one.
    var monochromatorPresent = incident.Monochromator is not null || diffracted.Monochromator is not null;

    entries.Add(Radiation(lines.KAlpha1A, 1d, "K-alpha1 wavelength (angstrom) and intensity"));

    // A line is written only when both its wavelength and its ratio to K-alpha1 are known; a
    // wavelength alone becomes a comment.
    if (lines.KAlpha2A is { } kAlpha2)
    {
      if (lines.KAlpha2Ratio is { } kAlpha2Ratio)
      {
        entries.Add(Radiation(kAlpha2, kAlpha2Ratio, "K-alpha2 wavelength (angstrom) and intensity relative to K-alpha1"));
      }
      else
      {
        Comment(entries, $"K-alpha2 at {FpaExportBuilder.Number(kAlpha2)} angstrom: its intensity relative to K-alpha1 is not given, so no Radiation is written for it.");
      }
    }

    if (incident.Monochromator is { } singleMonochromator)
    {
      Comment(entries, $"Incident beam monochromator ({singleMonochromator.Crystal}): if it separates K-alpha1, delete the K-alpha2 Radiation.");
    }

    if (lines.KBetaA is { } kBeta)
    {
      if (monochromatorPresent)
      {
        Comment(entries, $"K-beta at {FpaExportBuilder.Number(kBeta)} angstrom: the monochromator removes it, so no Radiation is written for it.");
      }
      else if (lines.KBetaRatio is { } kBetaRatio)
      {
        entries.Add(Radiation(kBeta, kBetaRatio, "K-beta wavelength (angstrom) and intensity relative to K-alpha1, before any filter"));
      }
      else
      {
        Comment(entries, $"K-beta at {FpaExportBuilder.Number(kBeta)} angstrom: its intensity relative to K-alpha1 is not given, so no Radiation is written for it.");
      }
    }

    // When both monochromators have an angle, the diffracted one is written and the incident one
    // is reported in a comment. The null-forgiving access relies on the crystal's monochromator
    // being present whenever its angle is.
    if (beam.Source.SecondaryMonochromatorTwoThetaDeg is { } diffractedTwoTheta)
    {
      entries.Add(MonochromatorTwoTheta(diffractedTwoTheta, $"diffracted beam monochromator ({diffracted.Monochromator!.Crystal}), 2theta of the crystal in degrees"));
      if (beam.Source.PrimaryMonochromatorTwoThetaDeg is { } incidentTwoTheta)
      {
        Comment(entries, $"Incident beam monochromator ({incident.Monochromator!.Crystal}, 2theta = {FpaExportBuilder.Number(incidentTwoTheta)} deg): the engine takes one crystal in the polarization factor, so it is not written.");
      }
    }
    else if (beam.Source.PrimaryMonochromatorTwoThetaDeg is { } incidentTwoThetaOnly)
    {
      entries.Add(MonochromatorTwoTheta(incidentTwoThetaOnly, $"incident beam monochromator ({incident.Monochromator!.Crystal}), 2theta of the crystal in degrees"));
    }
  }

  private static void Synchrotron(SynchrotronSource synchrotron, BeamContext beam, IncidentOptics incident, DiffractedOptics diffracted, List<FpaExportEntry> entries)
  {
    entries.Add(Radiation(beam.Lines.KAlpha1A, 1d, "synchrotron wavelength (angstrom) and intensity"));

    var f = synchrotron.LinearPolarizationFraction;
    // The value is written only for a vertical plane with f from 0.5 to 1: f = 0.95 gives 0.9 and
    // a Polarization entry, while f = 0.4 gives -0.2 and a comment.
    var polarization = 2 * f - 1;

    if (synchrotron.DiffractionPlane == DiffractionPlane.Vertical && polarization is >= 0d and <= 1d)
    {
      entries.Add(FpaObjectCatalog.EntryByPosition("Polarization", $"2f - 1, with f = {FpaExportBuilder.Number(f)} the fraction polarized in the orbit plane; diffraction in the vertical plane",
        Value("polarization", polarization)));
    }
    else
    {
      Comment(entries, synchrotron.DiffractionPlane == DiffractionPlane.Horizontal
        ? $"Synchrotron polarization (f = {FpaExportBuilder.Number(f)} in the orbit plane) with diffraction in the horizontal plane: the factor f cos²(2theta) + (1 - f) has no Polarization value in the engine, so it is not written."
        : $"Synchrotron polarization (f = {FpaExportBuilder.Number(f)} in the orbit plane): below 0.5 the factor has no Polarization value in the engine, so it is not written.");
    }

    // With a synchrotron no MonochromatorTwoTheta is ever written; a monochromator only adds this
    // note.
    if (incident.Monochromator is not null || diffracted.Monochromator is not null)
    {
      Comment(entries, "Monochromator with a synchrotron source: the beam polarization is given by the source, so MonochromatorTwoTheta is not written.");
    }
  }

  private static FpaExportEntry Radiation(double lambda, double intensity, string comment)
  {
    return FpaObjectCatalog.Entry("Radiation", comment, Value("lambda", lambda), Value("intensity", intensity));
  }

  private static FpaExportEntry MonochromatorTwoTheta(double twoTheta, string comment)
  {
    return FpaObjectCatalog.EntryByPosition("MonochromatorTwoTheta", comment, Value("twotheta", twoTheta));
  }

  private static void Comment(List<FpaExportEntry> entries, string text)
  {
    entries.Add(new FpaExportEntry { Comment = text, Placement = FpaPlacement.Experimental });
  }

  private static FpaParameter Value(string identifier, double value)
  {
    // The parameter carries both the text formatted by FpaExportBuilder.Number and the raw value.
    return new FpaParameter(identifier, FpaExportBuilder.Number(value), value);
  }

  /// <summary>
  /// Called only after ElementDensity.TryGet accepted the material; First throws if no entry of
  /// Symbols equals the trimmed name ignoring case.
  /// </summary>
  private static string CanonicalSymbol(string material)
  {
    // The language spells an element with its own capitalization ("Pb"), so the composition is written in that
    // form.
    return ElementDensity.Symbols.First(symbol => string.Equals(symbol, material.Trim(), StringComparison.OrdinalIgnoreCase));
  }

  private static FpaParameter Text(string identifier, string text)
  {
    // A text parameter has no numeric value, so NaN fills that slot.
    return new FpaParameter(identifier, text, double.NaN);
  }
}
