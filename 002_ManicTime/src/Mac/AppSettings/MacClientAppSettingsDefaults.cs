/*
 * Sets the Mac client defaults on the global app settings: the web-client setup runs first, then
 * two Mac-specific keys are written into Defaults.
 */
using System;
using System.IO;
using Oblatix.ManicTime.Shared.AppSettings;
using ManicTime.Client.Web;

namespace ManicTime.Mac.AppSettings;

public static class MacClientAppSettingsDefaults {
	public static void SetMacClientDefaults(this GlobalAppSettings appSettings) {
		var appLibraryRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library");

		appSettings.SetWebClient();

		// Update calls are chained and the result is stored back in Defaults; the data directory
		// ends up at ~/Library/Application Support/ManicTime.
		appSettings.Defaults = appSettings.Defaults
			.Update("automaticVersionCheck.applicationName", "ManicTime/Client/Mac")
			.Update("paths.dataDir", Path.Combine(appLibraryRoot, "Application Support", "ManicTime"));
	}
}
