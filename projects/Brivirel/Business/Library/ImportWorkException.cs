/*
 * Declares an exception type that carries only a message, passed straight to the base Exception.
 */
namespace Brivirel.Business.Library;

public class ImportWorkException(string message) : Exception(message)
{
}
