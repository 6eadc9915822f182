using System;
using System.Threading.Tasks;

namespace Brivirel.ViewModels.Main
{
    // What a fatal run failure needs from the host: exception telemetry, the
    // failure environment, and one notification carrying the formatted failure
    // details.
    public interface IRunFailureReportHost
    {
        /// <summary>
        /// It returns false when the host did not send a notification for this exception.
        /// </summary>
        bool TryNotifyEnvironmentFailure(Exception ex);

        /// <summary>
        /// It returns whether the telemetry was sent.
        /// </summary>
        Task<bool> SendTelemetryAsync(Exception ex, string messageExtra);

        RunFailureEnvironment FailureEnvironment { get; }

        void NotifyRunFailure(RunFailureNotice notice, string details);
    }
}
