/*
 * Defines an immutable record carrying two double values, D and Lambda.
 */
namespace Brivirel.ViewModels.Results.Reflection;

public sealed record BraggRequest(double D, double Lambda);
