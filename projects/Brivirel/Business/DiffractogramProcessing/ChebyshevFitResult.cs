namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// A background function fitted by Telchar.
/// </summary>
public sealed class ChebyshevFitResult
{
	/// <summary>
	/// The fitted function's inscription line, or <see langword="null"/> on failure.
	/// </summary>
	public string? Function
	{
		get;
	}

	/// <summary>
	/// False when Telchar could not fit the function.
	/// </summary>
	public bool Success
	{
		// Can be true while Message is set: a run that returned a function but reported failure
		// still counts as a success.
		get;
	}

	/// <summary>
	/// Diagnostic message when the fit fails.
	/// </summary>
	public string? Message
	{
		get;
	}

	/// <summary>
	/// Creates a fit result.
	/// </summary>
	/// <param name="function">The complete inscription line, or <see langword="null"/> on failure.</param>
	/// <param name="success">Whether the fit succeeded.</param>
	/// <param name="message">Diagnostic message when the fit fails.</param>
	public ChebyshevFitResult(string? function, bool success, string? message)
	{
		// Function is null whenever success is false; on success it holds the whole trimmed line,
		// command name included.
		Function = function;
		Success = success;
		Message = message;
	}
}
