/*
 * Supplies the legacy licensing key bytes together with two license file locations. The first is a
 * ".license" file in the data directory. The second is a fallback file under the home folder, and
 * its name is built from the same key bytes.
 */
using System.Text;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using ManicTime.Client.Licensing;

namespace ManicTime.Mac.Licensing;

public class LegacyLicenseProvider(GlobalAppSettings appSettings) : ILLProvider
{
    private readonly byte[] _entropyKey = Encoding.UTF8.GetBytes("ENTROPY_KEY_PLACEHOLDER");
    
    public (byte[], string, string) GetLLData()
    {
        var globalSnapshot = appSettings.GetSnapshot();
        var licenseDatPath = Path.Combine(globalSnapshot.DataDir(), ".license");
        
        var licenseFallbackDatPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            ".local/share/manictime/", "." + Encoding.Default.GetString(_entropyKey) + ".dat");
        
        return (_entropyKey, licenseDatPath, licenseFallbackDatPath);
    }
}
