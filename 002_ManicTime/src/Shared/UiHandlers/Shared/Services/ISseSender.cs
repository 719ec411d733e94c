namespace Oblatix.ManicTime.Shared.UiHandlers.Shared.Services;

public interface ISseSender
{
    void Send(object message);
}
