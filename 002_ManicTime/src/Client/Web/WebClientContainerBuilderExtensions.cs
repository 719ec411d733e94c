using Autofac;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Web;

public static class WebClientContainerBuilderExtensions
{
    public static ContainerBuilder RegisterWebClient(this ContainerBuilder builder, GlobalAppSettings appSettings, FileLoggerWriter fileLoggerWriter)
        => throw new NotImplementedException("issue 3");
}
