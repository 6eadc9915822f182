using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelrenia.Runs {
	/// <summary>
	/// Turns recorded work runs into patterns for the gain-map classifier: the observed, calculated and weight vectors of the first recording, and the reflections of each phase signed by the spacing shift toward the far end of the phase's composition distribution.
	/// </summary>
	public static class ModelPatternFactory {
		/// <summary>
		///Pattern of the first recording of a run with the phases of its results; null if the chart or the weights carry no data.
		/// </summary>
		public static Pelrenia.Analysis.ModelPattern From(WorkRunOutcome outcome) {
			ArgumentNullException.ThrowIfNull(outcome);
			PelreniaChartData chart = outcome.Chart;
			double[][][] weights = outcome.ExperimentalWeights;
			// Each curve is read only at its first recording, so an empty X, Y, Yc or weight array
			// leaves nothing to read and the run yields no pattern rather than a partial one.
			if (chart?.X == null || (chart.X.Length<=0) || chart?.Y == null || (chart.Y.Length<=0) || chart?.Yc == null || (chart.Yc.Length<=0) || weights==null || weights.Length <= 0) {
				return null;
			}
			double[] x = Pelrenia.Analysis.ResidualVectors.Flatten(chart.X[0]);
			double[] o = Pelrenia.Analysis.ResidualVectors.Flatten(chart.Y[0]);
			double[] m = Pelrenia.Analysis.ResidualVectors.Flatten(chart.Yc[0]);
			double[] w = Pelrenia.Analysis.ResidualVectors.Flatten(weights[0]);
			// The fingerprint is taken from the whole chart, not just the first recording that was
			// flattened.
			return new Pelrenia.Analysis.ModelPattern(x, o, m, w, Pelrenia.Analysis.ModelSummaryFactory.DataFingerprint(chart), Phases(outcome.Results));
		}

		/// <summary>
		///Collects every phase of the first recording that carries reflections. The measured intensities are used when the phase has a composition distribution, the calculated ones otherwise. A reflection without a finite angle and intensity, or without all three indices, is skipped; a phase without composition ends gives its reflections sign 0.
		/// </summary>
		public static IReadOnlyList<Pelrenia.Analysis.PhaseReflections> Phases(Pelrenia.Results.ResultsMain results) {
			System.Collections.ObjectModel.ObservableCollection<Pelrenia.Results.ResultsExperimental> experimentals = results?.Experimentals;
			if (experimentals == null || experimentals.Count <= 0) {
				return Array.Empty<Pelrenia.Analysis.PhaseReflections>();
			}
			List<Pelrenia.Analysis.PhaseReflections> phases = new List<Pelrenia.Analysis.PhaseReflections>();
			// Only the first experimental's phases are read; a null phase list counts as no
			// phases.
			foreach(Pelrenia.Results.ResultsPhase phase in(experimentals[0].Phases ?? new List<Pelrenia.Results.ResultsPhase>())) {
				List<Pelrenia.Results.ResultsReflection> refs = phase?.Reflections;
				if (refs == null || refs.Count <= 0) { continue; }
				(double[] published, double[] extreme)? ends = CompositionEnds(phase);
				// With a composition distribution the measured intensity is used, otherwise the
				// calculated intensity in range; the choice does not depend on whether composition
				// ends were found.
				bool feed = phase.CompositionDistribution != null;
				List<Pelrenia.Analysis.GainReflection> list = new List<Pelrenia.Analysis.GainReflection>(refs.Count);
				foreach (Pelrenia.Results.ResultsReflection reference in refs) {
					double angle = reference.TwoTheta.Value;
					double intensity = feed ? reference.I.Value : reference.ICalcInRange;
					if (double.IsFinite(angle) && (double.IsFinite(intensity))) {
						int? index = reference.H;
						if (index.HasValue) {
							int h = index.GetValueOrDefault();
							index = reference.K;
							if (index.HasValue) {
								int k = index.GetValueOrDefault();
								index = reference.L;
								if (index.HasValue) {
									int l = index.GetValueOrDefault();
									// Without composition ends every reflection of the phase gets
									// sign 0 but is still kept.
									int toward = 0;
									if (ends.HasValue) {
										toward = TowardSign(h, k, l, ends.Value.published, ends.Value.extreme);
									}
									int sign = toward;
									list.Add(new Pelrenia.Analysis.GainReflection(h, k, l, angle, intensity, sign));
								}
							}
						}
					}
				}
				// A phase is added even when all its reflections were skipped, so an empty
				// reflection list can occur.
				phases.Add(new Pelrenia.Analysis.PhaseReflections(phase.Label??"?", list));
			}
			return phases;
		}

		/// <summary>
		///+1 if the reflection spacing falls when the lattice moves from the published value to the extreme, -1 if it rises, 0 when one of the spacings is not computable. Only the direction, not the size.
		/// </summary>
		public static int TowardSign(int h, int k, int l, double[] publishedLattice, double[] extremeLattice) {
			double from = Spacing(h, k, l, publishedLattice);
			double target = Spacing(h, k, l, extremeLattice);
			if (!double.IsFinite(from) || !double.IsFinite(target)) {
				return 0;
			}
			// Example: a spacing of 2.10 on the published lattice and 2.05 on the extreme gives
			// Sign(0.05) = +1, a shrinking spacing.
			return System.Math.Sign(from - target);
		}

		/// <summary>
		///Spacing of a reflection class on a lattice: 1 / sqrt(q), with q the quadratic form of the class against the inverted metric tensor. NaN for a lattice that is not six parameters, is singular or gives no positive form.
		/// </summary>
		public static double Spacing(int h, int k, int l, double[] lattice) {
			if (lattice == null || lattice.Length != 6) {
				return double.NaN;
			}
			Math.Matrix.iMatrix inverse;
			// The metric built from the six lattice values is inverted to give the reciprocal
			// metric; a failed inversion is reported as NaN, never as an exception.
			bool metric = Math.Matrix.MatrixMethods.TryInverseLU(Math.CrystallographyMethods.BuildMetric(lattice), out inverse);
			if (!metric) {
				return double.NaN;
			}
			double q = Math.CrystallographyMethods.QuadraticForm(new double[] {
				h,
				k,
				l
			}, inverse);
			// Zero or negative forms are rejected so the square root and the division stay
			// defined.
			if (q <= 0) {
				return double.NaN;
			}
			return 1 / System.Math.Sqrt(q);
		}

		/// <summary>
		///Lattice of the slice of a phase's composition distribution nearest to the refined cell, and of the slice whose composition lies farthest from that nearest one; null when the distribution has fewer than two slices, the cell is missing or not finite, or either slice cannot be found.
		/// </summary>
		private static (double[] published, double[] extreme)? CompositionEnds(Pelrenia.Results.ResultsPhase phase) {
			List<Pelrenia.Results.ResultsCompositionSlice> slices = phase.CompositionDistribution?.Slices;
			Pelrenia.Results.ResultsCell cell = phase.Cell;
			if (slices == null || slices.Count <= 1 || cell == null) {
				return null;
			}
			// The refined cell's six values are compared in the same order as each slice lattice:
			// three lengths, then three angles.
			double[] lattice = new double[] { cell.A.Value, cell.B.Value, cell.C.Value, cell.Alpha.Value, cell.Beta.Value, cell.Gamma.Value };
			if (!lattice.All(double.IsFinite)) {
				return null;
			}
			Pelrenia.Results.ResultsCompositionSlice nearest = null;
			double best = double.PositiveInfinity;
			foreach (Pelrenia.Results.ResultsCompositionSlice slice in slices) {
				double[] v = slice.Lattice;
				if (v == null || v.Length != 6) {
					continue;
				}
				double total = 0;
				for (int i = 0; i < 6; i++) {
					// Nearness is the plain sum of absolute differences, so lengths and angles are
					// added without any scaling between them.
					total += System.Math.Abs(v[i] - lattice[i]);
				}
				if (total < best) {
					best = total;
					nearest = slice;
				}
			}
			if (nearest == null) {
				return null;
			}
			Pelrenia.Results.ResultsCompositionSlice extreme = null;
			// Starting at -1 lets even a slice at distance zero become the extreme.
			double far = -1;
			foreach (Pelrenia.Results.ResultsCompositionSlice slice in slices) {
				double[] v = slice.Lattice;
				if (v == null || v.Length != 6 || slice == nearest) {
					continue;
				}
				double distance = System.Math.Abs(slice.X - nearest.X);
				// On equal composition distance the slice with the larger X wins, so the choice
				// does not depend on slice order.
				if (distance > far || (distance == far && extreme != null && slice.X > extreme.X)) {
					far = distance;
					extreme = slice;
				}
			}
			return extreme != null ? (nearest.Lattice, extreme.Lattice) : null;
		}
	}
}
