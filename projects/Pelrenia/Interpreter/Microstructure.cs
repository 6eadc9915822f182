namespace Pelrenia.Interpreter;

/// <summary>
/// The broadening and shifts a phase's microstructure lines add to its reflections, as the diffraction simulator
/// writes them: VoigtianSize D eta (crystallite size D in Å; integral breadth λ/(D cos θ)), VoigtianStrain e eta
/// (microstrain e; 4 e tan θ), eta the Lorentzian part of each, the rest Gaussian; and Fault alpha beta, the
/// intrinsic stacking fault and twin probabilities of an fcc lattice (Warren): each component of {hkl} with
/// L0 = h + k + l not a multiple of 3 is shifted and widened, the family by its average over the components.
/// </summary>
internal static class Microstructure
{
    private const double Deg = System.Math.PI / 180;

    /// <summary>Whether a cell is an fcc lattice: cubic and F-centred (the lattices the Fault line is written for).</summary>
    public static bool IsFcc(CellModel? cell) =>
        cell is not null && cell.SpaceGroup.ITCNumber is >= 195 and <= 230 && (cell.SpaceGroup.ShortHM ?? string.Empty).TrimStart().StartsWith('F');

    /// <summary>The Lorentzian and Gaussian FWHM (degrees 2θ) the size, strain and faults add to a reflection.</summary>
    public static (double Lorentz, double Gauss) Widths(PhaseModel phase, ReflectionState r)
    {
        double theta = r.TwoTheta * Deg / 2, lorentz = 0, gauss2 = 0;
        if (phase.Size is { } size)
            Add(r.Lambda / (size[0].GetValue() * System.Math.Cos(theta)), size[1].GetValue());
        if (phase.Strain is { } strain)
            Add(4 * strain[0].GetValue() * System.Math.Tan(theta), strain[1].GetValue());
        if (phase.Fault is { } fault && IsFcc(phase.Cell))
            lorentz += r.Lambda * (1.5 * fault[0].GetValue() + fault[1].GetValue()) / (phase.Cell!.GetLattice()[0] * System.Math.Cos(theta))
                * Components(r.H, r.K, r.L).Broadening / Deg;
        return (lorentz, System.Math.Sqrt(gauss2));

        void Add(double width, double eta)
        {
            lorentz += eta * width / Deg;
            gauss2 += System.Math.Pow((1 - eta) * width / Deg, 2);
        }
    }

    /// <summary>
    /// What the size and strain widths of a reflection give, each width taken as the engine draws it (its breadth β = area / height):
    /// the apparent size λ / (β cos θ) (Å), the upper-limit strain β / (4 tan θ), and the rms strain β_G / (2√(2π) tan θ) of the
    /// Gaussian part of the strain width (NaN for a Lorentzian strain); NaN where the phase has no such line.
    /// </summary>
    public static (double Size, double StrainMax, double StrainRms) Apparent(PhaseModel phase, ReflectionState r)
    {
        double theta = r.TwoTheta * Deg / 2, size = double.NaN, strainMax = double.NaN, strainRms = double.NaN;
        if (phase.Size is { } s)
            size = r.Lambda / (Breadth(r.Lambda / (s[0].GetValue() * System.Math.Cos(theta)), s[1].GetValue()) * System.Math.Cos(theta));
        if (phase.Strain is { } e)
        {
            double width = 4 * e[0].GetValue() * System.Math.Tan(theta), eta = e[1].GetValue();
            strainMax = Breadth(width, eta) / (4 * System.Math.Tan(theta));
            if (eta < 1) strainRms = Breadth((1 - eta) * width, 0) / (2 * System.Math.Sqrt(2 * System.Math.PI) * System.Math.Tan(theta));
        }
        return (size, strainMax, strainRms);

        // The integral breadth of the line as the pattern draws it: a Lorentzian of FWHM eta w with a Gaussian of FWHM (1 - eta) w, as their pseudo-Voigt.
        static double Breadth(double w, double eta)
        {
            var (h, mix) = PatternCalculator.Tch((1 - eta) * w, eta * w);
            return h / (2 * mix / System.Math.PI + 2 * (1 - mix) * System.Math.Sqrt(System.Math.Log(2) / System.Math.PI));
        }
    }

    /// <summary>The peak shift (degrees 2θ) of the intrinsic stacking faults: 90√3 α tan θ / π² · Σ(±L0) / (h0² (u + b)).</summary>
    public static double Shift(PhaseModel phase, ReflectionState r) =>
        phase.Fault is { } fault && IsFcc(phase.Cell)
            ? 90 * System.Math.Sqrt(3) * fault[0].GetValue() * System.Math.Tan(r.TwoTheta * Deg / 2) / (System.Math.PI * System.Math.PI) * Components(r.H, r.K, r.L).Shift
            : 0;

    /// <summary>
    /// Over the components of {hkl} (u + b of them): Σ(±L0) / (h0² (u + b)), + for L0 = 3N + 1 and - for 3N - 1,
    /// and Σ|L0| / (h0 (u + b)) of the broadened ones (L0 not a multiple of 3).
    /// </summary>
    private static (double Shift, double Broadening) Components(int h, int k, int l)
    {
        var components = new HashSet<(int, int, int)>();
        int[][] orders = [[h, k, l], [h, l, k], [k, h, l], [k, l, h], [l, h, k], [l, k, h]];
        foreach (int[] o in orders)
            for (int s = 0; s < 8; s++)
                components.Add(((s & 1) == 0 ? o[0] : -o[0], (s & 2) == 0 ? o[1] : -o[1], (s & 4) == 0 ? o[2] : -o[2]));
        double h02 = h * h + k * k + l * l, shift = 0, broadening = 0;
        foreach (var (a, b, c) in components)
        {
            int l0 = a + b + c, rest = ((l0 % 3) + 3) % 3;
            if (rest == 0) continue;
            shift += rest == 1 ? l0 : -l0;
            broadening += System.Math.Abs(l0);
        }
        return (shift / (h02 * components.Count), broadening / (System.Math.Sqrt(h02) * components.Count));
    }
}
