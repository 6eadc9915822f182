/*
 * Immutable camera snapshot with the values X, Y, Z and W, a target point and a radius.
 */
using Brivirel.ViewModels.Base;

namespace Brivirel.ViewModels.Tools.Crystallography;

public sealed record CrystallographyCameraState(float X, float Y, float Z, float W, float TargetX, float TargetY, float TargetZ, float Radius);
