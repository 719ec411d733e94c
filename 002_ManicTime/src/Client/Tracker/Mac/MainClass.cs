/*
 * Entry point of the macOS tracker. The static constructor records the start time before Main
 * runs. Main then sets the working directory and SystemInfo.Current. After that it either runs as
 * an MCP server over a Unix domain socket and returns, or disables the ImageSharp memory allocator
 * and starts the AppKit application loop.
 */
using System;
using AppKit;
using Oblatix.ToolsCommon;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Ipc;
using Oblatix.ManicTime.Shared.SystemInformation;
using Oblatix.ManicTime.Shared.TimeProviders;
using ImageSharpImageServiceProvider = Oblatix.ManicTime.Shared.ImageServiceProvider.ImageSharp.ImageSharpImageServiceProvider;
using ManicTime.Client.Tracker.Mcp;
using System.IO;
using System.Threading.Tasks;

namespace ManicTime.Client.Tracker.Mac
{
	class MainClass
	{
		static readonly DateTimeOffset ApplicationStartTime;

		static MainClass ()
		{
			ManicTime.Mac.ShButtonEarlyActivationHack.Do ();
			ApplicationStartTime = Clock.System.Now();
		}

		static async Task Main (string[] args)
		{
			// Relative paths used later resolve against the application directory.
			Directory.SetCurrentDirectory (Paths.ApplicationDir);
			SystemInfo.Current = new MacSystemInfo (ApplicationStartTime, args);
			if (await McpServerApp.StartIfRequestedAsync (args, new McpServerOptions(
				IpcClientOptions.CreateUnixDomainSocket (IpcDomainSocketsPath.GetDefault ()))).ConfigureAwait (false)
			)
				return; // MCP server mode - no AppKit
			ImageSharpImageServiceProvider.DisableMemoryAllocator();
			NSApplication.Init ();
			NSApplication.Main (args);
		}
	}
}
