namespace ManicTime.Client.Licensing;

/// <summary>Where the legacy license is kept: key, license path, fallback path.</summary>
public interface ILLProvider
{
    (byte[], string, string) GetLLData();
}
