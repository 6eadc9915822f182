/*
 * Decides whether one parameter of an input entry may be refined, from its entry word, zero-based
 * position and the entry's parameter count. IsRefinementBlocked tries the NonRefinable rules in
 * list order and stops at the first that blocks. The last rule looks up the parameter's declared
 * type through ClassList declarations and blocks integer types. Two case-insensitive sets also
 * classify entry words as baseline or profile functions.
 */
using Pelrenia.Basic;

namespace Pelrenia.Telchar;

internal static class TelcharConditions
{
	/// <summary>
	/// Matched without regard to case, and read by the Cutoff/ProfileXMax rule, so adding a word
	/// here also makes that word unrefinable.
	/// </summary>
	public static readonly IReadOnlySet<string> NonRefinableExperimentalProperties =
		new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Cutoff", "ProfileXMax" };

	/// <summary>
	/// IndexInEntry is zero-based: the descriptions' "4º parâmetro" is tested as index 3. Rules
	/// with no index test (ShiftFlatSpecimen, LPSD*, InternalStandard, the restraint words) block
	/// every parameter of a matching entry. The rules are joined by OR, so their order changes only
	/// which one is found first.
	/// </summary>
	public static readonly IReadOnlyList<RefinementCondition> NonRefinable =
	[
		new
		(
			"psVoigt (6 ou 7 parâmetros): o 4º parâmetro não é refinado",

			ctx => ctx.EntryWord.Equals("psVoigt", StringComparison.OrdinalIgnoreCase) &&
				ctx.CountInEntry is 6 or 7 && ctx.IndexInEntry == 3
		),
		new
		(
			"CagliotiFWHM: o 4º parâmetro (p) não é usado na fórmula e não é refinado",

			ctx => ctx.EntryWord.Equals("CagliotiFWHM", StringComparison.OrdinalIgnoreCase) &&
				ctx.IndexInEntry == 3
		),
		new
		(
			"MicrostrainPAH: o 3º parâmetro não é refinado",

			ctx => ctx.EntryWord.Equals("MicrostrainPAH", StringComparison.OrdinalIgnoreCase) &&
				ctx.IndexInEntry == 2
		),
		new
		(
			"Capillary (4 parâmetros): o 2º parâmetro (raio do capilar) não é refinado",

			ctx => ctx.EntryWord.Equals("Capillary", StringComparison.OrdinalIgnoreCase) &&
				ctx.CountInEntry == 4 && ctx.IndexInEntry == 1
		),
		new
		(
			"AxialDivergenceFull: os 3 comprimentos axiais (Lx,Ls,Lr) não são refinados (correlacionados; só αI/αD)",

			ctx => ctx.EntryWord.Equals("AxialDivergenceFull", StringComparison.OrdinalIgnoreCase) &&
				ctx.CountInEntry == 5 && ctx.IndexInEntry <= 2
		),
		new
		(
			"LPSDContinuousScan: alphadiv, 2Ψ e lsample não são refinados (geometria medida, correlacionados)",

			ctx => ctx.EntryWord.Equals("LPSDContinuousScan", StringComparison.OrdinalIgnoreCase) &&
				ctx.CountInEntry is 2 or 3
		),
		new
		(
			"LPSDDefocusing: alphadiv/viewangle/innerangle/lsample não são refinados (geometria medida, correlacionados)",

			ctx => ctx.EntryWord.Equals("LPSDDefocusing", StringComparison.OrdinalIgnoreCase) &&
				ctx.CountInEntry is 3 or 4
		),

		new
		(
			"EquatorialDivergence (2 parâmetros): o lsample (comprimento da amostra) não é refinado",

			ctx => ctx.EntryWord.Equals("EquatorialDivergence", StringComparison.OrdinalIgnoreCase) &&
				ctx.CountInEntry == 2 && ctx.IndexInEntry == 1
		),
		new
		(
			"ShiftFlatSpecimen: alphadiv e lsample não são refinados (geometria medida, correlaciona com Zero/Displacement)",

			ctx => ctx.EntryWord.Equals("ShiftFlatSpecimen", StringComparison.OrdinalIgnoreCase)
		),
		new
		(
			"Filter: thickness e stepwidth nao sao refinados (espessura medida; largura da borda correlaciona com o perfil)",

			ctx => ctx.EntryWord.Equals("Filter", StringComparison.OrdinalIgnoreCase) &&
				(ctx.IndexInEntry == 1 || ctx.IndexInEntry == 3)
		),
		new
		(
			"Split: o corte angular (maxXSplit/xMaxSplit) é controle, não é refinado",

			ctx => ctx.EntryWord.Equals("Split", StringComparison.OrdinalIgnoreCase) &&
				((ctx.CountInEntry == 2 && ctx.IndexInEntry == 1) ||
				(ctx.CountInEntry == 4 && ctx.IndexInEntry == 3))
		),
		new
		(
			"Cutoff/ProfileXMax: controle de truncamento do perfil (não é parâmetro físico) — não refinado",

			ctx => !string.IsNullOrEmpty(ctx.EntryWord) &&
				NonRefinableExperimentalProperties.Contains(ctx.EntryWord)
		),
		new
		(
			"InternalStandard: wt e cryst sao pesados ou medidos, nunca refinados",

			ctx => ctx.EntryWord.Equals("InternalStandard", StringComparison.OrdinalIgnoreCase)
		),
		new
		(
			"CompositionDistribution: slices, xmin e xmax definem a grade, nunca refinados",

			ctx => ctx.EntryWord.Equals("CompositionDistribution", StringComparison.OrdinalIgnoreCase) &&
				ctx.IndexInEntry is >= 4 and <= 6
		),
		new
		(
			"Restraint/BondValenceRestraint/RestraintWeight: alvo, sigma, expressao e peso de restricao nao sao refinados",

			ctx => ctx.EntryWord.Equals("Restraint", StringComparison.OrdinalIgnoreCase) ||
				ctx.EntryWord.Equals("BondValenceRestraint", StringComparison.OrdinalIgnoreCase) ||
				ctx.EntryWord.Equals("BondValenceRestraintThermal", StringComparison.OrdinalIgnoreCase) ||
				ctx.EntryWord.Equals("RestraintWeight", StringComparison.OrdinalIgnoreCase)
		),
		new
		(
			"Tipo não-decimal (Integer/ArrayInteger) — apenas dados decimais são refináveis",

			ctx => IsNonRefinableNumericType(ctx.EntryWord, ctx.IndexInEntry, ctx.CountInEntry)
		)
	];

	/// <summary>
	/// Returns the type of the first declaration that fits paramCount, or null when none does. A
	/// declaration with RepeatLastMax 0 fits only an exact count. Otherwise its last parameter
	/// repeats. For example, with 3 declared parameters, RepeatLastMin 1 and RepeatLastMax 4,
	/// counts 3 to 6 fit. Orders 0 and 1 then get their own types, and any order from 2 up gets the
	/// third parameter's type.
	/// </summary>
	public static Enumerators.ParameterType? GetDeclaredParameterType(
		string classWord, int order, int paramCount)
	{
		// An empty word or a negative order has no declared type.
		if (string.IsNullOrEmpty(classWord) || order < 0)
			return null;

		foreach (DeclarationInfo info in ClassList.GetClassInfos(classWord)
			.SelectMany(i => i.Declaration))
		{
			int fixedCount = info.Parameters.Length;

			// Declarations with no parameters cannot describe a position, so they are skipped.
			if (fixedCount == 0)
				continue;

			if (info.RepeatLastMax == 0)
			{
				if (paramCount != fixedCount || order >= fixedCount)
					continue;

				return info.Parameters[order].Item1;
			}

			// A RepeatLastMax of -1 means the repeat has no upper bound.
			int min = fixedCount - 1 + info.RepeatLastMin;
			int max = info.RepeatLastMax == -1
				? int.MaxValue
				: fixedCount - 1 + info.RepeatLastMax;

			if (paramCount >= min && paramCount <= max)
			{
				// Here order is not checked against paramCount, so any order past the fixed part
				// maps to the repeated type.
				return order < fixedCount - 1
					? info.Parameters[order].Item1
					: info.Parameters[fixedCount - 1].Item1;
			}
		}

		return null;
	}

	/// <summary>
	/// An undeclared word or a count that fits no declaration gives false, so such a parameter is
	/// not blocked by this test.
	/// </summary>
	public static bool IsNonRefinableNumericType(string classWord, int order, int paramCount)
	{
		Enumerators.ParameterType? declaredType = GetDeclaredParameterType(classWord, order, paramCount);

		return declaredType.HasValue &&
			(declaredType.Value == Enumerators.ParameterType.Integer ||
				declaredType.Value == Enumerators.ParameterType.ArrayInteger);
	}

	/// <summary>
	/// Returns true at the first rule that blocks. If no rule blocks, the parameter is refinable.
	/// </summary>
	public static bool IsRefinementBlocked(in ParameterContext context)
	{
		foreach (RefinementCondition condition in NonRefinable)
		{
			if (condition.Blocks(context))
				return true;
		}

		return false;
	}

	/// <summary>
	/// CagliotiFWHM is listed here as a baseline function, and it also has its own rule in
	/// NonRefinable.
	/// </summary>
	private static readonly HashSet<string> BaselineFunctionClasses = new(StringComparer.OrdinalIgnoreCase)
	{
		"BackgroundFile", "Polynomial", "Chebyshev", "Inverse", "CagliotiFWHM",
		"CosineFourier", "DebyeLike", "Interpolation", "Function",
		"FunctionPsVoigt", "FunctionArctangent",
		"LogDistribution", "Logistic", "ThreePolynomials", "PolynomialFraction",
		"PolynomialInverse"
	};

	private static readonly HashSet<string> ProfileFunctionClasses = new(StringComparer.OrdinalIgnoreCase)
	{
		"psVoigt", "Gauss", "Lorentz", "Voigt", "ProfileFunction", "ProfileFunctionFT"
	};

	/// <summary>
	/// Null or empty words are never baseline functions.
	/// </summary>
	public static bool IsBaselineFunction(string entryWord)
		=> !string.IsNullOrEmpty(entryWord) && BaselineFunctionClasses.Contains(entryWord);

	/// <summary>
	/// The same check as above, made against the profile set.
	/// </summary>
	public static bool IsProfileFunction(string entryWord)
		=> !string.IsNullOrEmpty(entryWord) && ProfileFunctionClasses.Contains(entryWord);
}
