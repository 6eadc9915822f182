/*
 * Outcome of applying a library event: nothing, a change, or a reload.
 */
namespace Brivirel.Business.Library
{
    public enum LibraryEventOutcome
    {
        None,
        Changed,
        ReloadRequired
    }
}
