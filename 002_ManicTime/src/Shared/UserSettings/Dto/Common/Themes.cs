namespace Oblatix.ManicTime.Shared.UserSettings.Dto.Common;

public enum Themes
{
    Light,
    Dark
}
