namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// One row of the reflection-conditions table: the scope and class of the reflection
/// together with the extinction condition that frees a reflection from systematic absence.
/// </summary>
public sealed record ConditionRow(
    string Scope,
    string ReflectionClass,
    string Condition,
    string Origin);
