namespace ManicTime.Client.Web.Localization;

/// <summary>The web client's texts, in English only.</summary>
public class HardcodedWebClientTranslation
{
    public static HardcodedWebClientTranslation Instance { get; } = new();

    private HardcodedWebClientTranslation()
    {
    }
}
