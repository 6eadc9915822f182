using System.Collections.Generic;
using System.Linq;
using BaseLibrary.Numbers;

namespace Pelrenia.Objects;

/// <summary>
/// The Levenberg-Marquardt and damping shift schedules of the cycle engine: decay on a
/// successful cycle, growth on a stalled one, and the dynamic schedule driven by the
/// ratio of <c>dssrt</c> to <c>sigma</c> for the Marquardt variant. Pure scalar logic,
/// no fitter state - the host owns the schedule queue.
/// </summary>
public static class LambdaSchedule
{
	/// <summary>
	/// <para>
	/// Advances the damping <c>lambda</c> by one cycle.
	/// </para>
	/// <para>
	/// On a successful cycle (<paramref name="sigma"/> negative) the dynamic Marquardt
	/// variant records the vote of the ratio <c>dssrt / sigma</c> in <paramref name="qu"/>
	/// and, for a non-zero lambda, divides lambda by <paramref name="ni"/> when the votes sum
	/// to more than 5, otherwise corrects it with the ratio clamped to [0.4, 10]. The other
	/// variants set a non-zero lambda to <paramref name="lambdaDefault"/> /
	/// <paramref name="ni"/>. On a stalled cycle lambda grows after
	/// <see cref="GrowOnStall"/>, and the dynamic variant records its vote as well.
	/// <paramref name="qu"/> must be a caller-owned queue; it keeps at most 10 votes.
	/// </para>
	/// </summary>
	public static double Update(
		double sigma, double lambda, double dssrt,
		bool isMarquardt, bool isDamping, bool isBFGS, bool isDynamicLambda,
		Queue<int> qu, double ni, double lambdaDefault, double lambdaLimit)
	{
		if (sigma < 0)
		{
			if (isMarquardt || isDamping || isBFGS)
			{
				if (isMarquardt && isDynamicLambda && !double.IsNaN(dssrt))
				{
					// Sigma is negative here, so a positive dssrt gives a negative ratio; the
					// ratio is then clamped up to 0.4 and the vote is -1.
					double QuickRatio = dssrt / sigma;
					double Dmudri = System.Math.Clamp(QuickRatio, 0.4, 10);
					// The queue is kept to the last 10 votes, so its sum lies between -10 and 10,
					// and a sum above 5 needs at least 8 of the 10 votes to be +1.
					if (qu.Count >= 10) qu.Dequeue();
					qu.Enqueue(QuickRatio > 1 ? 1 : -1);
					if (lambda != 0)
					{
						if (qu.Sum() > 5)
							lambda /= ni; // The votes agree: decay inversely.
						else if (Dmudri <= 1)
							lambda = 0.5 * Dmudri * lambda; // Reduce shift with a correction factor.
						else
							lambda = Dmudri * (lambda + 0.5) - 0.5; // An additive correction instead.
					}
				}
				else if (lambda != 0)
					lambda = lambdaDefault / ni;
				else if (lambda > 1 / lambdaLimit)
					lambda /= ni;
			}
		}
		else if (isMarquardt || isDamping || isBFGS)
		{
			// stalled: lambda grows to the default if below it, by ni otherwise.
			lambda = GrowOnStall(lambda, lambdaDefault, ni);

			// Sigma is non-negative here; a sigma of zero makes the ratio infinite or NaN, and in
			// both cases the vote is the sign of the comparison QuickRatio > 1.
			if (isDynamicLambda && !NumbersMethods.IsNaN(dssrt))
			{
				double QuickRatio = dssrt / sigma;
				if (qu.Count >= 10) qu.Dequeue();
				qu.Enqueue(QuickRatio > 1 ? 1 : -1);
			}
		}
		return lambda;
	}

	/// <summary>
	/// Grows lambda on a stalled cycle: to <paramref name="lambdaDefault"/> when it is below
	/// it, otherwise multiplied by <paramref name="ni"/>.
	/// </summary>
	public static double GrowOnStall(double lambda, double lambdaDefault, double ni)
	{
		if (lambda < lambdaDefault)
			return lambdaDefault;
		return lambda * ni;
	}
}
