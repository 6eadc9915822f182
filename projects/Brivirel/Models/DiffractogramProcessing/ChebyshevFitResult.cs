/*
 * Immutable outcome of a Chebyshev background fit: the fitted function as text, a success flag and
 * an accompanying message.
 */
namespace Brivirel.Models.DiffractogramProcessing;

public sealed class ChebyshevFitResult
{
    public ChebyshevFitResult(string function, bool success, string message)
    {
        Function = function;
        Success  = success;
        Message  = message;
    }

    public string Function { get; }
    public bool   Success  { get; }
    public string Message  { get; }
}
