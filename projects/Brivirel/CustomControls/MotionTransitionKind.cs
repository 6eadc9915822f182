/*
 * Names two kinds of motion transition: fading and entering.
 */
namespace Brivirel.CustomControls;

public enum MotionTransitionKind
{
    Fade,
    Enter
}
