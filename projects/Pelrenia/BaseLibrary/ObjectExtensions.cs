/*
 * Gives any object, even a null reference, a fluent IsNotNull check, written value.IsNotNull().
 */
namespace BaseLibrary;

public static class ObjectExtensions
{
    public static bool IsNotNull(this object? value) => value is not null;
}
