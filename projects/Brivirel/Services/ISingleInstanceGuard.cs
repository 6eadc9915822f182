/*
 * A disposable guard where TryAcquire attempts ownership and IsOwner reports it.
 */
namespace Brivirel.Services;

public interface ISingleInstanceGuard : System.IDisposable
{
    bool IsOwner { get; }

    bool TryAcquire();
}
