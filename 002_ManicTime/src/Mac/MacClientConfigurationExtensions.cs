/*
 * Registers the Mac client in an Autofac container by delegating to the web client registration,
 * passing the app settings and file logger writer through and returning its result.
 */
using Autofac;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using ManicTime.Client.Web;

namespace ManicTime.Mac
{
    /// <summary>
	/// Provides access to use client complete features.
	/// </summary>
    public static class MacClientConfigurationExtensions
    {
        
		public static ContainerBuilder RegisterMacClient(this ContainerBuilder builder, GlobalAppSettings appSettings, FileLoggerWriter fileLoggerWriter)
		{
			return builder.RegisterWebClient(appSettings, fileLoggerWriter);
		}
	}
}
