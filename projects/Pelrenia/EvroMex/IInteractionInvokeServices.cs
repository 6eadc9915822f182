/*
 * Accepts an async callback taking a char and optional argument.
 */
namespace EvroMex;

public interface IInteractionInvokeServices
{
    void SetInteractionInvoke(Func<char, object?, Task<object?>> interactionInvoke);
}
