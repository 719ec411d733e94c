namespace ManicTime.Client.Away.SuspendAwayNotification;

public class SuspendAwayNotificationService
{
    public Task ResumeAwayNotificationAsync(CancellationToken cancellationToken) => throw new NotImplementedException("issue 5");
}
