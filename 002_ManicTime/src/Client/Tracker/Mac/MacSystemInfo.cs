/*
 * Builds macOS system information from the start time, the command-line arguments and the current
 * user name, leaving the base's other two values null.
 */
using System;
using Oblatix.ManicTime.Shared.SystemInformation;

namespace ManicTime.Client.Tracker.Mac
{
    public class MacSystemInfo : DotnetCoreSystemInfo
    {
        public MacSystemInfo(DateTimeOffset applicationStartTime, string[] commandLineArguments)
            : base(applicationStartTime, commandLineArguments, Environment.UserName, null, null) { }
    }
}
