/*
 * Declares P/Invoke bindings into the macOS IOKit and ApplicationServices frameworks, for reading
 * IOKit registry properties and checking accessibility trust.
 */
using System;
using System.Runtime.InteropServices;

namespace ManicTime.Mac;

class NativeFunctions
{
	/// <summary>
	/// A nonzero handle returned here must be released with IOObjectRelease.
	/// </summary>
	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
	internal static extern uint IOServiceGetMatchingService(uint masterPort, nint matching);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
	internal static extern nint IOServiceMatching(string name);

	/// <summary>
	/// Under the Core Foundation Create rule, the caller owns the returned object and must release
	/// it.
	/// </summary>
	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
	internal static extern nint IORegistryEntryCreateCFProperty(uint entry, nint key, nint allocator, uint options);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
	internal static extern int IOObjectRelease(uint obj);

	[DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
	internal static extern bool AXAPIEnabled();

	[DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
	internal static extern bool AXIsProcessTrustedWithOptions(nint options);

	internal static bool IsProcessTrustedWithOptions()
	{
		// With no options dictionary, trust is only checked and no permission prompt is shown.
		return AXIsProcessTrustedWithOptions(IntPtr.Zero);
	}
}
