using System;
using System.Numerics;

namespace Viewer3D;
/// <summary>
/// Transition from one camera state to another in a constant amount of time. The orientation rotates
/// along an arc of a great circle, the target moves along a straight line and the zoom changes
/// geometrically. The pace follows an easing function of the elapsed fraction.
/// </summary>
public sealed class CameraAnimation {
  /// <summary>The default timing approach: a smooth start and finish, see <see cref="SmoothStep"/>.</summary>
  public static readonly Func<double, double> DefaultEasing = SmoothStep;

  /// <summary>
  /// Pass a positive duration to animate; zero or negative makes StateAt return To straight away. A
  /// null easing falls back to DefaultEasing.
  /// </summary>
  public CameraAnimation(CameraState from, CameraState to, TimeSpan duration,
      Func<double, double>? easing = null) {
    From = from;
    To = to;
    Duration = duration;
    this.easing = easing ?? DefaultEasing;
    // Double-cover pairs: take the shorter of the two arcs between the target rotations.
    this.from = Quaternion.Normalize(from.Orientation);
    Quaternion end = Quaternion.Normalize(to.Orientation);
    this.to = Quaternion.Dot(this.from, end) < 0 ? Quaternion.Negate(end) : end;
    // Interpolated in log space so that the zoom changes geometrically.
    logFrom = MathF.Log(MathF.Max(from.ViewRadius, 1e-9F));
    logTo = MathF.Log(MathF.Max(to.ViewRadius, 1e-9F));
    fromTarget = from.Target;
    toTarget = to.Target;
  }

  public CameraState From { get; }
  public CameraState To { get; }
  public TimeSpan Duration { get; }
  public bool IsFinishedAt(TimeSpan elapsed) {
    return elapsed >= Duration;
  }

  /// <summary>The state of the transition after <paramref name="elapsed"/> from its start.</summary>
  public CameraState StateAt(TimeSpan elapsed) {
    if (Duration <= TimeSpan.Zero || elapsed >= Duration) return To;
    if (elapsed <= TimeSpan.Zero) return From;
    // The eased value is clamped, so an easing that overshoots cannot drive the arc or the line
    // past either end.
    float t = (float)Math.Clamp(easing(elapsed.TotalSeconds / Duration.TotalSeconds), 0, 1);
    // Slerp can drift slightly off unit length; renormalizing keeps the result a pure rotation.
    // Example: halfway between radii 1 and 4 gives exp((0 + ln 4) / 2) = 2, not 2.5.
    return new CameraState(Quaternion.Normalize(Quaternion.Slerp(from, to, t)),
        Vector3.Lerp(fromTarget, toTarget, t), MathF.Exp(logFrom + (logTo - logFrom) * t));
  }

  /// <summary>Smoothstep easing: <paramref name="t"/> clamped to [0, 1], then 3t² - 2t³.</summary>
  public static double SmoothStep(double t) {
    t = Math.Clamp(t, 0, 1);
    return t * t * (3 - 2 * t);
  }

  private readonly Quaternion from;
  private readonly Quaternion to;
  private readonly Vector3 fromTarget;
  private readonly Vector3 toTarget;
  private readonly float logFrom;
  private readonly float logTo;
  private readonly Func<double, double> easing;
}

/// <summary>
/// Endless rotation around an axis at constant speed, one full turn per period, starting from a
/// given camera state. Only the orientation changes.
/// </summary>
public sealed class CameraTurntable {
  /// <summary>
  /// The axis is normalized here, so any nonzero length works; only a zero axis or a non-positive
  /// period is rejected.
  /// </summary>
  public CameraTurntable(CameraState from, Vector3 viewAxis, TimeSpan period) {
    if (viewAxis.LengthSquared() < 1e-20F)
      throw new ArgumentException("The axis must not be zero.", nameof(viewAxis));
    if (period <= TimeSpan.Zero)
      throw new ArgumentOutOfRangeException(nameof(period), "The period must be positive.");
    From = from;
    axis = Vector3.Normalize(viewAxis);
    Period = period;
  }

  public CameraState From { get; }
  public TimeSpan Period { get; }
  public CameraState StateAt(TimeSpan elapsed) {
    // Periodic: whole periods change nothing, so only the remainder is used. This also keeps the
    // angle small.
    double fraction = elapsed.Ticks % Period.Ticks * 1.0 / Period.Ticks;
    Quaternion rotation = Quaternion.CreateFromAxisAngle(axis, (float)(fraction * 2 * Math.PI));
    CameraState state = From;
    // The turntable rotation goes after the start orientation, and the result is renormalized so
    // that float error cannot build up in the stored state.
    state = state with { Orientation = Quaternion.Normalize(Quaternion.Concatenate(From.Orientation, rotation)) };
    return state;
  }

  private readonly Vector3 axis;
}
