using System;
using System.Collections.Generic;
using System.Linq;
using Pelrenia;
using Pelrenia.Crystallography;
using Pelrenia.Math;
using Pelrenia.Objects.Atoms;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Results;
using Pelrenia.Results.Microstructure;

namespace Pelrenia.CIF
{
	/// <summary>
	/// Carries the reflection explorer out: from a cell text, an index and a
	/// wavelength it reads the cell, computes the structure factor by the
	/// kinematic sum over the atoms' positions, classifies the reflection,
	/// and finds where each scatterer stands between the planes.
	///
	/// <para>Every number begins at the text. The cell is read through
	/// <see cref="CellInscriptionReader"/>, the reflections through
	/// <see cref="SpaceGroupExplorer"/>.</para>
	///
	/// <para>All of this is read-only. It never changes the cell.</para>
	/// </summary>
	public sealed class ReflectionExplainer : IReflectionExplainer
	{
		// The relative slack on d when the reflection is looked up in the
		// listing of the cell's reflections.
		private const double ListMargin = 1.0e-5;

		// The fraction of the summed term amplitudes below which a component
		// of the structure factor is taken as round-off.
		private const double PhaseNoise = 1.0e-12;

		private readonly Lazy<ICellModelSource> reader;
		private readonly Lazy<ISpaceGroupExplorer> explorer;

		// =========================================================================
		internal ReflectionExplainer(ICellModelSource reader, ISpaceGroupExplorer explorer = null)
		{
			this.reader = reader == null
				? new Lazy<ICellModelSource>(() => new CellInscriptionReader(null, null, null))
				: new Lazy<ICellModelSource>(reader);
			this.explorer = explorer == null
				? new Lazy<ISpaceGroupExplorer>(() => new SpaceGroupExplorer(new CellInscriptionReader()))
				: new Lazy<ISpaceGroupExplorer>(explorer);
		}

		public ReflectionExplainer() : this((ICellModelSource)null, null)
		{
		}

		/// <summary>
		/// A results cell. The cell it came from is not needed: the results
		/// carry a space group and a lattice, and those are what the explorer
		/// works from.
		/// </summary>
		public ReflectionExplanation ExplainResults(ResultsCell cell, int h, int k, int l, double lambda,
		                                            int blockA = 1, int blockB = 1, int blockC = 1)
		{
			string text = ResultsCellInscription.WriteResults(cell, "reflection explorer");

			return text == null
				? Fail(h, k, l, lambda, "The phase has no space group or lattice in the results.")
				: Explain(text, h, k, l, lambda, blockA, blockB, blockC);
		}

		// =========================================================================
		public ReflectionExplanation Explain(string cellText, int h, int k, int l, double lambda,
		                                     int blockA = 1, int blockB = 1, int blockC = 1)
		{
			// (000) has no lattice planes and infinite d, so it is refused before the cell is
			// read.
			if (h == 0 && k == 0 && l == 0)
				return Fail(h, k, l, lambda, "(000) is not a reflection.");

			// Block sizes below one are raised to one, so at least one cell is always spanned.
			int[] block = { System.Math.Max(1, blockA), System.Math.Max(1, blockB), System.Math.Max(1, blockC) };

			CellModelRead read = reader.Value.ReadModel(cellText, null);
			CellInscriptionResult result = read.Result;

			if (!result.Success || read.Cell?.Atoms is not { } atoms
				|| result.Cell == null || result.Metric == null || result.SpaceGroupIndex < 0)
			{
				return Fail(h, k, l, lambda, result.Diagnostics.Count > 0
					? result.Diagnostics
					: new[] { new CellDiagnostic(0, 0, "The cell could not be read.") });
			}

			// Computed from the read cell and its atoms, with the result lines
			// giving the labels and element symbols.
			Computed computed = Compute(read.Cell, atoms, result, h, k, l);

			// The orbit of the reflection under the space group's operations.
			List<(int, int, int)> orbit = SpaceGroupExplorer.Orbit(
				SpaceGroupOperations.FromSpaceGroup(Symbols.SpaceGroups[computed.SpaceGroupIndex]), h, k, l);

			(ReflectionStatus status, string reason) =
				Classify(cellText, computed, orbit, h, k, l, lambda);

			double twoTheta = DiffractionMethods.Calcule2ThetaBragg(computed.D, lambda);
			double f2 = BaseLibrary.Math.MathMethods.IntPow(computed.A, 2)
			            + BaseLibrary.Math.MathMethods.IntPow(computed.B, 2);

			// The scale of the sum: the total of the term amplitudes, of which
			// a small fraction is taken as round-off.

			double amplitude = computed.Terms.Sum(t => System.Math.Sqrt(t.Re * t.Re + t.Im * t.Im));
			// Scaling by the summed term amplitudes makes the threshold independent of the number
			// of atoms and their scattering power; a fixed absolute cutoff would not be.
			double noise = PhaseNoise * amplitude;

			// A component no larger than round-off is taken as zero, so that it
			// does not decide the phase.

			bool aVanishes = System.Math.Abs(computed.A) <= noise;
			bool bVanishes = System.Math.Abs(computed.B) <= noise;

			// With both components at round-off the phase is undefined and left as NaN, as for a
			// systematically absent reflection, rather than the angle atan2 would give from noise.
			double phase = aVanishes && bVanishes
				? double.NaN
				: System.Math.Atan2(bVanishes ? 0.0 : computed.B, aVanishes ? 0.0 : computed.A) * 180.0 / System.Math.PI;

			// Atan2 returns -180 for a negative real part with a zero imaginary part; folding it
			// to +180 keeps the phase in (-180, 180], so a centrosymmetric reflection reads as 0
			// or 180.
			if (phase <= -180.0)
				phase += 360.0;

			List<PositionContribution> contributions = computed.Terms
				.Select(t => new PositionContribution(t.Line, t.Label, t.Element, t.X, t.Y, t.Z, t.Re, t.Im,
					PlaneFraction(h, k, l, t.X, t.Y, t.Z)))
				.ToList();

			// One plane set per member of the orbit, a Friedel pair counted once.
			List<PlaneSet> planes = Members(orbit, h, k, l)
				.Select(m => Planes(m, block, computed.Terms))
				.ToList();

			return new ReflectionExplanation(
				Array.Empty<CellDiagnostic>(), h, k, l, computed.D, twoTheta, lambda, orbit.Count, f2,
				System.Math.Sqrt(f2), phase, status, reason, planes, contributions);
		}

		// =========================================================================

		/// <summary>A results cell. The space group and the lattice carry the geometry.</summary>
		public ReciprocalSpaceView ReciprocalSpace(ResultsCell cell, int h, int k, int l,
			double lambda, double dStarMax)
		{
			string text = ResultsCellInscription.WriteResults(cell, "reflection explorer");

			return text == null
				? FailReciprocal(lambda, "The phase has no space group or lattice in the results.")
				: ReciprocalSpace(text, h, k, l, lambda, dStarMax);
		}

		public ReciprocalSpaceView ReciprocalSpace(string cellText, int h, int k, int l,
			double lambda, double dStarMax)
		{
			if (h == 0 && k == 0 && l == 0)
				return FailReciprocal(lambda, "(000) is not a reflection.");

			// The negated comparisons also turn away NaN, which a plain "<= 0" test would let
			// through.
			if (!(dStarMax > 0) || !(lambda > 0))
				return FailReciprocal(lambda, "Give a positive wavelength and a positive reciprocal radius.");

			CellInscriptionResult result = reader.Value.ReadModel(cellText, null).Result;

			if (!result.Success || result.Cell is not { } cell || result.SpaceGroupIndex < 0)
			{
				return FailReciprocal(lambda, result.Diagnostics.Count > 0
					? result.Diagnostics : new[] { new CellDiagnostic(0, 0, "The cell could not be read.") });
			}

			// The cell parameters as read from the text.
			double[] parameters =
			{
				cell.A.Value, cell.B.Value, cell.C.Value,
				cell.Alpha.Value, cell.Beta.Value, cell.Gamma.Value
			};

			int spaceGroupIndex = result.SpaceGroupIndex;

			double[,] basis = MicrostructureCrystalFrame.CartesianBasis(parameters,
				Symbols.SpaceGroups[spaceGroupIndex].Lattice.ToString());

			double[,] inverse = LatticeGeometry.Inverse(basis);

			double[] Point(int a, int b, int c) => new[]
			{
				a * inverse[0, 0] + b * inverse[1, 0] + c * inverse[2, 0],
				a * inverse[0, 1] + b * inverse[1, 1] + c * inverse[2, 1],
				a * inverse[0, 2] + b * inverse[1, 2] + c * inverse[2, 2]
			};

			double dStar = LatticeGeometry.Norm(Point(h, k, l));

			// Far enough out to hold the requested radius and the reflection
			// itself.
			double dMax = System.Math.Max(dStarMax, dStar * 1.00001);

			ReflectionTable table = explorer.Value.ListReflections(cellText, new ReflectionRange
			{
				DMin = 1.0 / dMax, Lambda = lambda
			});

			if (!table.Success)
				return FailReciprocal(lambda, table.Diagnostics);

			SpaceGroupOperations operations =
				SpaceGroupOperations.FromSpaceGroup(Symbols.SpaceGroups[table.SpaceGroupIndex]);

			List<ReciprocalPoint> points = new List<ReciprocalPoint>();
			ReciprocalPoint focus = null;

			foreach (ReflectionRow row in table.Rows)
			{
				// Each listed row stands for a whole orbit, so every member is expanded into its
				// own reciprocal point, all with the row's d, F squared and status.
				IEnumerable<(int H, int K, int L)> members =
					SpaceGroupExplorer.Orbit(operations, row.H, row.K, row.L)
						.OrderByDescending(m => m);

				foreach ((int ph, int pk, int pl) in members)
				{
					double[] reciprocal = Point(ph, pk, pl);

					ReciprocalPoint point = new ReciprocalPoint(ph, pk, pl,
						reciprocal[0], reciprocal[1], reciprocal[2],
						1.0 / row.D, row.F2, row.Multiplicity, row.Status);

					points.Add(point);

					// The focus stays null when the supplied indices fall outside the listed range
					// or are not among the expanded members.
					if (ph == h && pk == k && pl == l)
						focus = point;
				}
			}

			return new ReciprocalSpaceView(Array.Empty<CellDiagnostic>(), lambda,
				DiffractionMethods.EwaldRadius(lambda), dMax, focus, points);
		}

		// =========================================================================
		/// <summary>
		/// How far along the normal of a plane an atom stands, as a fraction of
		/// the plane spacing: (<paramref name="h"/>, <paramref name="k"/>,
		/// <paramref name="l"/>) . (<paramref name="x"/>, <paramref name="y"/>,
		/// <paramref name="z"/>), reduced to -0.5..0.5. Zero is a plane of the
		/// set; 0.5 is the plane between two of them.
		/// </summary>
		internal static double PlaneFraction(int h, int k, int l, double x, double y, double z)
		{
			double dot = h * x + k * y + l * z;
			// Rounding away from zero and folding -0.5 to +0.5 keep the result in (-0.5, 0.5]. For
			// example, a dot product of 2.5 rounds to 3 and gives -0.5, which becomes 0.5.
			double fraction = dot - System.Math.Round(dot, MidpointRounding.AwayFromZero);
			return fraction <= -0.5 ? fraction + 1.0 : fraction;
		}

		/// <summary>
		/// The members of the orbit to draw: the supplied reflection first,
		/// then every member of the orbit, in descending order, that is not
		/// already there and whose negative is not already there. Friedel's
		/// law puts a member and its negative at the same structure factor
		/// with their planes indistinct, which is why they are not both
		/// listed; the supplied one is listed as given rather than negated.
		/// </summary>
		private static List<(int H, int K, int L)> Members(List<(int H, int K, int L)> orbit,
			int h, int k, int l)
		{
			List<(int H, int K, int L)> members =
				new List<(int H, int K, int L)> { (h, k, l) };

			// Descending order fixes which of a Friedel pair is kept, so the list is the same on
			// every call.
			foreach ((int hh, int kk, int ll) in orbit.OrderByDescending(m => m))
			{
				// Checking the negative as well as the member lets a Friedel pair yield one plane
				// set; the supplied reflection, listed first, wins over its negative.
				if (!members.Contains((hh, kk, ll))
					&& !members.Contains((-hh, -kk, -ll)))
					members.Add((hh, kk, ll));
			}

			return members;
		}

		/// <summary>
		/// The planes of one member that cross the block of cells, first to
		/// last, with each term's fraction of the plane spacing.
		/// </summary>
		private static PlaneSet Planes((int H, int K, int L) m, int[] block,
			IReadOnlyList<Term> terms)
		{
			double low = double.MaxValue, high = double.MinValue;

			// The plane constants h*x + k*y + l*z at the eight corners of the block bound every
			// value inside it, since the expression is linear. For (1 -1 0) in a 2x1x1 block they
			// run from -1 to 2.
			for (int a = 0; a <= 1; a++)
				for (int b = 0; b <= 1; b++)
					for (int c = 0; c <= 1; c++)
					{
						double constant = m.H * a * block[0] + m.K * b * block[1] + m.L * c * block[2];
						low = System.Math.Min(low, constant);
						high = System.Math.Max(high, constant);
					}

			(int H, int K, int L) = m;
			// Only whole constants are planes of the set, so the range is tightened to the
			// integers within [low, high].
			int first = (int)System.Math.Ceiling(low);
			int last = (int)System.Math.Floor(high);
			List<double> fractions = new List<double>();
			fractions.AddRange(terms.Select(t => PlaneFraction(m.H, m.K, m.L, t.X, t.Y, t.Z)));

			return new PlaneSet(H, K, L, first, last, fractions);
		}

		/// <summary>
		/// The status of the reflection: taken from the listing of the cell's
		/// reflections where a member of its orbit appears there, and
		/// otherwise from the explorer's check of the reflection against the
		/// atoms' positions.
		/// </summary>
		private (ReflectionStatus status, string reason) Classify(string cellText, Computed computed,
			List<(int, int, int)> orbit, int h, int k, int l, double lambda)
		{
			ReflectionTable listed = explorer.Value.ListReflections(cellText, new ReflectionRange
			{
				DMin = computed.D * (1.0 - ListMargin),
				Lambda = lambda > 0 ? lambda : 1.5405929
			});

			HashSet<(int, int, int)> family = new HashSet<(int, int, int)>(orbit);

			// Any member of the orbit shares the status, so whichever equivalent the listing chose
			// stands for the reflection.
			ReflectionRow row = listed.Rows.FirstOrDefault(r => family.Contains((r.H, r.K, r.L)));

			if (row != null)
				return (row.Status, row.Reason);

			// This path is taken when the listing holds no member of the orbit, for example where
			// the listing leaves a reflection out.
			ReflectionCheck check = explorer.Value.Check(computed.SpaceGroupIndex, h, k, l,
				explorer.Value.AssignAtoms(computed.SpaceGroupIndex, computed.Atoms));

			return (check.Status, check.Reason);
		}

		/// <summary>
		/// The structure factor at the reflection, term by term: every
		/// contribution with its result line's label and element symbol, its
		/// position and its cosine and sine parts at the (hkl) combination.
		/// </summary>
		private static Computed Compute(Cell cell, List<AtomBase> atoms, CellInscriptionResult result,
			int h, int k, int l)
		{
			// d, from the reciprocal metric tensor the inscription built.
			double[,] gStar = result.Metric.GStar;
			double[] hkl = { h, k, l };
			double norm = 0;

			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					norm += hkl[i] * gStar[i, j] * hkl[j];

			// The quadratic form h.G*.h equals 1/d squared; it is positive for any non-zero index,
			// which the (000) check above ensures.
			double d = 1.0 / System.Math.Sqrt(norm);

			// One contribution per element and position, as the library sums
			// them.
			Pelrenia.Objects.Crystallography.PositionTerm[] library =
				new Pelrenia.Objects.Crystallography.PositionTerm[CellMethods.CountPositionTerms(atoms)];
			(double aParts, double bParts) = CellMethods.CalculeStructureFactorPositionContributions(
				new[] { h, k, l }, d, atoms, cell.Lattice.AS, cell.Lattice.BS, cell.Lattice.CS, library);
			double itsA = aParts;
			double itsB = bParts;

			// The result lines, for the labels and element symbols.
			List<ResultsAtom> results = result.Cell.Atoms ?? new List<ResultsAtom>();

			// The coordinates of the same terms, in the same order, read off
			// the atoms the library summed.
			List<double[]> coordinates = new List<double[]>();
			// The result line of each term: Cell.GetResults gives a site one line per element, in
			// the same order.
			List<int> rows = new List<int>();
			int row = 0;
			foreach (AtomBase atom in atoms)
			{
				// The library emits one term per element of a site, otherwise one per atom, each
				// over all positions; this loop repeats that order so coordinates[n] lines up with
				// library[n]. Changing either order pairs terms with the wrong positions.
				for (int e = 0; e < (atom.IsSite ? atom.Elements.Count : 1); e++, row++)
					foreach (double[] position in atom.Positions)
					{
						coordinates.Add(new[] { position[0], position[1], position[2] });
						rows.Add(row);
					}
			}

			List<Term> terms = new List<Term>(library.Length);

			for (int n = 0; n < library.Length; n++)
			{
				Pelrenia.Objects.Crystallography.PositionTerm pt = library[n];

				// A term whose line has no result line keeps an empty label and element instead of
				// failing.
				ResultsAtom line = rows[n] < results.Count ? results[rows[n]] : null;
				terms.Add(new Term(pt.Line, line?.DisplayLabel ?? string.Empty, ElementSymbol(line?.Type),
					coordinates[n][0], coordinates[n][1], coordinates[n][2], pt.Re, pt.Im));
			}

			return new Computed(result.SpaceGroupIndex, d, itsA, itsB, terms, results);
		}

		private static string ElementSymbol(string type) =>
			string.IsNullOrEmpty(type)
				? string.Empty
				: char.ToUpperInvariant(type[0]) + type.Substring(1).ToLowerInvariant();

		// =========================================================================
		private static ReflectionExplanation Fail(int h, int k, int l, double lambda, string message) =>
			Fail(h, k, l, lambda, new[] { new CellDiagnostic(0, 0, message) });

		private static ReflectionExplanation Fail(int h, int k, int l, double lambda,
			IReadOnlyList<CellDiagnostic> diagnostics) =>
			new ReflectionExplanation(
				diagnostics, h, k, l, double.NaN, double.NaN, lambda, 0, double.NaN, double.NaN,
				double.NaN, ReflectionStatus.Allowed, string.Empty,
				Array.Empty<PlaneSet>(), Array.Empty<PositionContribution>());

		private static ReciprocalSpaceView FailReciprocal(double lambda, string message) =>
			FailReciprocal(lambda, new[] { new CellDiagnostic(0, 0, message) });

		private static ReciprocalSpaceView FailReciprocal(double lambda, IReadOnlyList<CellDiagnostic> diagnostics) =>
			new ReciprocalSpaceView(diagnostics, lambda, double.NaN, double.NaN, null,
				Array.Empty<ReciprocalPoint>());

		// =========================================================================
		private sealed record Term(int Line, string Label, string Element,
			double X, double Y, double Z, double Re, double Im);

		private sealed record Computed(int SpaceGroupIndex, double D, double A, double B,
			IReadOnlyList<Term> Terms, IReadOnlyList<ResultsAtom> Atoms);
	}
}
