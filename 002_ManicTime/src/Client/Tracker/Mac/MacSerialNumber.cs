/*
 * Reads the hardware serial number from the IOKit registry entry of the platform expert device. It
 * returns an empty string when the device or its property is not found.
 */
using System;
using CoreFoundation;
using Foundation;
using ManicTime.Mac;


namespace ManicTime.Client.Tracker.Mac
{
    public class MacSerialNumber
    {
        public static String GetSerialNumber()
	    {
	    string result = String.Empty;
	    uint platformExpert = NativeFunctions.IOServiceGetMatchingService (0, NativeFunctions.IOServiceMatching("IOPlatformExpertDevice"));
	    if (platformExpert != 0) {
		    var key = (NSString)"IOPlatformSerialNumber";
		    // The CF object returned here is owned by the caller; FromHandle is passed true so
		    // that it releases that reference.
		    nint serialNumber = NativeFunctions.IORegistryEntryCreateCFProperty (platformExpert, key.Handle, IntPtr.Zero, 0);      
		    if (serialNumber != IntPtr.Zero) {
				    result = CoreFoundation.CFString.FromHandle (serialNumber, true);
				}
		    NativeFunctions.IOObjectRelease (platformExpert);
		    }

	    return result;
        }
	}
}
