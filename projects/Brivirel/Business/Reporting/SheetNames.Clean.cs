using System.Buffers;

namespace Brivirel.Business.Reporting;

public sealed partial class SheetNames {
	// A workbook rejects these characters in a sheet name.
	static readonly SearchValues<char> Forbidden = SearchValues.Create("\\/?*[]:");

	/// <summary>
	/// The name without the characters a sheet name may not hold (\ / ? * [ ] : and control
	/// characters).
	/// </summary>
	public static string Clean(string name) =>
		string.Concat((name ?? string.Empty).Where(c => !Forbidden.Contains(c) && !char.IsControl(c)));
}
