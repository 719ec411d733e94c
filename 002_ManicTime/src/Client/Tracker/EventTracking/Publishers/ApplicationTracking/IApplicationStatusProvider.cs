using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

public interface IApplicationStatusProvider
{
    ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
}
