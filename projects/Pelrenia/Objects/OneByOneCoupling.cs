using Pelrenia.Math.Matrix;

namespace Pelrenia.Objects
{
    internal sealed record OneByOneCouplingStep(double DeltaO, int[] Indices, double[] DeltaJ);

    /// <summary>
    /// Coupled step for one-by-one parameter o against the active columns of the calculation,
    /// through the Schur complement d = Aoo - A_Jo' Y with Y = inv(Ajj) * A_Jo:
    ///   delta_o  = (bo - A_Jo' inv(Ajj) Bj) / (d + lambdaTerm),
    ///   DeltaJ   = inv(Ajj) Bj - Y delta_o.
    /// A degenerate system (non positive or ill conditioned complement, or non-finite data)
    /// returns null.
    /// </summary>
    internal static class OneByOneCoupling
    {
        /// <summary>
        /// Upper bound on aoo / d; for example aoo 2 with d 1e-6 gives 2e6 and is rejected.
        /// </summary>
        public const double MaxConditioning = 1e6;

        /// <param name="ajjInverse">inverse of the normal matrix of the active columns</param>
        /// <param name="active">the active columns of the calculation</param>
        /// <param name="ajo">the cross terms A_Jo' for column o (indexed by calculation position)</param>
        /// <param name="aoo">the normal equation diagonal of column o</param>
        /// <param name="bo">the right hand side for column o</param>
        /// <param name="lambdaTerm">lambda term of column o (0 for a Gauss-Newton step)</param>
        /// <param name="bj">the right hand side of the active columns, null for a step without it</param>
        public static OneByOneCouplingStep Solve(iMatrix ajjInverse, bool[] active, double[] ajo, double aoo, double bo, double lambdaTerm, double[] bj = null)
        {
            int n = active.Length;

            // This counts the active columns; with none, null is returned rather than an uncoupled
            // step.
            int oneByOneCount = 0;
            for (int i = 0; i < n; i++)
                if (active[i]) oneByOneCount++;
            if (oneByOneCount == 0 || !double.IsFinite(aoo) || aoo <= 0 || !double.IsFinite(bo))
                return null;

            int[] indices = new int[oneByOneCount];
            // y, yj and deltaJ use compact positions k, while active, ajo and bj use calculation
            // positions; indices maps k back.
            double[] y = new double[oneByOneCount]; // Y = inv(Ajj) * A_Jo over the active columns
            double[] yj = bj is null ? null : new double[oneByOneCount]; // inv(Ajj) * Bj over the active columns
            int k = 0;
            for (int i = 0; i < n; i++)
            {
                if (!active[i]) continue;
                indices[k] = i;
                double sum = 0, sumBj = 0;
                for (int j = 0; j < n; j++)
                {
                    if (!active[j]) continue;
                    // ajjInverse is read with calculation positions, so it must span the full
                    // column list and not only the active subset.
                    double inv = ajjInverse[i, j];
                    sum += inv * ajo[j];
                    if (bj is not null) sumBj += inv * bj[j];
                }
                y[k] = sum;
                if (yj is not null) yj[k] = sumBj;
                k++;
            }

            double d = aoo;
            double e = bo;
            for (int m = 0; m < oneByOneCount; m++)
            {
                double cm = ajo[indices[m]];
                d -= cm * y[m];
                if (bj is not null) e -= cm * yj[m];
            }
            // Example: aoo 4 and one active column with inverse 0.5 and ajo 2 give y 1 and d = 4 -
            // 2 = 2.
            if (!double.IsFinite(d) || d <= 0 || aoo / d > MaxConditioning || !double.IsFinite(e))
                return null;

            // lambdaTerm is not checked for sign, so the damped denominator is tested again here.
            double denominator = d + lambdaTerm;
            if (!double.IsFinite(denominator) || denominator <= 0)
                return null;

            // Continuing the example with bo 3, no bj and lambdaTerm 0: deltaO = 3 / 2 = 1.5 and
            // DeltaJ = -1 * 1.5 = -1.5.
            double deltaO = e / denominator;
            double[] deltaJ = new double[oneByOneCount];
            for (int m = 0; m < oneByOneCount; m++)
            {
                // Without bj, DeltaJ holds only the coupling correction -Y * deltaO.
                deltaJ[m] = (yj is null ? 0 : yj[m]) - y[m] * deltaO;
                if (!double.IsFinite(deltaJ[m]))
                    return null;
            }
            return new OneByOneCouplingStep(deltaO, indices, deltaJ);
        }
    }
}
