namespace ManicTime.Client.Web.Localization;

public static partial class HardcodedWebClientTranslation
{
}
