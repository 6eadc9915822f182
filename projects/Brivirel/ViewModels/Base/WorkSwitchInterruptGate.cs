using System;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.Base
{
    /// <summary>
    /// At most one interruption of the running Pelrenia process is pending. A new request
    /// while one awaits confirmation is declined, so the user cannot request a stop and
    /// then dismiss the confirmation to cancel it.
    /// </summary>
    public sealed class WorkSwitchInterruptGate
    {
        /// <summary>
        /// This is a plain bool with no lock, so the gate only holds when calls come in on one
        /// thread, such as the UI thread.
        /// </summary>
        private bool isOpen;

        public async Task<bool> ConfirmAsync(
            Func<bool> isRunning,
            Func<Task<bool?>> confirmAsync,
            Func<Task> stopAndWaitAsync)
        {
            ArgumentNullException.ThrowIfNull(isRunning);
            ArgumentNullException.ThrowIfNull(confirmAsync);
            ArgumentNullException.ThrowIfNull(stopAndWaitAsync);

            // With nothing running there is nothing to interrupt, so the switch goes ahead without
            // a prompt.
            if (!isRunning())
                return true;

            if (isOpen)
                return false;

            isOpen = true;
            try
            {
                // A dismissed dialog returns null, and that counts as a refusal.
                if (!(await confirmAsync()).GetValueOrDefault())
                    return false;

                await stopAndWaitAsync();
                return true;
            }
            finally
            {
                // The gate reopens even when confirmation or stopping throws, so a failure cannot
                // block later requests.
                isOpen = false;
            }
        }
    }
}
