/*
 * Runs plausibility checks over the results of a finished refinement. Each problem becomes a
 * PlausibilityFinding with a severity, a code, a message, advice, a limit, the observed value and
 * a subject label. Check walks each experimental and then each phase within it, handing the same
 * list to every check, so findings pile up in call order. The correlation, starting-point and
 * restraint checks, which cover the whole run, come last. One measurement temperature is chosen
 * per experimental and feeds both the Uiso bands and the thermal analysis, and the declared phases
 * are indexed once by label for the density check.
 */
using System.Linq;

namespace Pelrenia.Analysis
{
	public sealed partial class PlausibilityChecker : IPlausibilityChecker
	{
		/// <summary>
		/// Uiso bands in square angstrom, chosen by the sign of the oxidation state. UisoRange uses
		/// them as the room-temperature limits before any temperature scaling.
		/// </summary>
		public const double CationUisoMin = 0.002;
		public const double CationUisoMax = 0.03;
		public const double AnionUisoMin = 0.003;
		public const double AnionUisoMax = 0.04;
		public const double NeutralUisoMin = 0.002;
		public const double NeutralUisoMax = 0.04;
		/// <summary>
		/// Largest allowed absolute difference between a shared position's total occupancy and 1:
		/// with 0.02, a sum of 0.97 warns and 0.99 passes.
		/// </summary>
		public const double MixedSiteTolerance = 0.02;
		/// <summary>
		/// A contact warns when its distance is below this fraction of the summed covalent radii:
		/// radii summing to 2.0 A give a 1.5 A threshold.
		/// </summary>
		public const double ShortContactFraction = 0.75;
		/// <summary>
		/// Largest |Deviation| a site may have before it is reported; the same value is the limit
		/// carried by the neighbour-without-Nox findings.
		/// </summary>
		public const double BondValenceDeviation = 0.2; // v.u.
		public const double GlobalInstabilityLimit = 0.2;
		/// <summary>
		/// Threshold handed to PairsAtOrAbove. It is independent of the engine's
		/// HighCorrelationLimit, which the advice only quotes.
		/// </summary>
		public const double CorrelationLimit = 0.95;
		public const double DensityFormulaTolerance = 0.1;
		public const double DensityRatioIntegerTolerance = 0.03;
		/// <summary>
		/// Debye bounds and reference temperature handed to ScaleRange when UisoRange scales the
		/// bands to a measurement temperature.
		/// </summary>
		public const double UisoBandDebyeMin = 150.0; // K
		public const double UisoBandDebyeMax = 600.0; // K
		public const double RoomTemperature = 295.0; // K
		/// <summary>
		/// Relative tolerance: the net formal charge may reach this fraction of the positive
		/// charge, so 12 of positive charge allows a net of up to 0.06.
		/// </summary>
		public const double ChargeNeutralityTolerance = 0.005;

		/// <summary>
		/// Reruns the thermal analysis when CheckThermal needs it at another temperature. It is the
		/// only instance state, which makes CheckThermal the one non-static check.
		/// </summary>
		private readonly Pelrenia.Results.IThermalBondAnalyzer thermalAnalyzer;

		// Apparent Debye temperature lower than any common solid: disorder, a wrong occupancy or
		// surface roughness held in the U.
		public const double ApparentDebyeLowLimit = 100.0; // K

		/// <summary>
		/// Without an analyzer argument the default ThermalBondAnalyzer is created, so the field is
		/// never null after construction.
		/// </summary>
		public PlausibilityChecker(Pelrenia.Results.IThermalBondAnalyzer? thermalAnalyzer = null) => this.thermalAnalyzer = thermalAnalyzer ?? new Pelrenia.Results.ThermalBondAnalyzer();

		public System.Collections.Generic.IReadOnlyList<PlausibilityFinding> Check(PlausibilityInput input)
		{
			// Only the input and its Results are required. Experimentals, Declared, StartingPoint
			// and Correlation may be null and are then treated as empty or skipped.
			System.ArgumentNullException.ThrowIfNull(input);
			System.ArgumentNullException.ThrowIfNull(input.Results);

			System.Collections.Generic.List<PlausibilityFinding> findings = [];

			// Divergence is reported first, but the other checks still run on the restored
			// starting values, as the advice tells the reader.
			if (input.Diverged)
				findings.Add(new PlausibilityFinding(
					"error",
					"diverged",
					"The refinement diverged: the variables were restored to their starting values.",
					"Fix the model or free fewer parameters, then run again. The numbers below are from the starting point, not from a fit.",
					null,
					null,
					null));

			// Only a χ² strictly between 0 and 1 warns. NaN, zero and anything at or above 1 are
			// left alone, so 0.8 warns while 1.0 does not.
			if (!double.IsNaN(input.Chi2) && input.Chi2 < 1.0 && input.Chi2 > 0.0)
				findings.Add(new PlausibilityFinding(
					"warning",
					"chi2_below_one",
					Invariant($"χ² is {input.Chi2:0.###}, below 1."),
					"A fit better than the counting statistics usually means the errors are overestimated or the model has too many free parameters.",
					1.0,
					input.Chi2,
					null));

			// Built once for the whole run, since every phase of every experimental looks up its
			// declaration here.
			System.Collections.Generic.Dictionary<string, DeclaredPhase> declaredByLabel =
				DeclaredByLabel(input.Declared);

			foreach (Pelrenia.Results.ResultsExperimental experimental in input.Results.Experimentals ?? [])
			{
				CheckNonCrystalline(experimental, findings);
				System.Collections.Generic.IReadOnlyDictionary<string, double>? byExperimental = input.TemperatureByExperimental;
				// The temperature comes first from the input's per-experimental map, keyed by
				// label, with an unlabelled experimental looked up as the empty string. Failing
				// that, it comes from the experimental itself. Each candidate must be finite and
				// above zero, so a 0 K or NaN entry falls through to the next source, and null
				// means no temperature.
				double? measurementK = byExperimental is not null && byExperimental.TryGetValue(experimental.Label ?? string.Empty, out double t) && double.IsFinite(t) && t > 0.0
					? t
					: experimental.MeasurementTemperatureK is double d && double.IsFinite(d) && d > 0.0
						? d
						: null;

				foreach (Pelrenia.Results.ResultsPhase phase in experimental.Phases ?? [])
				{
					// Null phases are skipped. Each remaining phase goes through the per-phase
					// checks in a fixed order, all appending to the same list; the charge check
					// runs only when the input asks for it.
					if (phase is null) continue;
					CheckPhase(phase, findings);
					CheckAtoms(phase, measurementK, findings);
					CheckGeometry(phase, findings);
					CheckDensity(phase, declaredByLabel, findings);
					CheckThermal(phase, measurementK, findings);
					if (input.ChargeNeutrality)
						CheckChargeNeutrality(phase, findings);
				}

				// The uniform-shift check looks across all phases of the experimental at once. It
				// therefore runs after the phase loop, and only when a temperature was found.
				if (measurementK is double temperatureK)
					CheckUniformUShift(experimental, temperatureK, findings);
			}

			// These checks cover the whole refinement rather than one phase, so they run once,
			// after every experimental.
			CheckCorrelation(input.Results.Correlation, findings);
			CheckStartingPoint(input.StartingPoint, findings);
			CheckRestraints(input.Results, findings);

			return findings;
		}

		/// <summary>
		/// Also multiplies the combined esd to give the limit reported for start-dependent
		/// parameters.
		/// </summary>
		public const double RestraintResidualLimit = 3.0; // sigmas

		private static void CheckRestraints(Pelrenia.Results.ResultsMain results, System.Collections.Generic.List<PlausibilityFinding> findings)
		{
			foreach (Pelrenia.Results.ResultsRestraint restraint in results.Restraints)
			{
				// NaN and infinite residuals are skipped, and a residual of exactly 3 passes. A
				// residual of -4.2 is reported with limit 3 and value -4.2.
				if (!double.IsFinite(restraint.Residual) || System.Math.Abs(restraint.Residual) <= RestraintResidualLimit)
					continue;

				findings.Add(new PlausibilityFinding(
					"warning",
					"restraint_violated",
					$"The restraint \"{restraint.Label}\" (line {restraint.Line}) ended {restraint.Residual:+0.#;-0.#} sigma from its target: value {restraint.Value:0.####}, target {restraint.Target:0.####}, sigma {restraint.Sigma:0.####}.",
					"The pattern and the restraint disagree. Check the target and the sigma, or whether the structural model is right, before trusting either.",
					RestraintResidualLimit,
					restraint.Residual,
					restraint.Label));
			}
		}

		private static void CheckStartingPoint(StartingPointProbe? probe, System.Collections.Generic.List<PlausibilityFinding> findings)
		{
			// A missing probe yields no findings.
			if (probe is null) return;

			// Every spread in the probe is reported; no threshold is applied here. The limit
			// carried is three combined esds and the value is the range, so Min 1.20 and Max 1.26
			// give 0.06.
			foreach (ParameterSpread spread in probe.Spreads)
			{
				string label = spread.Label;
				findings.Add(new PlausibilityFinding(
					"warning",
					"start_dependent",
					Invariant($"The value of {label} depends on the starting point: restarts with χ² within {probe.Chi2Tolerance:0.####%} of the best ended between {spread.Min:G5} and {spread.Max:G5}."),
					"The data do not pin this value down: report the spread, not the esd of one refinement, or constrain the parameter from an independent source.",
					RestraintResidualLimit * spread.CombinedEsd,
					spread.Max - spread.Min,
					label));
			}
		}

		private static void CheckNonCrystalline(Pelrenia.Results.ResultsExperimental experimental, System.Collections.Generic.List<PlausibilityFinding> findings)
		{
			double? nonCrystalline = Value(experimental.NonCrystallineAmount);
			// Only a known, negative amount goes on. A missing, NaN or non-negative amount returns
			// without a finding.
			if (nonCrystalline is not { } amount || amount >= 0.0)
				return;

			string experimentalLabel = experimental.Label ?? string.Empty;
			findings.Add(new PlausibilityFinding(
				"warning",
				"negative_non_crystalline",
				$"Experimental \"{experimentalLabel}\": the non-crystalline amount is negative ({amount.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)}%).",
				"The non-crystalline amount is negative: the Rietveld fit gives less of the internal standard than the written amount. Check the written weight percent and crystallinity of the standard, microabsorption between the standard and the sample, and the structure model of the standard. The value is published as calculated, not truncated.",
				0.0,
				amount,
				experimentalLabel));
		}

		private static void CheckPhase(Pelrenia.Results.ResultsPhase phase, System.Collections.Generic.List<PlausibilityFinding> findings)
		{
			string label = phase.Label ?? string.Empty;

			// The percentage and scale checks are independent: a negative scale whose esd exceeds
			// its size yields both negative_scale and scale_not_determined.
			if (Value(phase.Percentage) is double percentage && percentage < 0.0)
				findings.Add(new PlausibilityFinding(
					"error",
					"negative_mass_fraction",
					$"Phase \"{label}\" has a negative mass fraction ({percentage:0.##}).",
					"A negative amount is impossible: check the scale factor and whether this phase belongs in the model.",
					0.0,
					percentage,
					label));

			if (Value(phase.Scale) is double scale && scale < 0.0)
				findings.Add(new PlausibilityFinding(
					"error",
					"negative_scale",
					$"Phase \"{label}\" has a negative scale factor.",
					"Fix the starting value and refine again: a negative scale subtracts the phase from the pattern.",
					0.0,
					scale,
					label));

			// A zero scale is excluded because any positive esd would exceed it. Example: scale
			// 0.002 with esd 0.005 warns, with limit 0.002 and value 0.005.
			if (Value(phase.Scale) is double fittedScale && Esd(phase.Scale) is double scaleEsd && scaleEsd > System.Math.Abs(fittedScale) && fittedScale != 0.0)
				findings.Add(new PlausibilityFinding(
					"warning",
					"scale_not_determined",
					$"The scale of \"{label}\" has an uncertainty larger than the value itself.",
					"The data do not determine this parameter. Fix it, or add data, before reporting the amount.",
					System.Math.Abs(fittedScale),
					scaleEsd,
					label));

			// Without a cell there is nothing more to check for this phase.
			if (phase.Cell is not { } cell)
				return;

			// Lengths and angles go through the same test. Each one that has a value and is zero
			// or below produces its own error, named by the parameter.
			foreach ((string name, BaseLibrary.Numbers.NumberESD value) in new[]
			{
				("a", cell.A), ("b", cell.B), ("c", cell.C),
				("alpha", cell.Alpha), ("beta", cell.Beta), ("gamma", cell.Gamma),
			})
			{
				if (Value(value) is double number && number <= 0.0)
					findings.Add(new PlausibilityFinding(
						"error",
						"non_positive_cell",
						$"Phase \"{label}\" has cell parameter {name} at {number:0.####}, which cannot be zero or negative.",
						"Check the starting cell and the space group.",
						0.0,
						number,
						label));
			}

			// The volume is tested on its own, so a cell with a bad parameter can produce both
			// kinds of finding.
			if (Value(cell.Volume) is double volume && volume <= 0.0)
				findings.Add(new PlausibilityFinding(
					"error",
					"non_positive_volume",
					$"Phase \"{label}\" has a cell volume of {volume:0.##}.",
					"The cell parameters are inconsistent with the space group.",
					0.0,
					volume,
					label));
		}

		// Uiso in square angstrom, by the sign of the oxidation state; scaled to the temperature when one is given.
		public static (double Min, double Max) UisoRange(int nox, double? temperatureK = null)
		{
			double min;
			double max;
			// Only the sign of the oxidation state matters: Nox 3 and Nox 1 get the same cation
			// band. A type that Nox cannot read gives 0 and falls in the neutral band.
			if (nox > 0)
			{
				min = CationUisoMin;
				max = CationUisoMax;
			}
			else if (nox < 0)
			{
				min = AnionUisoMin;
				max = AnionUisoMax;
			}
			else
			{
				min = NeutralUisoMin;
				max = NeutralUisoMax;
			}

			// Without a temperature the room-temperature band is returned unchanged. With one,
			// ScaleRange derives the new limits from that band, the Debye bounds and the reference
			// temperature.
			if (temperatureK is not { } temperature)
				return (min, max);

			return Pelrenia.Math.DebyeMethods.ScaleRange(min, max, temperature, UisoBandDebyeMin, UisoBandDebyeMax, RoomTemperature);
		}

		private static void CheckAtoms(Pelrenia.Results.ResultsPhase phase, double? temperatureK, System.Collections.Generic.List<PlausibilityFinding> findings)
		{
			System.Collections.Generic.List<Pelrenia.Results.ResultsAtom>? atoms = phase.Cell?.Atoms;
			// A phase without a cell or an atom list produces no atom findings and also skips the
			// mixed-site check.
			if (atoms is null) return;

			string phaseLabel = phase.Label ?? string.Empty;

			foreach (Pelrenia.Results.ResultsAtom atom in atoms)
			{
				// The subject is phase/atom, using the atom's label, or its type when the label is
				// blank.
				string name = Invariant($"{phaseLabel}/{AtomLabel(atom)}");

				// An atom without a Uiso value skips the displacement checks but still has its
				// occupancy tested.
				if (Value(atom.Uiso) is double u)
				{
					if (u < 0.0)
					{
						findings.Add(new PlausibilityFinding(
							"error",
							"uiso_negative",
							Invariant($"Atom {name} has a negative Uiso ({u:0.#####} A²)."),
							"A negative displacement has no physical meaning. Usual causes: absorption not corrected, wrong scattering factor, occupancy too high, or background compensating at high angle.",
							0.0,
							u,
							name));
					}
					else
					{
						// Nox is read from the type string, so the band follows the charge written
						// in the type, not any site valence entry.
						int nox = Nox(atom.Type);
						(double min, double max) = UisoRange(nox, temperatureK);

						// A model with declared static U cannot be checked on its total: the thermal part is what has
						// to sit in the crystallographic band. Without the declaration the total is the only quantity
						// available, and says so in the message.
						double statics = (Value(atom.UStatic) ?? 0.0) + (Value(atom.UStaticCorrelated) ?? 0.0);
						// A static sum of zero, or one that is not finite, leaves the total in
						// use. Example: Uiso 0.045 with a declared static part of 0.02 gives a
						// thermal part of 0.025. That lies inside the room-temperature cation band
						// of 0.002 to 0.03, so there is no warning. The same Uiso without statics
						// exceeds 0.03 and warns.
						bool decomposed = statics != 0.0 && double.IsFinite(statics);
						double thermal = decomposed ? u - statics : u;
						if (thermal < min || thermal > max)
						{
							string temperature = temperatureK is double value ? Invariant($"range at {value:0.#} K") : "room-temperature range";
							string quantity = decomposed
								? Invariant($"a thermal part of Uiso of {thermal:0.#####} A² (Uiso {u:0.#####} minus the declared static parts)")
								: Invariant($"Uiso {u:0.#####} A²");
							// From here u holds the quantity actually tested. The advice choice,
							// the limit and the reported value therefore all refer to the thermal
							// part when the U is decomposed.
							u = thermal;
							findings.Add(new PlausibilityFinding(
								"warning",
								"uiso_out_of_range",
								Invariant($"Atom {name} has {quantity}, outside the typical {temperature} {min:0.###} to {max:0.###} A² for {(nox > 0 ? "cations" : nox < 0 ? "anions" : "atoms")}."),
								u > max
									? "Very high Uiso points to positional disorder, an occupancy too low, or a wrong site. Atoms in channels and large loosely bound cations can exceed the range without error."
									: "Very low Uiso points to an occupancy too high, a heavier atom than modeled, or absorption not corrected.",
								u > max ? max : min,
								u,
								name));
						}
					}
				}

				// Tested for every atom with an occupancy, whatever its Uiso; exactly 0 or 1
				// passes.
				if (Value(atom.Occupation) is double occupancy && (occupancy < 0.0 || occupancy > 1.0))
					findings.Add(new PlausibilityFinding(
						"error",
						"occupancy_out_of_range",
						Invariant($"Atom {name} has occupancy {occupancy:0.####}, outside [0, 1]."),
						occupancy > 1.0
							? "Above 1 suggests a heavier atom than modeled, a Uiso too high, or a wrong scale."
							: "A negative occupancy is impossible: fix it or constrain it.",
						occupancy > 1.0 ? 1.0 : 0.0,
						occupancy,
						name));
			}

			// Runs after the per-atom loop, so the group findings of a phase follow its atom
			// findings.
			MixedSitesSum(phase, findings);
		}

		// Groups the atoms by position; the occupancies of a shared position should add up to 1.
		private static void MixedSitesSum(Pelrenia.Results.ResultsPhase phase, System.Collections.Generic.List<PlausibilityFinding> findings)
		{
			System.Collections.Generic.List<Pelrenia.Results.ResultsAtom>? atoms = phase.Cell?.Atoms;
			// Fewer than two atoms cannot share a position.
			if (atoms is null || atoms.Count < 2) return;

			string phaseLabel = phase.Label ?? string.Empty;
			// Marks atoms already placed in an earlier group, so they do not start a group of
			// their own.
			bool[] taken = new bool[atoms.Count];

			for (int i = 0; i < atoms.Count; i++)
			{
				if (taken[i]) continue;

				System.Collections.Generic.List<Pelrenia.Results.ResultsAtom> cluster = new() { atoms[i] };
				// Membership is tested against atoms[i] only. A group holds atoms within tolerance
				// of its first atom, not a chain of neighbours.
				for (int j = i + 1; j < atoms.Count; j++)
				{
					if (!SamePosition(atoms[i], atoms[j]))
						continue;

					cluster.Add(atoms[j]);
					taken[j] = true;
				}

				if (cluster.Count < 2)
					continue;

				// A group with an atom of unknown occupancy is skipped rather than let the sum misreport.
				if (cluster.Any(a => Value(a.Occupation) is null))
					continue;

				// Example: three atoms on one position with occupancies 0.5, 0.3 and 0.1 sum to
				// 0.9. That is off by 0.1, above the 0.02 tolerance, so the site phase/A+B+C is
				// reported with value 0.9.
				double sum = cluster.Sum(a => Value(a.Occupation)!.Value);
				if (System.Math.Abs(sum - 1.0) <= MixedSiteTolerance)
					continue;

				string site = Invariant($"{phaseLabel}/{string.Join("+", cluster.Select(AtomLabel))}");
				findings.Add(new PlausibilityFinding(
					"warning",
					"mixed_site_sum",
					Invariant($"The mixed site {site} has total occupancy {sum:0.###}, not 1."),
					"Unless the site has real vacancies, constrain the occupancies to add up to 1.",
					MixedSiteTolerance,
					sum,
					site));
			}
		}

		// Formal charges over the cell; atoms that enter neutral are left out of the sum and named in the advice.
		private static void CheckChargeNeutrality(Pelrenia.Results.ResultsPhase phase, System.Collections.Generic.List<PlausibilityFinding> findings)
		{
			Pelrenia.Results.ResultsCell? cell = phase.Cell;
			System.Collections.Generic.List<Pelrenia.Results.ResultsAtom>? atoms = cell?.Atoms;
			if (atoms is null || atoms.Count == 0)
				return;

			string phaseLabel = phase.Label ?? string.Empty;
			System.Collections.Generic.List<(double nox, double multiplicity, double occupancy)> terms = new(atoms.Count);
			System.Collections.Generic.List<string> neutral = [];

			foreach (Pelrenia.Results.ResultsAtom atom in atoms)
			{
				// The cell is not null here, because the atom list was taken from it.
				double nox = ChargeOf(atom, cell!);
				// A zero charge keeps the atom out of the sum. Its name is collected once for the
				// advice, with the type added for site elements.
				if (nox == 0.0)
				{
					string name = atom.IsSiteElement ? AtomLabel(atom) + " (" + atom.Type + ")" : AtomLabel(atom);
					if (!neutral.Contains(name))
						neutral.Add(name);
					continue;
				}

				// An atom with no occupancy value counts as fully occupied.
				terms.Add((nox, atom.Multiplicity, Value(atom.Occupation) ?? 1.0));
			}

			// If every atom entered neutral there is nothing to sum, so no finding.
			if (terms.Count == 0)
				return;

			double sum = Pelrenia.Math.CrystallographyMethods.FormalChargeSum(terms);
			// The reference is the sum over the terms whose charge times occupancy is positive.
			double positive = Pelrenia.Math.CrystallographyMethods.FormalChargeSum(terms.Where(static s => s.nox * s.occupancy > 0.0));
			// With a positive charge of 12, the net sum may reach ±0.06. A reference of zero or
			// below, as when only anions carry charge, always produces the finding.
			if (positive > 0.0 && System.Math.Abs(sum) <= ChargeNeutralityTolerance * positive)
				return;

			string message = "A cell that is not neutral usually has a wrong occupancy, a wrong oxidation state (Nox) or a site left out: check them, or tie the occupancies to the charge with a constraint.";
			if (neutral.Count > 0)
				message += Invariant($" {string.Join(", ", neutral)} entered neutral and are left out of the sum: check their Nox.");

			findings.Add(new PlausibilityFinding(
				"warning",
				"charge_not_neutral",
				Invariant($"Phase \"{phaseLabel}\" is not electrically neutral: the formal charges (Nox × occupancy × multiplicity) add up to {sum:+0.###;-0.###} per cell, against {positive:0.###} of positive charge."),
				message,
				ChargeNeutralityTolerance * positive,
				sum,
				phaseLabel));
		}

		// A site element takes its charge from its type; any other atom from its own site valence entry, else from its type.
		private static double ChargeOf(Pelrenia.Results.ResultsAtom atom, Pelrenia.Results.ResultsCell cell)
		{
			if (atom.IsSiteElement)
				return Nox(atom.Type);

			// The atom is matched by its label, or by its type when the label is blank, against
			// single-label site entries that are not mixed. A mixed site, or a zero or non-finite
			// Nox there, falls back to the type.
			string label = !string.IsNullOrWhiteSpace(atom.Label) ? atom.Label! : atom.Type ?? string.Empty;
			foreach (Pelrenia.Results.ResultsSiteValence site in cell.SiteValences ?? [])
				if (!site.IsMixedSite && site.Labels.Count == 1 && site.Labels[0] == label && double.IsFinite(site.Nox) && site.Nox != 0.0)
					return site.Nox;

			return Nox(atom.Type);
		}

		private static void CheckGeometry(Pelrenia.Results.ResultsPhase phase, System.Collections.Generic.List<PlausibilityFinding> findings)
		{
			Pelrenia.Results.ResultsCell? cell = phase.Cell;
			if (cell is null) return;

			string phaseLabel = phase.Label ?? string.Empty;
			System.Collections.Generic.HashSet<string> seenContacts = new(System.StringComparer.Ordinal);
			foreach (Pelrenia.Results.ResultsBondDistance bond in cell.BondDistances ?? [])
			{
				// An unknown element has radius 0. When both are unknown the expected sum is 0 and
				// the contact is skipped.
				double expected = CovalentRadius(bond.CentralType) + CovalentRadius(bond.NeighborType);
				if (expected <= 0.0 || bond.Distance >= ShortContactFraction * expected)
					continue;

				// Each named contact warns once.
				string name = Invariant($"{phaseLabel}/{bond.CentralLabel}-{bond.NeighborLabel}");
				// Add returns false for a name already seen, so a repeated central-neighbour pair
				// warns only once per phase.
				if (!seenContacts.Add(name))
					continue;

				findings.Add(new PlausibilityFinding(
					"warning",
					"short_contact",
					Invariant($"The distance {name} is {bond.Distance.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)} A, shorter than {ShortContactFraction:0.##} of the sum of covalent radii ({expected:0.###} A)."),
					"Check the atom position, whether both sites can be occupied at the same time, and the space group.",
					ShortContactFraction * expected,
					bond.Distance,
					name));
			}

			// Collects the labels of site entries with Nox zero and a non-finite bond valence sum.
			// Both the underbonded grouping below and the GII advice depend on this set.
			System.Collections.Generic.HashSet<string> bearingSiteValence = new(System.StringComparer.Ordinal);
			foreach (Pelrenia.Results.ResultsSiteValence site in cell.SiteValences ?? [])
				if (site.Nox == 0.0 && !double.IsFinite(site.BondValenceSum))
					foreach (string label in site.Labels)
						bearingSiteValence.Add(label);

			// Underbonded sites are grouped by the sorted list of such neighbours. The order list
			// keeps first-seen order, so findings come out in the order of the site entries.
			System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<(string site, Pelrenia.Results.ResultsSiteValence valence)>> neutralNeighborGroups = new(System.StringComparer.Ordinal);
			System.Collections.Generic.List<(string key, System.Collections.Generic.List<string> atoms)> neutralNeighborOrder = new();

			foreach (Pelrenia.Results.ResultsSiteValence site in cell.SiteValences ?? [])
			{
				// A site without a finite sum or Nox cannot be compared and is skipped.
				if (!double.IsFinite(site.BondValenceSum) || !double.IsFinite(site.Nox))
					continue;

				// A single site that also appears in a mixed site entry is left to that mixed
				// entry, so the same atom is not reported twice.
				if (!site.IsMixedSite && cell.SiteValences!.Any(o => o.IsMixedSite && o.Labels.Contains(site.Labels[0])))
					continue;

				double deviation = System.Math.Abs(site.Deviation);
				// A |Deviation| of exactly 0.2 passes.
				if (deviation <= BondValenceDeviation)
					continue;

				string name = Invariant($"{phaseLabel}/{string.Join("+", site.Labels)}");

				// Only underbonded sites are diverted. A site with a neighbour from the neutral
				// set goes into a group instead of getting the plain bvs finding.
				if (site.Deviation < 0.0 && bearingSiteValence.Count > 0)
				{
					System.Collections.Generic.List<string> missing = site.NeighborsWithoutNox.Where(bearingSiteValence.Contains).Distinct(System.StringComparer.Ordinal).ToList();
					if (missing.Count > 0)
					{
						// Sorting makes the key independent of the order the neighbours are listed
						// in, so sites missing the same neighbours share one group.
						string neighbors = string.Join(", ", missing.Order(System.StringComparer.Ordinal));
						if (!neutralNeighborGroups.TryGetValue(neighbors, out System.Collections.Generic.List<(string site, Pelrenia.Results.ResultsSiteValence valence)>? group))
						{
							group = new();
							neutralNeighborGroups[neighbors] = group;
							neutralNeighborOrder.Add((neighbors, missing));
						}
						group.Add((name, site));
						continue;
					}
				}

				findings.Add(new PlausibilityFinding(
					"warning",
					"bvs_far_from_nox",
					Invariant($"Site {name} has a bond valence sum of {site.BondValenceSum:0.##} against an oxidation state written in the inscription of {site.Nox:0.##}."),
					site.Deviation > 0.0
						? "Distances too short for this ion: a wrong position, a smaller or more charged cation than modeled, or the wrong site for this ion."
						: "An underbonded site: a vacancy, a larger or less charged cation than modeled, or hydrogen not modeled on an oxygen.",
					BondValenceDeviation,
					site.Deviation,
					name));
			}

			// Each group becomes one finding. A group of one gets the single-site wording; larger
			// groups list every site with its sum and Nox.
			foreach ((string neighbors, System.Collections.Generic.List<string> missing) in neutralNeighborOrder)
			{
				System.Collections.Generic.List<(string site, Pelrenia.Results.ResultsSiteValence valence)> group = neutralNeighborGroups[neighbors];
				string atoms = missing.Count == 1 ? "that atom has" : "those atoms have";
				string neighborList = string.Join(", ", missing);
				if (group.Count == 1)
				{
					(string name, Pelrenia.Results.ResultsSiteValence site) = group[0];
					findings.Add(new PlausibilityFinding(
						"warning",
						"bvs_neighbor_without_nox",
						Invariant($"Site {name} has a bond valence sum of {site.BondValenceSum:0.##} against an oxidation state written in the inscription of {site.Nox:0.##}, but the sum is UNDERESTIMATED: the bonds to {neighborList} were left out because {atoms} no oxidation state written."),
						"Write the formal charge (Nox) of the neighbour, or read this site as incomplete. Elements such as P, S, C and N have no tabulated ionic species, so they enter neutral and their bonds do not count.",
						BondValenceDeviation,
						site.Deviation,
						name));
				}
				else
				{
					System.Collections.Generic.List<string> listed = group.Select(g => Invariant($"{g.site} ({g.valence.BondValenceSum:0.##} against {g.valence.Nox:0.##})")).ToList();
					// Joins the entries as "X, Y and Z". The group holds at least two entries
					// here, so the first part is never empty.
					string prefixed = string.Join(", ", listed.Take(listed.Count - 1)) + " and " + listed[^1];
					// Strips the "phase/" prefix added when the name was built, so the subject
					// reads phase/site1, site2.
					string lastNames = Invariant($"{phaseLabel}/{string.Join(", ", group.Select(g => g.site.Substring(phaseLabel.Length + 1)))}");
					// The value reported for a group is the most negative deviation among its
					// sites.
					findings.Add(new PlausibilityFinding(
						"warning",
						"bvs_neighbor_without_nox",
						Invariant($"Sites {prefixed} have bond valence sums below the oxidation states written in the inscription, but the sums are UNDERESTIMATED: the bonds to {neighborList} were left out because {atoms} no oxidation state written."),
						"Write the formal charge (Nox) of the neighbour, or read this site as incomplete. Elements such as P, S, C and N have no tabulated ionic species, so they enter neutral and their bonds do not count.",
						BondValenceDeviation,
						group.Min(g => g.valence.Deviation),
						lastNames));
				}
			}

			// The GII advice changes when any label entered with no oxidation state, since their
			// neighbours' sums are underestimated.
			if (double.IsFinite(cell.GlobalInstabilityIndex) && cell.GlobalInstabilityIndex > GlobalInstabilityLimit)
				findings.Add(new PlausibilityFinding(
					"warning",
					"gii_high",
					Invariant($"Phase \"{phaseLabel}\" has a global instability index of {cell.GlobalInstabilityIndex:0.###} v.u."),
					bearingSiteValence.Count > 0
						? Invariant($"Read this with care: {string.Join(", ", bearingSiteValence)} entered with no oxidation state written, so the bond valence sums of their neighbours are underestimated and this index is inflated. Write the formal charge (Nox) of those atoms before reading it as strain.")
						: "Above about 0.2 the structure is strained or the model is wrong. Look at the sites with the largest bond valence deviation.",
					GlobalInstabilityLimit,
					cell.GlobalInstabilityIndex,
					phaseLabel));
		}

		private void CheckThermal(Pelrenia.Results.ResultsPhase phase, double? temperatureK, System.Collections.Generic.List<PlausibilityFinding> findings)
		{
			Pelrenia.Results.ResultsCell? cell = phase.Cell;
			Pelrenia.Results.ResultsThermalAnalysis? thermal = cell?.Thermal;
			// The stored analysis is reused unless a thermal input and a temperature are both
			// present and the stored one is missing or at another temperature. In that case the
			// analysis is rerun at that temperature, tagged with TemperatureSourceGiven.
			if (cell?.ThermalInput is { } input && temperatureK is { } t && (thermal is null || thermal.TemperatureK != t))
				thermal = thermalAnalyzer.Analyze(input, new Pelrenia.Results.ThermalAnalysisOptions(t, TemperatureSourceGiven));
			if (thermal is null)
				return;

			string phaseLabel = phase.Label ?? string.Empty;

			// Comparing with false keeps only bonds that were tested and failed; bonds with a null
			// result are left out.
			System.Collections.Generic.List<Pelrenia.Results.ResultsThermalBond> violated = thermal.Bonds.Where(b => b.HirshfeldPassed == false).ToList();
			if (violated.Count > 0)
			{
				System.Collections.Generic.List<string> pairs = violated.Select(b => b.CentralLabel + "-" + b.NeighborLabel).Distinct(System.StringComparer.Ordinal).ToList();
				// The worst bond is picked by its delta relative to its own tolerance. Delta 0.004
				// with tolerance 0.002 (ratio 2) outranks delta 0.005 with tolerance 0.005 (ratio
				// 1).
				Pelrenia.Results.ResultsThermalBond worst = violated.MaxBy(b => System.Math.Abs(b.HirshfeldDelta!.Value) / b.HirshfeldTolerance)!;
				findings.Add(new PlausibilityFinding(
					"warning",
					"hirshfeld_violated",
					Invariant($"Phase \"{phaseLabel}\": {violated.Count} bond(s) fail the rigid-bond test of Hirshfeld ({string.Join(", ", pairs)}). The worst, {worst.CentralLabel}-{worst.NeighborLabel}, differs by {worst.HirshfeldDelta!.Value:0.#####} A² along the bond against a tolerance of {worst.HirshfeldTolerance:0.#####} A²."),
					"Two strongly bonded atoms should vibrate by the same amount along the bond. A failure points to anisotropic displacements the data do not support, a wrong atom type, or disorder. A rigid group that fails is corrected by isotropic libration instead of TLS.",
					worst.HirshfeldTolerance,
					System.Math.Abs(worst.HirshfeldDelta.Value),
					Invariant($"{phaseLabel}/{string.Join(", ", pairs)}")));
			}

			// Flattened to one entry per anion and group, so an anion failing in two groups is
			// listed twice in the message.
			System.Collections.Generic.List<(Pelrenia.Results.ResultsRigidGroup group, string anion)> inverted = thermal.Groups.SelectMany(g => g.WeakTestViolations.Select(a => (g, a))).ToList();
			if (inverted.Count > 0)
			{
				System.Collections.Generic.List<string> which = inverted.Select(w => w.anion + " in " + w.group.CentralLabel).ToList();
				findings.Add(new PlausibilityFinding(
					"warning",
					"rigid_anion_u_below_cation",
					Invariant($"Phase \"{phaseLabel}\": in a rigid group the anion should move at least as much as its central cation, but {string.Join(", ", which)} has a smaller U."),
					"The anion displacement is too small, or the cation one too large: check the occupancies, the atom types and absorption. The thermal correction of this group is less reliable.",
					null,
					null,
					Invariant($"{phaseLabel}/{string.Join(", ", inverted.Select(w => w.anion).Distinct(System.StringComparer.Ordinal))}")));
			}

			// The apparent Debye test needs a known temperature and no decomposition; otherwise it
			// is skipped.
			if (thermal.HasDecomposition || thermal.TemperatureK is null)
				return;

			// Only finite apparent Debye temperatures below 100 K are listed, and the value
			// reported is the lowest of them.
			System.Collections.Generic.List<Pelrenia.Results.ResultsThermalSite> lowTheta = thermal.Sites.Where(s => double.IsFinite(s.ApparentDebyeTemperature!.Value) && s.ApparentDebyeTemperature.Value < ApparentDebyeLowLimit).ToList();
			if (lowTheta.Count > 0)
			{
				System.Collections.Generic.List<string> which = lowTheta.Select(s => Invariant($"{string.Join("+", s.Labels)} ({s.ApparentDebyeTemperature!.Value:0} K)")).ToList();
				findings.Add(new PlausibilityFinding(
					"warning",
					"debye_apparent_low",
					Invariant($"Phase \"{phaseLabel}\" at {thermal.TemperatureK.Value:0.#} K: the apparent Debye temperature of {string.Join(", ", which)} is below {ApparentDebyeLowLimit:0} K, softer than any common solid."),
					"With one temperature only, the U holds static disorder and systematic error together with vibration. A Debye temperature this low points to positional disorder, a wrong occupancy, or absorption or surface roughness not corrected.",
					ApparentDebyeLowLimit,
					lowTheta.Min(s => s.ApparentDebyeTemperature!.Value),
					Invariant($"{phaseLabel}/{string.Join(", ", lowTheta.Select(s => string.Join("+", s.Labels)))}")));
			}
		}

		private static void CheckUniformUShift(Pelrenia.Results.ResultsExperimental experimental, double temperatureK, System.Collections.Generic.List<PlausibilityFinding> findings)
		{
			// Records, per atom, how far its Uiso lies outside its band: positive above max,
			// negative below min, zero inside. Example: a band of 0.002 to 0.03 and a Uiso of
			// 0.035 give 0.005.
			System.Collections.Generic.List<(string label, double outside)> atoms = [];
			foreach (Pelrenia.Results.ResultsPhase phase in experimental.Phases ?? [])
			{
				if (phase?.Cell is not { } cell)
					continue;

				// Returns for the whole experimental as soon as a phase with a decomposition is
				// met, even if atoms were already collected.
				if (cell.Thermal?.HasDecomposition ?? false)
					return;

				foreach (Pelrenia.Results.ResultsAtom atom in cell.Atoms ?? [])
				{
					if (Value(atom.Uiso) is not double u)
						continue;

					(double min, double max) = UisoRange(Nox(atom.Type), temperatureK);
					atoms.Add((Invariant($"{phase.Label}/{AtomLabel(atom)}"), u > max ? u - max : u < min ? u - min : 0.0));
				}
			}

			// The finding needs at least two atoms with a Uiso, all on the same side. One atom
			// inside its band (zero) or on the other side stops it.
			if (atoms.Count < 2 || (!atoms.All(s => s.outside > 0.0) && !atoms.All(s => s.outside < 0.0)))
				return;

			// All entries share a sign here, so the first one decides the direction.
			bool above = atoms[0].outside > 0.0;
			string experimentalLabel = experimental.Label ?? string.Empty;
			findings.Add(new PlausibilityFinding(
				"warning",
				"uniform_u_shift",
				Invariant($"Experimental \"{experimentalLabel}\" at {temperatureK:0.#} K: all {atoms.Count} Uiso are {(above ? "above" : "below")} the typical range at that temperature ({string.Join(", ", atoms.Select(s => s.label))})."),
				above
					? "A shift common to every atom is a property of the measurement, not of the sites: check the temperature, the sample displacement and the profile at high angle before reading the values as disorder."
					: "A shift common to every atom is a property of the measurement, not of the sites: absorption or surface roughness not corrected lowers all U together.",
				null,
				atoms.Average(s => s.outside),
				experimentalLabel));
		}

		private static void CheckCorrelation(Pelrenia.Results.ResultsCorrelation? correlation, System.Collections.Generic.List<PlausibilityFinding> findings)
		{
			if (correlation is null)
				return;

			foreach (Pelrenia.Results.ResultsCorrelationPair pair in correlation.PairsAtOrAbove(CorrelationLimit))
			{
				Pelrenia.Results.ResultsCorrelationParameter a = correlation.Parameters[pair.I];
				Pelrenia.Results.ResultsCorrelationParameter b = correlation.Parameters[pair.J];
				string name = Invariant($"{a.Label} (line {a.Line}) / {b.Label} (line {b.Line})");

				findings.Add(new PlausibilityFinding(
					"warning",
					"high_correlation",
					Invariant($"Parameters {name} are correlated with rho = {pair.Rho:0.###}."),
					Invariant($"The data only determine a combination of the two. Constrain or fix one of them before reporting either. (The engine's own HighCorrelationLimit in this run is {correlation.HighCorrelationLimit:0.##}.)"),
					CorrelationLimit,
					pair.Rho,
					name));
			}

			// Indices supplied by the correlation result. The limit is |value| and the value
			// reported is the esd.
			foreach (int index in correlation.EsdLargerThanValue)
			{
				Pelrenia.Results.ResultsCorrelationParameter parameter = correlation.Parameters[index];
				string name = Invariant($"{parameter.Label} (line {parameter.Line})");
				findings.Add(new PlausibilityFinding(
					"warning",
					"esd_larger_than_value",
					Invariant($"Parameter {name} has an uncertainty ({parameter.Esd:G3}) larger than its value ({parameter.Value:G3})."),
					"The data do not determine this parameter: fix it or constrain it.",
					System.Math.Abs(parameter.Value),
					parameter.Esd,
					name));
			}
		}

		private static System.Collections.Generic.Dictionary<string, DeclaredPhase> DeclaredByLabel(System.Collections.Generic.IReadOnlyList<DeclaredPhase>? declared)
		{
			// Lookup ignores case and uses trimmed labels, matching how CheckDensity looks phases
			// up.
			System.Collections.Generic.Dictionary<string, DeclaredPhase> byLabel = new(System.StringComparer.OrdinalIgnoreCase);
			System.Collections.Generic.HashSet<string> duplicated = new(System.StringComparer.OrdinalIgnoreCase);

			foreach (DeclaredPhase declaredPhase in declared ?? System.Array.Empty<DeclaredPhase>())
			{
				if (declaredPhase is null || string.IsNullOrWhiteSpace(declaredPhase.Label))
					continue;

				string label = declaredPhase.Label.Trim();
				// TryAdd keeps the first entry and flags the label; the removal below then drops
				// even that first one. Example: "Quartz" and "quartz " are both removed.
				if (!byLabel.TryAdd(label, declaredPhase))
					duplicated.Add(label);
			}

			// A label declared twice cannot be matched to one phase, so it is dropped.
			foreach (string label in duplicated)
				byLabel.Remove(label);

			return byLabel;
		}

		// Compares the refined density with the declared formula and Z, where the phase was declared.
		private static void CheckDensity(Pelrenia.Results.ResultsPhase phase, System.Collections.Generic.IReadOnlyDictionary<string, DeclaredPhase> declaredByLabel, System.Collections.Generic.List<PlausibilityFinding> findings)
		{
			// The phase label is trimmed before lookup; an unlabelled or undeclared phase is not
			// checked.
			if (string.IsNullOrWhiteSpace(phase.Label) || !declaredByLabel.TryGetValue(phase.Label.Trim(), out DeclaredPhase? declared))
				return;

			Pelrenia.Results.ResultsCell? cell = phase.Cell;
			// Both volume and density need values; otherwise there is nothing to compare.
			if (cell is null || Value(cell.Volume) is not double volume || Value(cell.Density) is not double density)
				return;

			// AgainstFormula returns null when it has nothing to report.
			PlausibilityFinding? finding = DensityConsistency.AgainstFormula(phase.Label.Trim(), declared.Formula, declared.Z, volume, density);
			if (finding is not null)
				findings.Add(finding);
		}
	}
}
