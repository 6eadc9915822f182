/*
 * Defines an immutable value-type record for one atom's placement.
 */
using System.Numerics;

namespace Brivirel.ViewModels.Results.Reflection;

/// <summary>
/// Equality compares all six fields, Position included.
/// </summary>
readonly record struct PlaneAtom(int Atom, double X, double Y, double Z, Vector3 Position, bool Inside);
