/*
 * Declares a method attribute, allowed many times, whose constructor discards both its arguments.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
internal sealed class InterceptionDataAttribute : Attribute
{
	public InterceptionDataAttribute(int version, string data)
	{
	}
}
