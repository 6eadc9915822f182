using System.Collections.Generic;
using Pelrenia.Math.Matrix;

namespace Pelrenia.Objects
{
    internal sealed record OneByOneMarginalColumn(double[] Residual, double Aoo, double Schur)
    {
        /// <summary>
        /// Example: Aoo 1 with Schur 1e-15 is undetermined, because it is below 1e-14 * Aoo.
        /// </summary>
        public bool IsSchurUndetermined => NullColumn.IsNull(Schur) || Schur < OneByOneMarginal.MinSchurFraction * Aoo;
    }

    /// <summary>
    /// Reduced residual column of a one-by-one (marginal) parameter for the one-by-one step.
    /// The column is reduced by its cross terms with the current active set:
    ///   Residual = Jo - sum over s of (activeInverse * Aas)[s] * Js,   Schur = Residual' * W * Residual,
    /// where W stacks the response weights and Aoo = Jo' * W * Jo.
    /// </summary>
    internal static class OneByOneMarginal
    {
        /// <summary>
        /// Relative Schur threshold: a column whose Schur term is below this fraction of Aoo is undetermined.
        /// </summary>
        public const double MinSchurFraction = 1e-14;

        /// <param name="jacobian">column-major Jacobian, jacobian[col] = column of length nb of each pattern</param>
        /// <param name="active">the active set of the calculation</param>
        /// <param name="activeInverse">inverse of the normal matrix of the active set</param>
        /// <returns>the residual column and the marginal Aoo and Schur term</returns>
        public static OneByOneMarginalColumn Partial(double[][] jacobian, bool[] active, iMatrix activeInverse, int o, IReadOnlyList<double> w)
        {
            // w must hold at least nb weights, and every Jacobian column must have at least nb
            // entries, since all are read up to nb.
            int patterns = active.Length;
            double[] jo = jacobian[o];
            int nb = jo.Length;

            // Aoo: weighted information of column o
            double aoo = 0;
            for (int mesure = 0; mesure < nb; mesure++)
                aoo += w[mesure] * jo[mesure] * jo[mesure];

            // aas: cross terms of the marginal column with the active columns
            double[] aas = new double[patterns];
            for (int as0 = 0; as0 < patterns; as0++)
            {
                // Column o is skipped even when active, so it is reduced only against the other
                // active columns.
                if (!active[as0] || as0 == o) continue;
                double[] jas = jacobian[as0];
                double sum = 0;
                for (int mesure = 0; mesure < nb; mesure++)
                    sum += w[mesure] * jas[mesure] * jo[mesure];
                aas[as0] = sum;
            }

            // residual = Jo - sum over s of (activeInverse * aas)[s] * Js
            double[] residual = (double[])jo.Clone();
            for (int as0 = 0; as0 < patterns; as0++)
            {
                if (!active[as0] || as0 == o) continue;
                double step = 0;
                for (int as1 = 0; as1 < patterns; as1++)
                {
                    if (!active[as1] || as1 == o) continue;
                    // activeInverse is read with full pattern indices, so it must be sized to the
                    // full pattern list.
                    step += activeInverse[as0, as1] * aas[as1];
                }
                double[] jas = jacobian[as0];
                for (int mesure = 0; mesure < nb; mesure++)
                    residual[mesure] -= step * jas[mesure];
            }

            // Schur is summed from the reduced residual rather than taken as Aoo minus a product,
            // so it stays non-negative whenever the weights are.
            double schur = 0;
            for (int mesure = 0; mesure < nb; mesure++)
                schur += w[mesure] * residual[mesure] * residual[mesure];

            return new OneByOneMarginalColumn(residual, aoo, schur);
        }
    }
}
