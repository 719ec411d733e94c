namespace ManicTime.Client.Away.SuspendAwayNotification;

public partial class SuspendAwayNotificationService
{
}
