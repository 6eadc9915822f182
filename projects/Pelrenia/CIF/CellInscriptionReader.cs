/*
 * Parses one Cell block from text, builds the cell model, and derives its composition, formula, Z,
 * density, attenuation and penetration depths. Read runs a fixed sequence: text transformation,
 * object extraction, variable registration, cell construction, ADP binding, variable evaluation
 * and precalculation. It checks the per-call Pools error list after each step and returns the
 * diagnostics as soon as any appear. Content turns the atoms into per-element quantities, which
 * feed the absorption lookup, the formula, the cell mass and ContentZ. The explicit ReadModel
 * shares the same private Read and hands out the Cell only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using BaseLibrary.Collections;
using Pelrenia.Objects;
using Pelrenia.Objects.AllCarriers;
using Pelrenia.Objects.Atoms;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Results;
using Pelrenia.Math;
using Pelrenia.Diffractometer;
using CrystallographicMath = Pelrenia.Math.CrystallographyMethods;

namespace Pelrenia.CIF
{
    /// <summary>
    /// Reads a Pelrenia Cell block from text, processes it, and builds the units a caller needs.
    /// It keeps no state between calls.
    /// </summary>
    public sealed class CellInscriptionReader : ICellInscriptionReader, ICellModelSource
    {
        // The d spacing used when no reflections are wanted.
        private const double NoReflectionD = 1000.0;

        private readonly IPelreniaTextServices pelreniaTextServices;
        private readonly IAtomServices atomServices;

        /// <summary>
        /// Receives the services the Cell needs: its own atom services, whose element data are read from
        /// the Pelrenia folder, and the text services.
        /// </summary>
        public CellInscriptionReader(IAtomServices atomServices = null, IPelreniaTextServices pelreniaTextServices = null, string pelreniaFolder = null)
        {
            // With no atom services supplied, a new instance is created and pointed at the given
            // folder or, failing that, the application base directory; a supplied instance keeps
            // its folder unless a non-blank one is passed.
            if (atomServices == null)
            {
                atomServices = new AtomServices();
                atomServices.SetPelreniaFolder(pelreniaFolder ?? AppContext.BaseDirectory);
            }
            else if (!string.IsNullOrWhiteSpace(pelreniaFolder))
            {
                atomServices.SetPelreniaFolder(pelreniaFolder);
            }
            this.atomServices = atomServices;
            this.pelreniaTextServices = pelreniaTextServices ?? new PelreniaTextServices();
        }

        /// <summary>
        /// Reads a block and returns the cell's results and the quantities derived from them.
        /// </summary>
        public CellInscriptionResult Read(string cellText, CellInscriptionOptions options = null)
        {
            return Read(cellText, options, out _);
        }

        CellModelRead ICellModelSource.ReadModel(string cellText, CellInscriptionOptions options)
        {
            CellInscriptionResult result = Read(cellText, options, out Cell model);
            // Read assigns the model only just before its final successful return, so every early
            // failure already leaves it null.
            return new CellModelRead(result, result.Success ? model : null);
        }

        /// <summary>
        /// Each stage writes its errors into the pool and Errors converts them; the first non-empty
        /// list ends the call, so later stages never run on a block that already failed.
        /// </summary>
        private CellInscriptionResult Read(string cellText, CellInscriptionOptions options, out Cell model)
        {
            model = null;
            // Null options become a default instance so the option reads below need no null
            // checks.
            options = options ?? new CellInscriptionOptions();
            if (string.IsNullOrWhiteSpace(cellText))
            {
                return Fail(0, "The text is empty: write one Cell block.");
            }

            // A fresh pool per call: a reader instance never carries a previous writing's variables.
            Pools pool = new Pools { BondValenceTablePath = options.BondValenceTablePath };
            // The raw text's lines are stored first so TransformVariableImplicit has lines to work
            // with.
            pool.SetLines(Methods.GetLineList(cellText));
            string text = pelreniaTextServices.TransformVariableImplicit(cellText, pool.Lines);
            // The lines stored for error locations are those of the text that is processed.
            pool.SetLines(Methods.GetLineList(text));

            // The text is passed by reference, so whatever GetObjects leaves in it is the text
            // later searched for variables.
            List<ObjectFields> objects = pelreniaTextServices.GetObjects(ref text, pool);
            List<CellDiagnostic> diagnostics = Errors(pool);
            if (diagnostics != null && diagnostics.Count > 0) return new CellInscriptionResult { Diagnostics = diagnostics };

            // Objects without a class are ignored; exactly one classed object must remain, and its
            // class must be Cell in any letter case.
            List<ObjectFields> cells = objects.Where(o => o.ObjectClass != null).ToList();
            if (cells.Count == 0) return Fail(0, "The text has no Cell block.");
            // The diagnostic points at the line where the second object starts.
            if (cells.Count > 1) return Fail(cells[1].Line, $"Write only one Cell block; line {cells[1].Line} starts a second object ({cells[1].ObjectClass}).");
            ObjectFields of = cells[0];
            if (!string.Equals(of.ObjectClass, "Cell", StringComparison.OrdinalIgnoreCase)) return Fail(of.Line, $"The block is {of.ObjectClass}, not Cell.");

            // The block's own variables register before it is constructed.
            CellTextVariables.Register(pelreniaTextServices, text, pool);
            diagnostics = Errors(pool);
            if (diagnostics != null && diagnostics.Count > 0) return new CellInscriptionResult { Diagnostics = diagnostics };

            CarrierExperimental carrier = new CarrierExperimental();
            CarrierToCalcule carrierCalc = carrier.carrierCalc;
            // A missing or non-positive ReflectionDMin gives dMin = NoReflectionD, equal to dMax;
            // e.g. ReflectionDMin 0.8 makes the range 0.8 to 1000.
            carrierCalc.dMin = options.ReflectionDMin is > 0 ? options.ReflectionDMin.Value : NoReflectionD;
            carrier.carrierCalc.dMax = NoReflectionD;
            carrier.IsASF = false;

            Cell cell;
            // Construction and precalculation may throw; the filter catches an exception only when
            // the pool already holds errors and reports those instead, otherwise the exception
            // propagates.
            try
            {
                cell = new Cell(of);
                diagnostics = Errors(pool);
                if (diagnostics != null && diagnostics.Count > 0) return new CellInscriptionResult { Diagnostics = diagnostics };

                // A null atom list is treated as empty so binding still runs and can report into
                // the pool.
                List<AtomBase> atoms = cell.Atoms ?? new List<AtomBase>();
                AtomUBinding.BindUisoDebye(atoms, pool);
                AtomUBinding.BindAdpMarkers(atoms, pool);
                diagnostics = Errors(pool);
                if (diagnostics != null && diagnostics.Count > 0) return new CellInscriptionResult { Diagnostics = diagnostics };

                CellTextVariables.Calculate(pool);
                diagnostics = Errors(pool);
                if (diagnostics != null && diagnostics.Count > 0) return new CellInscriptionResult { Diagnostics = diagnostics };

                // PreCalcule receives the carrier configured above, with its d range set and IsASF
                // off.
                cell.PreCalculateNode();
                cell.PreCalcule(carrier);
            }
            catch (Exception) when ((diagnostics = Errors(pool)) != null && diagnostics.Count > 0)
            {
                return new CellInscriptionResult { Diagnostics = Errors(pool) };
            }
            diagnostics = Errors(pool);
            if (diagnostics != null && diagnostics.Count > 0) return new CellInscriptionResult { Diagnostics = diagnostics };
            // The negated comparison also rejects a NaN volume, not only zero or negative ones.
            if (cell.Lattice == null || !(cell.GetVolume() > 0)) return Fail(of.Line, "The cell has no valid lattice.");

            ResultsCell results = new ResultsCell();
            cell.GetResults(results, carrier, new CarrierPhase(), CoordinationPolyhedraAnalyzer.Default);
            diagnostics = Errors(pool);
            if (diagnostics != null && diagnostics.Count > 0) return new CellInscriptionResult { Diagnostics = diagnostics };

            // The cell content per element, from which the absorption and the attenuation follow.
            double volume = cell.GetVolume();
            List<(AtomicWeightInfo Element, double Quantity)> content = Content(cell);
            // A Lambda of zero makes the energy infinite and a negative one makes it negative;
            // AbsorptionInfos then skips the absorption lookup, and elements without a positive
            // Abs get NaN below.
            double energy = 12398.419840550368 / options.Lambda;
            Dictionary<int, AtomInfo> infos = AbsorptionInfos(content, energy);
            AssignAbsorption(cell, infos);
            // Cell mass is the sum of quantity times atomic weight, e.g. 4 Na and 4 Cl give
            // 4·22.99 + 4·35.45 = 233.76.
            double cellMass = content.Sum(c => c.Quantity * c.Element.Weigth);
            // Each element's mass fraction is its share of cellMass, NaN when that mass is zero;
            // its mass attenuation is NaN when no positive Abs was found for it.
            List<CellElementContent> composition = content
                .Select(c => new CellElementContent(c.Element.Symbol, c.Element.AtomicNumber, c.Quantity, c.Element.Weigth,
                    cellMass > 0 ? c.Quantity * c.Element.Weigth / cellMass : double.NaN,
                    infos.TryGetValue(c.Element.AtomicNumber, out AtomInfo info) && info.Abs > 0 ? info.Abs : double.NaN))
                .ToList();
            int? declaredZ = DeclaredZ(of, cell);
            int? contentZ = ContentZ(content);
            // A written Z wins, then the common divisor of whole-number element counts, then 1, so
            // FormulaMass and Formula still have a divisor when neither is available.
            int z = declaredZ ?? contentZ ?? 1;

            double density = cell.CalculeDensity();
            // Mass attenuation is computed only when every element has a positive absorption
            // value; one missing value makes it and all attenuation quantities derived from it
            // NaN, and Depths then returns an empty list.
            double massAttenuation = composition.Count > 0 && composition.All(c => !double.IsNaN(c.MassAttenuation)) ? cell.CalculeMassAttenuation() : double.NaN;
            // Packing fractions outside (0, 1], e.g. 0 or 1.5, fall back to 1, so powder density
            // then equals the calculated density.
            double packing = options.PowderPackingFraction is > 0 and <= 1 ? options.PowderPackingFraction : 1.0;
            double powderDensity = density * packing;
            double linearAttenuation = massAttenuation * density;
            double powderLinearAttenuation = massAttenuation * powderDensity;

            // The model is published only here, after every check has passed.
            model = cell;
            CellInscriptionResult result = new CellInscriptionResult
            {
                Cell = results,
                Metric = Metric(cell.Lattice),
                SpaceGroupIndex = cell.SpaceGroup.Index,
                Reflections = Reflections(cell),
                Composition = composition,
                Formula = Formula(content, z),
                DeclaredZ = declaredZ,
                ContentZ = contentZ,
                Z = z,
                FormulaMass = cellMass / z,
                CalculatedDensity = density,
                DeclaredDensity = options.DeclaredDensity,
                AtomsPerCubicAngstrom = content.Sum(c => c.Quantity) / volume,
                Lambda = options.Lambda,
                MassAttenuation = massAttenuation,
                LinearAttenuation = linearAttenuation,
                PowderPackingFraction = packing,
                PowderDensity = powderDensity,
                PowderLinearAttenuation = powderLinearAttenuation,
                PowderAttenuationLengthMm = powderLinearAttenuation > 0 ? 10.0 / powderLinearAttenuation : double.NaN,
                Depths = Depths(options.TwoThetas, powderLinearAttenuation / 10.0),
            };
            return result;
        }

        private static CellInscriptionResult Fail(int line, string message)
        {
            return new CellInscriptionResult { Diagnostics = new List<CellDiagnostic> { new CellDiagnostic(line, 0, message) } };
        }

        /// <summary>
        /// Pool errors become diagnostics, with the object text appended in parentheses when
        /// present, e.g. message "Unknown field" with object "Zn1" becomes "Unknown field (Zn1)".
        /// </summary>
        private static List<CellDiagnostic> Errors(Pools pools) => pools.ErrorsRead()
            .Select(e => new CellDiagnostic(e.Line, e.Code,
                string.IsNullOrWhiteSpace(e.MessageObject) ? e.MessageError : e.MessageError + " (" + e.MessageObject + ")"))
            .ToList();

        // The quantity of each element in the cell, ordered by atomic number.
        private static List<(AtomicWeightInfo Element, double Quantity)> Content(Cell cell)
        {
            // Entries are keyed by atomic number so that atoms and site elements sharing an
            // element add into one entry.
            Dictionary<int, (AtomicWeightInfo Element, double Quantity)> byNumber = new Dictionary<int, (AtomicWeightInfo Element, double Quantity)>();
            // A Site counts each of its elements by its fraction of the site.
            foreach ((AtomBase atom, string type, double fraction) in cell.Atoms.SelectMany(a => a.IsSite
                ? a.Elements.Select(e => (a, e.Type, e.Fraction))
                : new[] { (a, a.Type, 1.0) }))
            {
                // Types with no recognised element or a non-positive atomic number are dropped
                // from the content.
                if (string.IsNullOrWhiteSpace(type)) continue;
                AtomicWeightInfo element = CrystalServices.ElementOfAtomType(AtomMethods.GetNeutralElement(type));
                if (element == null || element.AtomicNumber <= 0) continue;
                // For example, multiplicity 4, occupancy 0.5 and site fraction 0.5 give 1 atom of
                // that element.
                double quantity = atom.Multiplicity * atom.Occ * fraction;
                byNumber[element.AtomicNumber] = byNumber.TryGetValue(element.AtomicNumber, out (AtomicWeightInfo Element, double Quantity) previous)
                    ? (element, previous.Quantity + quantity)
                    : (element, quantity);
            }
            return byNumber.Values.OrderBy(c => c.Element.AtomicNumber).ToList();
        }

        /// <summary>
        /// Builds one AtomInfo per element with its weight, and adds absorption at the given energy
        /// only when atom services exist and the energy is finite and positive.
        /// </summary>
        private Dictionary<int, AtomInfo> AbsorptionInfos(List<(AtomicWeightInfo Element, double Quantity)> content, double energy)
        {
            Dictionary<int, AtomInfo> infos = new Dictionary<int, AtomInfo>();
            foreach ((AtomicWeightInfo Element, double Quantity) entry in content)
            {
                AtomicWeightInfo element = entry.Element;
                AtomInfo info = new AtomInfo(element.AtomicNumber, element.Symbol);
                info.SetWeight(element.Weigth);
                if (atomServices != null && double.IsFinite(energy) && energy > 0)
                {
                    atomServices.SetAbsorption(info, energy);
                }
                infos[element.AtomicNumber] = info;
            }
            return infos;
        }

        /// <summary>
        /// Pushes the infos onto the cell's atoms: site elements are matched by their atomic
        /// number, plain atoms by the second item of ScateringFactor; atoms with no match keep what
        /// they had.
        /// </summary>
        private static void AssignAbsorption(Cell cell, Dictionary<int, AtomInfo> infos)
        {
            foreach (AtomBase atom in cell.Atoms ?? new List<AtomBase>())
            {
                if (atom == null) continue;
                if (atom.IsSite)
                {
                    foreach (SiteElement element in atom.Elements)
                    {
                        if (infos.TryGetValue(element.AtomicNumber, out AtomInfo elementInfo)) element.SetASF(elementInfo);
                    }
                    continue;
                }
                if (infos.TryGetValue(atom.ScateringFactor.Item2, out AtomInfo info)) atom.SetASF(info);
            }
        }

        // Z counts as declared only when the block writes a Z field.
        private static int? DeclaredZ(ObjectFields of, Cell cell)
        {
            // The comparison is ordinal, so only a child class spelled exactly "Z" counts.
            bool declared = of.Children != null && of.Children.Any(c => string.Equals(c.ObjectClass, "Z", StringComparison.Ordinal));
            return declared ? cell.Z : null;
        }

        // The greatest common divisor of the element counts, when every count is a whole number.
        private static int? ContentZ(List<(AtomicWeightInfo Element, double Quantity)> content)
        {
            // Gcd(0, n) is n, so starting the divisor at 0 makes the first count the initial
            // divisor.
            int Gcd(int a, int b) => b != 0 ? Gcd(b, a % b) : a;

            if (content.Count == 0) return null;
            int divisor = 0;
            foreach ((AtomicWeightInfo Element, double Quantity) c in content)
            {
                double rounded = System.Math.Round(c.Quantity);
                // Any count more than 1e-6 from a whole number, or rounding below 1, gives no Z;
                // e.g. counts 4 and 8 give Z = 4, counts 4 and 2.5 give null.
                if (System.Math.Abs(c.Quantity - rounded) > 1e-6 || rounded < 1) return null;
                divisor = Gcd(divisor, (int)rounded);
            }
            return divisor > 0 ? divisor : null;
        }

        private static double[,] ToMatrix(Pelrenia.Math.Matrix.iMatrix m)
        {
            double[,] matrix = new double[3, 3];
            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++) matrix[row, column] = m[row, column];
            }
            return matrix;
        }

        private static List<CellReflection> Reflections(Cell cell)
        {
            SortedDictionary<int, ReflectionHKL> reflections = cell.Reflections;
            if (reflections == null || reflections.Count == 0) return new List<CellReflection>();
            // User-created reflections are left out; the rest are sorted by decreasing d, with
            // ties broken by h, then k, then l.
            return reflections
                .Select(r => r.Value)
                .Where(r => !r.IsUserCreated)
                .Select(r => new CellReflection(r.H, r.K, r.L, r.D, r.F2, r.Multiplicity))
                .OrderByDescending(r => r.D).ThenBy(r => r.H).ThenBy(r => r.K).ThenBy(r => r.L)
                .ToList();
        }

        /// <summary>
        /// When carbon is present, C and then H come first, and every other element follows in
        /// ordinal symbol order. Each count is divided by z, a ratio of 1 is omitted and
        /// non-integer ratios keep up to three decimals. For example, C 8, H 16 and O 4 with z = 4
        /// give "C2 H4 O".
        /// </summary>
        internal static string Formula(List<(AtomicWeightInfo Element, double Quantity)> content, int z)
        {
            bool carbon = content.Any(c => c.Element.Symbol == "C");
            IOrderedEnumerable<(AtomicWeightInfo Element, double Quantity)> ordered = content.OrderBy(c =>
                !carbon ? 2 : c.Element.Symbol switch { "C" => 0, "H" => 1, _ => 2 }).ThenBy(c => c.Element.Symbol, StringComparer.Ordinal);
            return string.Join(" ", ordered.Select(c =>
            {
                double ratio = c.Quantity / z;
                string number = System.Math.Abs(ratio - System.Math.Round(ratio)) < 1e-6
                    ? (System.Math.Round(ratio) == 1 ? string.Empty : System.Math.Round(ratio).ToString("0", CultureInfo.InvariantCulture))
                    : ratio.ToString("0.###", CultureInfo.InvariantCulture);
                return c.Element.Symbol + number;
            }));
        }

        /// <summary>
        /// The reciprocal angles are converted from the lattice's reciprocal cosines into degrees.
        /// </summary>
        private static CellMetric Metric(Pelrenia.Objects.Crystallography.LatticeBase lattice) => new CellMetric(ToMatrix(lattice.G), ToMatrix(lattice.GS),
                lattice.AS, lattice.BS, lattice.CS,
                CrystallographicMath.AngleFromCosineDegrees(lattice.CosAlphaS), CrystallographicMath.AngleFromCosineDegrees(lattice.CosBetaS), CrystallographicMath.AngleFromCosineDegrees(lattice.CosGammaS),
                lattice.Volume, lattice.VolumeS);

        // The penetration at the half, 90 and 99 per cent contribution planes.
        // The path factor is the penetration's, evaluated at each 2 theta.
        private static List<CellPenetrationDepth> Depths(IReadOnlyList<double> twoThetas, double muPerMm)
        {
            List<CellPenetrationDepth> depths = new List<CellPenetrationDepth>();
            // A non-positive or NaN coefficient yields an empty list, and 2θ values outside the
            // open interval (0, 180) are skipped.
            if (!(muPerMm > 0)) return depths;
            foreach (double twoTheta in twoThetas)
            {
                if (!(twoTheta > 0 && twoTheta < 180)) continue;
                // The angle passed first is half of 2θ, paired with 2θ itself.
                double factor = PenetrationMath.PathFactor(twoTheta / 2.0, twoTheta);
                depths.Add(new CellPenetrationDepth(twoTheta,
                    PenetrationMath.DepthForFractionMm(0.5, muPerMm, factor),
                    PenetrationMath.DepthForFractionMm(0.9, muPerMm, factor),
                    PenetrationMath.DepthForFractionMm(0.99, muPerMm, factor)));
            }
            return depths;
        }
    }
}
