using System.Reflection;

namespace Oblatix.ManicTime.Shared.SystemInformation;

public class DotnetCoreSystemInfo(
    DateTimeOffset applicationStartTime,
    string[] commandLineArguments,
    string userName,
    string machineName,
    string serialNumber)
{
    public DateTimeOffset ApplicationStartTime { get; } = applicationStartTime;
    public string[] CommandLineArguments { get; } = commandLineArguments;
    public string UserName { get; } = userName;
    public string MachineName { get; } = machineName;
    public string SerialNumber { get; } = serialNumber;
    /// <summary>
    /// Read at construction; a null entry assembly makes the constructor throw.
    /// </summary>
    public Version ApplicationVersion { get; } = Assembly.GetEntryAssembly()!.GetName().Version!;
}
