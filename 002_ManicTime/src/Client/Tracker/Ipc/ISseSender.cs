namespace ManicTime.Client.Tracker.Ipc;

public interface ISseSender
{
    void Send(object message);
}
