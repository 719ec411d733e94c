/*
 * Empty class with no members; an instance carries only its type.
 */
using Oblatix.ManicTime.Shared.Reporting;

namespace ManicTime.Mac
{
    public class MainMenuPopupCloseRequestedEvent
    {
    }
}
