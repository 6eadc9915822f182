using Pelrenia.Analysis;
using System;
using System.Collections.Generic;

namespace Pelrenia.Runs {
	/// <summary>
	/// One finding the caller should carry along, as a code and a message.
	/// </summary>
	public sealed record RunGainMapWarning(string Code, string Message);

	/// <summary>
	///Everything the caller needs from one pair of sharp and broad patterns: the classifier's verdict, both patterns, the two run numbers, the two recorded fits, and the findings worth surfacing.
	/// </summary>
	public sealed record RunGainMapResult(
		ModelGainMap Map, ModelPattern Simple, ModelPattern Complex,
		int SimpleRun, int ComplexRun, double RecordedRwpSimple, double RecordedRwpComplex, double Chi2Simple, double Chi2Complex,
		IReadOnlyList<RunGainMapWarning> Warnings) {
		/// <summary>
		///hand the caller a result that carries only the refusal, for runs that could not be loaded at all.
		/// </summary>
		public static RunGainMapResult Refused(int simpleRun, int complexRun, string code, string message) {
			// NaN fits and null patterns mark that nothing was loaded; an empty warning list is
			// passed instead of null, so callers can enumerate it without a null check.
			return new RunGainMapResult(ModelGainMap.Refused(code, message), null, null, simpleRun, complexRun, double.NaN, double.NaN, double.NaN, double.NaN,Array.Empty<RunGainMapWarning>());
		}
	}
}
