using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;

namespace Plugins.Socket
{
    [ApplicationStatusProvider(ApplicationStatusPriority = ApplicationStatusPriority.High)]
    public class SocketStatusProvider : IApplicationStatusProvider
    {
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
        {
            var isPrivate = DocumentSocketServer.IsPrivate(process.ProcessPath, process.ProcessId);

            if(isPrivate != null)
            {
                if (isPrivate == true)
                {
                    return ApplicationStatus.NonProductive;
                }
                else
                {
                    return ApplicationStatus.Productive;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
