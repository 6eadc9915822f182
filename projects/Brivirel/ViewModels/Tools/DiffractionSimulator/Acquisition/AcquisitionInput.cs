using Brivirel.ViewModels.Tools.Diffractometer.Scene;
using Pelrenia.Diffractometer;
using Pelrenia.SearchMatch;
using System.Collections.Generic;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator.Acquisition;

/// <summary>The simulated inputs of one acquisition: the sample's simulated pattern, the
/// goniometer mode, the detector window and the source. Frames step along the diffraction
/// list against these (<seealso cref="AcquisitionFrame"/>).</summary>
/// <param name="Pattern">The sample's simulated powder pattern — the list the run walks.</param>
/// <param name="Mode">The goniometer mode of the run.</param>
/// <param name="Detector">The detector whose window the run reads.</param>
/// <param name="FixedOmegaDeg">ω held constant for the run; null where ω is not fixed.</param>
/// <param name="Lambda">The wavelength, in angstrom.</param>
/// <param name="Anode">The anode's material.</param>
/// <param name="HasKAlpha2">Whether the K-alpha2 line is present.</param>
/// <param name="MaxFrames">The cap on the number of frames in a run.</param>
public sealed record AcquisitionInput(
    SimulatedPattern Pattern,
    GoniometerMode   Mode,
    AcquisitionDetector Detector,
    double?          FixedOmegaDeg,
    double           Lambda,
    AnodeMaterial    Anode     = AnodeMaterial.Cu,
    bool             HasKAlpha2 = false,
    int              MaxFrames = 400);

/// <summary>One frame's simulated result: the set-up written at the acquisition node,
/// the solution written back, the scene views it is drawn on, and the reflections
/// placed this frame.</summary>
/// <param name="Index">The frame's index.</param>
/// <param name="TwoThetaDeg">2θ of the frame.</param>
/// <param name="OmegaDeg">ω of the frame.</param>
/// <param name="PsiDeg">ψ — the sample reorientation.</param>
/// <param name="ExitAngleDeg">δ — the detector's exit angle.</param>
/// <param name="Setup">The set-up the controller wrote at the acquisition node.</param>
/// <param name="Point">The solution it wrote back.</param>
/// <param name="Equatorial">The machine's equatorial-plane view, solution drawn on it.</param>
/// <param name="Front">The machine end-on, down the beam.</param>
/// <param name="NewFrom">The first line placed this frame.</param>
/// <param name="RevealedThrough">One past the last line placed this frame.</param>
/// <param name="WindowStart">The first line the window's own detector holds at all.</param>
/// <param name="WindowEnd">One past the last line that detector holds.</param>
/// <param name="WindowStartDeg">The window's 2θ range start — frame axis.</param>
/// <param name="WindowEndDeg">The window's 2θ range end — frame axis.</param>
/// <param name="Exposure">The frame's exposure.</param>
/// <param name="RingFraction">The share of the rings in view.</param>
/// <param name="Crossings">The reflections placed this frame.</param>
/// <param name="Caption">The frame's caption.</param>
/// <param name="RingsNote">An optional note on the rings.</param>
public sealed record AcquisitionFrame(
    int Index, double TwoThetaDeg, double OmegaDeg, double PsiDeg, double ExitAngleDeg,
    DiffractometerSetup Setup, DiffractometerPointResult Point,
    DiffractometerScene Equatorial, DiffractometerScene Front,
    int NewFrom, int RevealedThrough,
    int WindowStart, int WindowEnd,
    double WindowStartDeg, double WindowEndDeg,
    double Exposure, double RingFraction,
    IReadOnlyList<SimulatedReflection> Crossings,
    string Caption, string RingsNote = null);
