/*
 * Wraps the static NumbersMethods.GenerateCodeID in an instance service behind an interface, so
 * code can take it as a dependency.
 */
namespace BaseLibrary.Numbers;

public interface INumberServices
{
    /// <inheritdoc cref="NumbersMethods.GenerateCodeID"/>
    string GenerateCodeID(int length, bool withLetters);
}

public class NumberServices : INumberServices
{
    public string GenerateCodeID(int length, bool withLetters) => NumbersMethods.GenerateCodeID(length, withLetters);
}
